using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
namespace meldario
{
    public class GoldTextController : MonoBehaviour
    {
        Text text;
        /// <summary>
        /// Shows the next draw price each time the object is enabled. It uses the same formula as
        /// nextPrice in ChoujiangGuanzi. For example, 12 unowned gives 100.
        /// </summary>
        private void OnEnable()
        {
            text = GetComponent<Text>();

            List<int> value = new List<int>();

            for (int i = 1; i < 13; i++)
            {
                if (PlayerPrefs.GetInt("guanzi" + i, 0) == 0)
                {
                    value.Add(i - 1);
                }
            }
            int price = 200;
            if (13 - value.Count <= 7)
            {
                price = 100 * (13 - value.Count);
            }
            else
            {
                price = 700 + ((6 - value.Count) * (6 - value.Count)) * 100;
            }
            text.text = price.ToString();
        }
    }
}
