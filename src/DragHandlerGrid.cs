using UnityEngine;

namespace meldario
{
    /// <summary>
    /// The ring bar: the rings that show stand in a row, in sibling order.
    /// </summary>
    public class DragHandlerGrid : MonoBehaviour
    {
        public float spacing = 200;

        public void ResetUi()
        {
            int slot = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform ring = transform.GetChild(i);
                if (ring.gameObject.activeSelf)
                {
                    ring.localPosition = new Vector3(spacing * slot, 0, 0);
                    slot++;
                }
            }
        }

        public void RestUiOnChange()
        {
            ResetUi();
        }
    }
}
