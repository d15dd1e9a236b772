/*
 * Shows one selectable item's state from PlayerPrefs and lets the player make it the current one.
 * OnEnable compares rodeId with the stored current choice under key, then checks the ownership
 * flag under key plus rodeId, and shows or hides button, nowSelect and noHave. SelectGuanZi stores
 * the new choice, calls controller.ResetData and moves the marker to this button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace meldario
{
    public class HuanButtonController : MonoBehaviour
    {
        public int rodeId;
        public Button button;
        public GameObject noHave;
        public GameObject selectImage;

        public GameObject nowSelect;

        public GameController controller;

        /// <summary>
        /// The PlayerPrefs key of this kind of button: "huan" for skins.
        /// </summary>
        protected virtual string key => "huan";

        private void OnEnable()
        {
            int value = PlayerPrefs.GetInt(key,0);
            if (rodeId == value)
            {
                button.gameObject.SetActive(true);
                nowSelect.SetActive(true);
                noHave.SetActive(false);
            }
            else
            {
                // Not current: key + rodeId, e.g. "huan3" for rodeId 3, holds ownership; 0 or
                // missing hides the button and shows noHave.
                if (PlayerPrefs.GetInt(key + rodeId, 0)==0)
                {
                    button.gameObject.SetActive(false);
                    nowSelect.SetActive(false);
                    noHave.SetActive(true);
                }
                else
                {
                    button.gameObject.SetActive(true);
                    nowSelect.SetActive(false);
                    noHave.SetActive(false);
                }
            }
        }

        public void SelectGuanZi()
        {
            PlayerPrefs.SetInt(key, rodeId);
            controller.ResetData();
            var count = transform.parent.childCount;
            for (int i = 0; i < count; i++)
            {
                // Child 3 of every sibling is hidden, so each sibling needs at least four
                // children; nowSelect is shown afterwards so only this one stays marked.
                transform.parent.GetChild(i).GetChild(3).gameObject.SetActive(false);
            }
            nowSelect.SetActive(true);
        }
    }
}
