using UnityEngine;
using UnityEngine.EventSystems;

namespace meldario
{
    /// <summary>
    /// A point of the board. Type "0" takes rings, "1" is a bend in a longer link and holds none,
    /// "2" is fixed and is filled with its own colors once the board is built.
    /// </summary>
    public class PointController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IBeginDragHandler
    {
        public GameController controller;
        public string pointId;
        public string type;
        /// <summary>
        /// The solution, in sector order ("c1,c2,...").
        /// </summary>
        public string colors;
        public Transform shuMask;
        public Transform hengMask;
        /// <summary>
        /// The sectors are made under this child.
        /// </summary>
        public Transform circular;
        public Transform lightCircule;
        /// <summary>
        /// The ring button placed here; null while empty.
        /// </summary>
        public GameObject UiObj;

        public void Initialization()
        {
            transform.Find("stand").gameObject.SetActive(type != "1");
            lightCircule.gameObject.SetActive(false);
            changeStatus(0);
        }

        /// <summary>
        /// 0 empty, 1 holding a ring. The guide strips show while a movable point is empty.
        /// </summary>
        public void changeStatus(int status)
        {
            shuMask.gameObject.SetActive(status == 0 && type == "0");
            hengMask.gameObject.SetActive(status == 0 && type == "0");
        }

        // Start runs once the whole board is built.
        void Start()
        {
            if (type == "2")
            {
                controller.DefaultPointColor(this);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            controller.Pointcon = this;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (controller.Pointcon == this)
            {
                controller.Pointcon = null;
            }
        }

        /// <summary>
        /// A click turns the ring placed here.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (UiObj == null)
            {
                return;
            }
            controller.Pointcon = this;
            controller.ChangePointColor(UiObj.GetComponent<UiDragController>());
        }

        /// <summary>
        /// A drag lifts the ring placed here and hands the drag on to its button.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (UiObj == null)
            {
                return;
            }
            UiDragController ring = UiObj.GetComponent<UiDragController>();
            controller.ChangePointStatus(false, this);
            UiObj.SetActive(true);
            UiObj = null;
            eventData.pointerDrag = ring.gameObject;
            ring.OnBeginDrag(eventData);
        }
    }
}
