/*
 * Builds figures made of light points and connecting lines from the records returned by
 * IllustratedData.ReadJson, and can append a randomly placed test figure. For each record,
 * loadData makes an empty parent that copies the camera rotation through LookAtCamera. It places
 * point prefabs at their 2D positions, stretches a line prefab between each connected pair, and
 * scales the parent last. Numbers are comma-separated strings parsed with the invariant culture,
 * so "." is the decimal point whatever the system culture.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace meldario
{
    public class IllustrateController : MonoBehaviour
    {
        IllustratedData illustratedData = new IllustratedData();

        public GameObject lightPoint;
        public GameObject IllustratedLine;

        List<IllustratedJson> data;

        // Start is called before the first frame update
        void Start()
        {
            loadData();
        }
        public void loadData()
        {
            data = illustratedData.ReadJson();
            foreach (var item in data)
            {
                string[] mstr = item.pos.Split(',');
                // pos and scale need three comma-separated numbers; fewer throws
                // IndexOutOfRangeException and text that is not a number throws FormatException.
                Vector3 pos = new Vector3(float.Parse(mstr[0], CultureInfo.InvariantCulture), float.Parse(mstr[1], CultureInfo.InvariantCulture), float.Parse(mstr[2], CultureInfo.InvariantCulture));
                mstr = item.scale.Split(',');
                Vector3 scale = new Vector3(float.Parse(mstr[0], CultureInfo.InvariantCulture), float.Parse(mstr[1], CultureInfo.InvariantCulture), float.Parse(mstr[2], CultureInfo.InvariantCulture));

                // A new empty GameObject is the figure's root under this object; LookAtCamera
                // copies the camera rotation onto it every frame.
                Transform parent = new GameObject().GetComponent<Transform>();
                parent.gameObject.AddComponent<LookAtCamera>();
                parent.parent = transform;

                parent.localPosition = pos;
                foreach (var item2 in item.pointDatas)
                {
                    string[] mstr2 = item2.pos.Split(',');
                    // Points use only x and y, with z 0, so each figure is flat in its parent's
                    // plane; the point's z scale is 0 as well.
                    Vector3 pos2 = new Vector3(float.Parse(mstr2[0], CultureInfo.InvariantCulture), float.Parse(mstr2[1], CultureInfo.InvariantCulture), 0);
                    mstr2 = item2.scale.Split(',');
                    Vector3 scale2 = new Vector3(float.Parse(mstr2[0], CultureInfo.InvariantCulture), float.Parse(mstr2[1], CultureInfo.InvariantCulture), 0);
                    Transform create = Instantiate(lightPoint, parent).GetComponent<Transform>();
                    create.localPosition = pos2;
                    create.localScale = scale2;
                }
                foreach (var line in item.connets)
                {
                    // An end whose id matches no point stays at the parent's origin. Because of
                    // the else-if, a point that matches id1 is never also taken as id2.
                    Vector3 selPoint1 = Vector3.zero;
                    Vector3 selPoint2 = Vector3.zero;
                    foreach (var item2 in item.pointDatas)
                    {
                        if (item2.id == line.id1)
                        {
                            string[] mstr2 = item2.pos.Split(',');
                            selPoint1 = new Vector3(float.Parse(mstr2[0], CultureInfo.InvariantCulture), float.Parse(mstr2[1], CultureInfo.InvariantCulture), 0);
                        }
                        else if (item2.id == line.id2)
                        {
                            string[] mstr2 = item2.pos.Split(',');
                            selPoint2 = new Vector3(float.Parse(mstr2[0], CultureInfo.InvariantCulture), float.Parse(mstr2[1], CultureInfo.InvariantCulture), 0);
                        }
                    }
                    Transform create = Instantiate(IllustratedLine, parent).GetComponent<Transform>();
                    Vector3 direction = selPoint2 - selPoint1;

                    // Vector3.Angle gives an unsigned 0 to 180 degrees. Both points have z 0, so
                    // their cross product lies on the z axis and its dot with Vector3.right is 0.
                    // The sign thus comes out +1 when direction.y is positive and -1 otherwise.
                    // E.g. (0,0) to (1,-1): angle 45, y is -1, rotation -45.
                    float angle = Vector3.Angle(direction, Vector3.right);
                    float sign = Vector3.Dot(Vector3.right, Vector3.Cross(selPoint2, selPoint1)) < 0 ? -1 : 1;
                    if (direction.y <= 0)
                    {
                        sign = Vector3.Dot(Vector3.right, Vector3.Cross(selPoint2, selPoint1)) < 0 ? 1 : -1;
                    }
                    angle *= sign;

                    // The line sits at the midpoint with its x scale equal to the points'
                    // distance, then is turned to match their direction.
                    create.localPosition = (selPoint1 + selPoint2) * 0.5f;
                    create.localScale = new Vector3(Vector3.Distance(selPoint1, selPoint2), 1, 1);
                    create.localRotation = Quaternion.Euler(0, 0, angle);
                }
                // The parent is scaled after its children are placed, so the whole figure scales
                // around the parent's origin.
                parent.localScale = scale;
            }
        }

        /// <summary>
        /// Reloads the list and adds one record with id "1" and six points at random x and y in -10
        /// to 10, with no connections. It then writes the whole list back through CreateFile. Each
        /// call adds another record with the same id. The points are also spawned under this object
        /// at z 15, but only x and y are stored.
        /// </summary>
        public void saveData()
        {
            data = illustratedData.ReadJson();
            IllustratedJson illustratedJson = new IllustratedJson();
            List<PointData> pointDatas = new List<PointData>();
            List<connetPoint> connetPoints = new List<connetPoint>();
            illustratedJson.id = "1";
            illustratedJson.pos = "0,5.5,0";
            illustratedJson.scale = "1,1,1";
            int pointCount = 6;
            for (int i = 0; i < pointCount; i++)
            {
                PointData pointData = new PointData();
                GameObject newPoint = Instantiate(lightPoint, transform);
                newPoint.transform.localPosition = new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), 15);
                pointData.id = i.ToString();
                pointData.pos = newPoint.transform.localPosition.x.ToString(CultureInfo.InvariantCulture) + "," + newPoint.transform.localPosition.y.ToString(CultureInfo.InvariantCulture);
                pointData.scale = "1,1,1";
                pointDatas.Add(pointData);
            }
            illustratedJson.pointDatas = pointDatas;
            illustratedJson.connets = connetPoints;
            data.Add(illustratedJson);
            illustratedData.CreateFile(data);
        }
    }
}
