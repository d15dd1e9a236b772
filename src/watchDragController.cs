using UnityEngine;
using UnityEngine.EventSystems;

namespace meldario
{
    /// <summary>
    /// The watch view's drag panel: remote is the pointer's drag while it lasts, zero once it ends.
    /// </summary>
    public class watchDragController : MonoBehaviour, IDragHandler, IEndDragHandler
    {
        public Vector2 remote;

        public void OnDrag(PointerEventData eventData)
        {
            remote = eventData.delta;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            remote = Vector2.zero;
        }
    }
}
