// Stand-in for the analytics service, which isn't rebuilt here: each event is written to the log.
using UnityEngine;

namespace meldario
{
    public class YoumengController : MonoBehaviour
    {
        /// <summary>
        /// state 0 the level starts, 1 it ends.
        /// </summary>
        public void GameStartOrEnd(string level, int state)
        {
            Debug.Log("analytics: level " + level + (state == 0 ? " start" : " end"));
        }

        public void GameComplete(string level)
        {
            Debug.Log("analytics: complete, next level " + level);
        }

        public void CoinCost(int amount, int type)
        {
            Debug.Log("analytics: coins " + amount + " type " + type);
        }
    }
}
