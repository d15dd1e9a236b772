using UnityEngine;

namespace meldario
{
    /// <summary>
    /// Copies the camera's rotation each frame rather than aiming at its position. Camera.main is
    /// read once, in Start.
    /// </summary>
    public class LookAtCamera : MonoBehaviour
    {
        Transform main;

        // Start is called before the first frame update
        void Start()
        {
            main = Camera.main.transform;
        }

        // Update is called once per frame
        void Update()
        {
            transform.rotation = main.rotation;
        }
    }
}
