using UnityEngine;

namespace meldario
{
    /// <summary>
    /// One sector of a point's ring, in the board's plane.
    /// </summary>
    public class CricularMesh : MonoBehaviour
    {
        public float startAngleDegree;
        public float angleDegree;
        public float radius = 1;
        /// <summary>
        /// The color id shown.
        /// </summary>
        public string color;

        public void CreateMesh()
        {
            int segments = (int)(angleDegree / 10) + 1;
            Vector3[] vertices = new Vector3[segments + 2];
            int[] triangles = new int[segments * 3];
            for (int i = 0; i <= segments; i++)
            {
                // The angles are those of point minus neighbour, so the sector is laid the other
                // way, toward its link.
                float angle = (startAngleDegree + angleDegree * i / segments) * Mathf.Deg2Rad;
                vertices[i + 1] = new Vector3(-Mathf.Cos(angle), 0, -Mathf.Sin(angle)) * radius;
                if (i < segments)
                {
                    triangles[i * 3 + 1] = i + 2;
                    triangles[i * 3 + 2] = i + 1;
                }
            }
            GetComponent<MeshFilter>().mesh = new Mesh { vertices = vertices, triangles = triangles };
        }

        public void activeChange(bool value)
        {
            GetComponent<MeshRenderer>().enabled = value;
        }

        public void setColor(string value)
        {
            color = value;
            GetComponent<MeshRenderer>().material.color = ColorDirectory.GetColor(value);
        }
    }
}
