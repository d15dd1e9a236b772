/*
 * Drives the menu scene. It shows the stored gold balance and rotates the camera from a drag
 * input. It slides panels between the watch and game views and runs a paid random draw that
 * unlocks one "guanziN" pack. Gold lives in PlayerPrefs under "gold": GetGold writes the new total
 * at once and then animates the label toward it. Start must run before MoveToGame or MoveToWatch,
 * because it records the two panel positions that both transitions lerp between. ChoujiangGuanzi
 * charges the price, then the choujiang coroutine flashes the candidate buttons and marks the
 * chosen one owned.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace meldario
{
    public class GameManager : MonoBehaviour
    {
        public Text goldText;
        public Camera mainCamera;
        public RectTransform GameUi;
        public RectTransform GameButton;

        public RectTransform tujianUI;
        public RectTransform tujianButton;

        public watchDragController watchDrag;
        public Transform gameController;
        public GameObject shopUi;
        public List<RodeButtonController> guanziButtonControllers;

        public GameObject uiMask;
        public Text useGoldText;

        public YoumengController youmeng;

        // Start is called before the first frame update
        void Start()
        {
            // The label starts at the saved balance; a missing key reads as 0.
            goldText.text= PlayerPrefs.GetInt("gold", 0).ToString();
            // GameUi's starting spot becomes the "in" position and tujianUI's the "out" one; the
            // transitions swap the two panels between these recorded points.
            inLocalPos = GameUi.localPosition;
            outLocalPos = tujianUI.localPosition;
        }

        // Update is called once per frame
        void Update()
        {
            // Only a non-zero drag turns the camera: x turns it about the up axis with its sign
            // flipped, and y about the right axis, both scaled by frame time.
            if (watchDrag.remote != Vector2.zero)
            {
                mainCamera.transform.Rotate(Vector3.up * Time.deltaTime * watchDrag.remote.x * -2.0f);
                mainCamera.transform.Rotate(Vector3.right * Time.deltaTime * watchDrag.remote.y * 2.0f);
            }
        }

        public void GetGold(int goldCount) 
        {
            int gold = PlayerPrefs.GetInt("gold", 0);
            gold += goldCount;
            PlayerPrefs.SetInt("gold", gold);

            // The coroutine counts the label from the old total to the new one, so a negative
            // goldCount counts down, as when a draw is paid.
            StartCoroutine(GetGoldEnum(gold - goldCount, gold));
        }

        private IEnumerator GetGoldEnum(int startValue,int endValue) 
        {
            float t = 0;
            while (t < 1)
            {
                goldText.text = ((int)Mathf.Lerp(startValue, endValue, t)).ToString();
                // t grows by the fixed step once per fixed update, so the count lasts about one
                // second; with a 0.02 step that is 50 steps.
                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            // The loop ends with t just below or at 1 and the lerp is truncated to int, so the
            // exact total is written afterwards.
            goldText.text = endValue.ToString();
        }

        Vector3 inLocalPos;
        Vector3 outLocalPos;

        IEnumerator startToGame() 
        {
            // The camera turns from wherever it is now toward looking straight down (90 degrees
            // about x), while the drag control is hidden so Update stops reading new drags.
            Quaternion startRotation = mainCamera.transform.rotation;
            watchDrag.gameObject.SetActive(false);

            float t = 0;
            gameController.gameObject.SetActive(true);
            while (t < 1)
            {
                mainCamera.transform.rotation = Quaternion.Lerp(startRotation, Quaternion.Euler(new Vector3(90, 0, 0)), t);

                GameUi.localPosition = Vector3.Lerp(inLocalPos, outLocalPos, t);
                GameButton.localPosition = Vector3.Lerp(new Vector3(0, -413, 90), new Vector3(0, 60, 90), t);

                tujianUI.localPosition = Vector3.Lerp(outLocalPos, inLocalPos, t);

                gameController.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);

                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            // End values are set outright, because the last lerp inside the loop ran with t below
            // 1.
            gameController.localScale = Vector3.one;
            GameUi.localPosition = outLocalPos;
            GameButton.localPosition = new Vector3(0, 60, 90);

            tujianUI.localPosition = inLocalPos;
        }

        /// <summary>
        /// Reverses only the GameUi and GameButton moves; it does not move tujianUI, rotate the
        /// camera or shrink gameController.
        /// </summary>
        IEnumerator startToWatch()
        {
            float t = 0;
            shopUi.SetActive(true);
            while (t < 1)
            {
                GameUi.localPosition = Vector3.Lerp(outLocalPos, inLocalPos, t);
                GameButton.localPosition = Vector3.Lerp(new Vector3(0, 60, 90), new Vector3(0, -413, 90), t);
                t += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            GameUi.localPosition = inLocalPos;
            GameButton.localPosition = new Vector3(0, -413, 90);
        }

        public void MoveToGame() 
        {
            StartCoroutine(startToGame());
        }

        public void MoveToWatch()
        {
            StartCoroutine(startToWatch());
        }

        /// <summary>
        /// Packs 1 to 11 with a zero "guanziN" key can still be won. price is charged now, and
        /// nextPrice is the price shown for the draw after this one. With 11 unowned, price is 100
        /// and nextPrice is 200. With 5 unowned, price is 700 and nextPrice is 800. With 4 unowned,
        /// price is 800 and nextPrice is 1100.
        /// </summary>
        public void ChoujiangGuanzi()
        {
            // value collects pack numbers 1 to 11 whose "guanziN" key is missing or 0.
            List<int> value = new List<int>();

            for (int i = 1; i < 12; i++)
            {
                if (PlayerPrefs.GetInt("guanzi" + i, 0) == 0)
                {
                    value.Add(i);
                }
            }
            int price = 200;
            int nextPrice = price;
            // 13 - count <= 7 means six or more packs are unowned; below six the prices grow with
            // the square. E.g. 6 unowned gives price 600 and nextPrice 700, meeting the other
            // branch at 700 for 5 unowned.
            if (13 - value.Count <= 7)
            {
                price = 100 * (12 - value.Count);
            }
            else
            {
                price = 700 + ((5 - value.Count) * (5 - value.Count)) * 100;
            }
            if (13 - value.Count <= 7)
            {
                nextPrice = 100 * (13 - value.Count);
            }
            else
            {
                nextPrice = 700 + ((6 - value.Count) * (6 - value.Count)) * 100;
            }

            Debug.Log(price);

            // The balance must be strictly above the price, and a pack must be left to win. Else it
            // returns without charging.
            if (value.Count == 0 || PlayerPrefs.GetInt("gold", 0) <= price)
            {
                return;
            }
            uiMask.SetActive(true);
            Debug.Log(price);
            useGoldText.text = nextPrice.ToString();
            // The draw animation and the charge start in the same call, so the gold is taken while
            // the animation is still running.
            StartCoroutine(choujiang(value));
            youmeng.CoinCost(price * -1, 0);
            GetGold(price * -1);
        }

        IEnumerator choujiang(List<int> value)
        {
            // The winner is picked up front as a position in value, not as a pack number.
            // guanziButtonControllers is indexed by pack number, so it needs at least 12 entries.
            int randomIndex = UnityEngine.Random.Range(0, value.Count);

            // First pass: every candidate flashes for 0.1 s.
            foreach (var item in value)
            {
                guanziButtonControllers[item].selectImage.SetActive(true);
                yield return new WaitForSeconds(0.1f);
                guanziButtonControllers[item].selectImage.SetActive(false);
            }

            // Second pass: each highlight lasts 0.05 s longer than the last and stops on the
            // chosen position. E.g. randomIndex 2 waits 0.5, 0.55 and 0.6 s.
            float waitTime = 0.5f;
            int step = 0;
            foreach (var item in value)
            {
                guanziButtonControllers[item].selectImage.SetActive(true);
                yield return new WaitForSeconds(waitTime);
                waitTime += 0.05f;
                if (step == randomIndex)
                {
                    Debug.Log(item);
                    // Saving "guanziN" = 1 makes later draws and price labels count this pack as
                    // owned.
                    PlayerPrefs.SetInt("guanzi" + item, 1);
                    guanziButtonControllers[item].SelectGuanZi();
                    guanziButtonControllers[item].selectImage.SetActive(false);
                    break;
                }
                step++;
                guanziButtonControllers[item].selectImage.SetActive(false);
            }
            // Turning shopUi off and on runs OnEnable again on its active children, so they
            // re-read PlayerPrefs and show the new state.
            shopUi.SetActive(false);
            shopUi.SetActive(true);
            uiMask.SetActive(false);
        }
    }
}
