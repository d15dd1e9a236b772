using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace meldario
{
    /// <summary>
    /// A ring button of the bar. While placed on a point it is hidden and pointCon is that point.
    /// </summary>
    public class UiDragController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public string[] colors;
        public GameController controller;
        public PointController pointCon;
        public Image dian;
        public Image tietu;
        /// <summary>
        /// One segment a color, in ring order.
        /// </summary>
        public List<Image> segments;

        public void setColor(string[] value)
        {
            colors = value;
            for (int i = 0; i < colors.Length; i++)
            {
                segments[i].color = ColorDirectory.GetColor(colors[i]);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            controller.CanMovePoint(colors.Length);
        }

        public void OnDrag(PointerEventData eventData)
        {
            transform.position = eventData.position;
        }

        /// <summary>
        /// A ring that was not placed goes back to the bar, tinted in its present turn.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            controller.UIsetPointColor(this);
            controller.LightClean();
            if (gameObject.activeSelf)
            {
                pointCon = null;
                setColor(colors);
                controller.RestUiOnChange();
            }
        }
    }
}
