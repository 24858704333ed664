/*
 * Passes game-flow calls to one BeeHouseView: resetting its text and animation, handing it
 * answers, and starting the win, wrong, lose and change animations. Init does the same as _Reset
 * and also hides the bee group. SetAnswer is a coroutine, so it must be started with
 * StartCoroutine rather than called directly.
 */
using PelraVio;
using System.Collections;
using UnityEngine;

namespace a016_quickeye
{
    public class BeeHouseViewPresenter : GameViewPresenterBase
    {
        public BeeHouseView beeHouseView;
            
        public void Init()
        {
            beeHouseView.ResetText();
            beeHouseView.ResetAnim();
            beeHouseView.ReadyForNewAnswer();
            SetActiveAllBees(false);
        }

        public void _Reset()
        {
            beeHouseView.ResetText();
            beeHouseView.ResetAnim();
            beeHouseView.ReadyForNewAnswer();
        }

        /// <summary>
        /// Checks once per frame until the view reports readyForNext, then passes the answer on;
        /// while readyForNext stays false the answer is never set.
        /// </summary>
        public IEnumerator SetAnswer(string _ans)
        {
            while (!beeHouseView.readyForNext)
            {
                yield return new WaitForEndOfFrame();
            }
            beeHouseView.SetAnswer(_ans);
        }

        public void BeforeWinAnim()
        {
            beeHouseView.BeforeWinAnim();
        }

        public void WinAnim()
        {
            beeHouseView.WinAnim();
        }

        /// <summary>
        /// isEnd is passed to the view after the wrong animation is triggered.
        /// </summary>
        public void WrongAnim(bool isEnd)
        {
            beeHouseView.WrongAnim();
            beeHouseView.IsEnd(isEnd);

        }

        public void SetActiveAllBees(bool active)
        {
            beeHouseView.allBees.SetActive(active);
        }

        public void LoseAnim()
        {
            beeHouseView.LoseAnim();
        }

        public void ChangeAnim()
        {
            beeHouseView.ChangeAnim();
        }

    }
}
