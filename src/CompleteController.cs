using UnityEngine;

namespace meldario
{
    /// <summary>
    /// The level complete panel (this object). Its next button loads the next level.
    /// </summary>
    public class CompleteController : MonoBehaviour
    {
        public GameController controller;
        public GameManager gameManager;
        public int levelGold = 100;

        public void LevelComplete()
        {
            gameObject.SetActive(true);
            gameManager.GetGold(levelGold);
        }

        public void Next()
        {
            gameObject.SetActive(false);
            controller.ResetData();
        }
    }
}
