/*
 * Result screen view. It shows the "correct/total" text, fires the result animator triggers, and
 * after a delay shows a button whose click is re-raised as onScreenClicked. Start creates that
 * event, so listeners added before Start are lost. ResultInAnim waits until ResultAppeared is
 * called.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace m014_sushimi
{
    public class ResultView : GameViewBase
    {
        // animator for result page
        private Animator anim;

        // set anim
        private bool startAnim;

        public OnScreenClickedEvent onScreenClicked; // use to send msg to presenter, and presenter will send signal to quizController
        public Text correctNumberText;
        public Button button;

        // clog init setup
        private bool isClicked;

        public GameObject WrongDish;

        private void Start()
        {
            // A new event object replaces whatever was assigned before, so ResultViewPresenter
            // must add its listener after this runs.
            onScreenClicked = new OnScreenClickedEvent();

            // animator setup
            anim = GetComponent<Animator>();
            
            button.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if ((object)onScreenClicked != null)
            {
                onScreenClicked.RemoveAllListeners();
            }
        }

        public void SetAnswerText(int sectionQuestion, int correctSushiClicked)
        {
            // Example: SetAnswerText(10, 7) shows "7/10".
            correctNumberText.text = correctSushiClicked.ToString() + "/" + sectionQuestion.ToString();
        }

        /// <summary>
        /// Waits 2 s of scaled time, then shows the button. Old listeners are removed before
        /// Clicked is added, so repeated calls leave exactly one handler.
        /// </summary>
        public IEnumerator CanSkip()
        {
            yield return new WaitForSeconds(2.0f);

            button.gameObject.SetActive(true);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(Clicked);
        }

        public void Clicked()
        {
            onScreenClicked.Invoke();
        }

        public void ButtonOff()
        {
            button.gameObject.SetActive(false);
        }
        #region Animation
        // part 1. scroll page in
        public IEnumerator ResultInAnim()
        {
            anim.SetTrigger("resultAppear");

            startAnim = false;

            // Polls every frame; if ResultAppeared is never called, this coroutine and any caller
            // yielding on it never finish.
            while (startAnim == false)
                yield return null;

            yield return null;
        }
        public void ResultAppeared()
        {
            startAnim = true;
        }
        // part 2. scroll page out

        public void ResultOutAnim()
        {
            anim.SetTrigger("resultDisppear");
        }

        public void ResultEndAnim()
        {
            anim.SetTrigger("resultEnd");
        }

        public void StartPosAnim()
        {
            anim.SetTrigger("startPosition");
        }
        #endregion
    }
}
