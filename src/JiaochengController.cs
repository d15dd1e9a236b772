/*
 * Shows tutorial hints. A finger sprite slides again and again from the first button under
 * buttonParent to a world point projected onto the screen, and a separate click sprite can be
 * pinned at that point. Level1 and Level2_01 start the looping slide and keep it in c. StopLevel
 * and Level2_02 stop it through c, so one of the start methods must run first. Level2_01 also
 * stores the target so that Level2_02 can place fingerClick there.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace meldario
{
    public class JiaochengController : MonoBehaviour
    {
        public RectTransform finger;
        public RectTransform fingerClick;
        public Transform buttonParent;
        public RectTransform canvas;
        Coroutine c;

        Vector3 level2EndPos;

        public void Level1(Vector3 endPos)
        {
            finger.gameObject.SetActive(true);
            Vector3 selEnd = Camera.main.WorldToScreenPoint(endPos);
            // The 88,-88 offset is multiplied by the canvas scale, so the finger keeps the same
            // place relative to the target when the canvas is scaled.
            selEnd += new Vector3(88, -88, 0) * canvas.localScale.x;
            c = StartCoroutine(Level1Enum((buttonParent.GetChild(0).GetComponent<RectTransform>().position + new Vector3(88, -88, 0) * canvas.localScale.x), selEnd));
        }

        public IEnumerator Level1Enum(Vector3 startPos, Vector3 endPos)
        {
            // Each pass slides over about one second of fixed steps and then pauses 2 s; only
            // StopCoroutine ends the loop.
            while (true)
            {
                float t = 0;
                while (t < 1)
                {
                    finger.position = Vector3.Lerp(startPos, endPos, t);
                    t += Time.fixedDeltaTime;
                    yield return new WaitForFixedUpdate();
                }
                yield return new WaitForSeconds(2);
            }
        }

        public void StopLevel()
        {
            StopCoroutine(c);
            finger.gameObject.SetActive(false);
            fingerClick.gameObject.SetActive(false);
        }

        public void Level2_01(Vector3 endPos)
        {
            level2EndPos = endPos;
            finger.gameObject.SetActive(true);
            Vector3 selEnd = Camera.main.WorldToScreenPoint(endPos);
            selEnd += new Vector3(88, -88, 0) * canvas.localScale.x;
            c = StartCoroutine(Level1Enum((buttonParent.GetChild(0).GetComponent<RectTransform>().position + new Vector3(88, -88, 0) * canvas.localScale.x), selEnd));
        }

        public void Level2_02()
        {
            StopCoroutine(c);
            finger.gameObject.SetActive(false);

            // The world point is projected again here, so the click sprite follows any camera move
            // since Level2_01.
            Vector3 selEnd = Camera.main.WorldToScreenPoint(level2EndPos);
            selEnd += new Vector3(88, -88, 0) * canvas.localScale.x;

            fingerClick.gameObject.SetActive(true);
            fingerClick.position = selEnd;
        }
    }
}
