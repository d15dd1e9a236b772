/*
 * Fades a line from an unlit sprite to a coloured lit sprite and back. Lighting takes lineColor1,
 * or lineColor2 when lineColor1 is "999" and lineColor2 is set, and looks the colour up through
 * ColorDirectory.GetLineColor. Over about one second of fixed steps it fades noLigth out and
 * lightImage in, and NoLighting steps the alphas back over the same time. canLigth is false while
 * either runs, and islighting records which fade finished last.
 */
using System.Collections;
using UnityEngine;

namespace meldario
{
    public class LineController : MonoBehaviour
    {
        public string lineId;//线条ID
        public string lineColor1;//线条颜色1
        public string lineColor2;//线条颜色2
        public string pointId1;//上一个点ID
        public string pointId2;//下一个点ID

        /// <summary>
        /// 不带光线颜色的
        /// </summary>
        public SpriteRenderer noLigth;
        public SpriteRenderer lightImage;
        private bool canLigth = true;//是否可以更改
        private Color changeColor = new Color(0,0,0,1);//改变颜色值
        private float changeSpeed = 0.3f;//变色速度

        bool islighting;//是否已经亮了

        public IEnumerator Lighting()
        {
            canLigth = false;

            string selColor = lineColor1;
            if (lineColor1 == "999")
            {
                if (lineColor2 != null && lineColor2 != "")
                {
                    selColor = lineColor2;
                }
            }
            
            // The lit sprite takes the line colour with alpha 0, so it starts hidden.
            lightImage.color = new Color(ColorDirectory.GetLineColor(selColor).r
            ,ColorDirectory.GetLineColor(selColor).g
            , ColorDirectory.GetLineColor(selColor).b
            , 0);

            float timeFlg = 0;
            Color noLightStart = new Color(noLigth.color.r
            , noLigth.color.g
            , noLigth.color.b
            , 1);
            Color noLightEnd = new Color(noLigth.color.r
            , noLigth.color.g
            , noLigth.color.b
            , 0);

            Color lightStart = new Color(lightImage.color.r
            , lightImage.color.g
            , lightImage.color.b
            , 0);
            Color lightEnd = new Color(lightImage.color.r
            , lightImage.color.g
            , lightImage.color.b
            , 1);

            while (timeFlg < 1)
            {
                timeFlg += Time.fixedDeltaTime;
                // The fade only happens when both colours match or either is "999"; otherwise the
                // loop still runs about a second and changes nothing.
                if (lineColor1 == lineColor2 || lineColor1 == "999" || lineColor2 == "999")
                {
                    noLigth.color = Color.Lerp(noLightStart, noLightEnd, timeFlg);
                    lightImage.color = Color.Lerp(lightStart, lightEnd, timeFlg);
                }
                yield return new WaitForFixedUpdate();
            }
            canLigth = true;
            islighting = true;
        }

        public IEnumerator NoLighting()
        {
            canLigth = false;

            // RGB is 0 so only alpha moves: each step adds one fixed step to noLigth's alpha and
            // takes it from lightImage's. With a 0.02 step, 50 steps shift alpha by about 1.
            Color colorFlg = new Color(0, 0, 0, Time.fixedDeltaTime);

            float timeFlg = 1;

            while (timeFlg > 0)
            {
                timeFlg -= Time.fixedDeltaTime;
                if (lineColor1 != lineColor2|| lineColor1==null)
                {
                    noLigth.color += colorFlg;
                    lightImage.color -= colorFlg;
                }
                yield return new WaitForFixedUpdate();
            }
            canLigth = true;
            islighting = false;
        }
    }
}
