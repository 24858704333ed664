/*
 * Shows the answer text for the bee house and fires its animations. It keeps a readyForNext flag
 * that is true at Start, false after SetAnswer, and true again once ReadyForNewAnswer is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace a016_quickeye
{
    public class BeeHouseView : GameViewBase
    {
        [SerializeField] private Text questionText;
        [SerializeField] private Animator _anim;
        public GameObject allBees;
        public bool readyForNext;

        public void Start()
        {
            readyForNext = true;
        }

        public void SetAnswer(string _ans)
        {
            questionText.text = _ans;
            AppearAnim();
            readyForNext = false;
        }

        public void ResetText()
        {
            // Clears only the text, leaving readyForNext and the animator as they are.
            questionText.text = string.Empty;
        }

        public void AppearAnim()
        {
            _anim.SetTrigger("appear");
        }

        public void ResetAnim()
        {
            _anim.SetTrigger("reset");
        }

        public void WrongAnim()
        {
            _anim.SetTrigger("wrong");
        }

        public void ChangeAnim()
        {
            _anim.SetTrigger("change");
        }

        public void LoseAnim()
        {
            _anim.SetTrigger("lose");
        }

        public void BeforeWinAnim()
        {
            _anim.SetTrigger("beforeWin");
        }

        public void WinAnim()
        {
            _anim.SetTrigger("win");
        }

        /// <summary>
        /// Unlike the triggers, isEnd is a bool parameter, so it stays set until IsEnd is called
        /// again.
        /// </summary>
        public void IsEnd(bool end)
        {
            _anim.SetBool("isEnd", end);
        }

        public void ReadyForNewAnswer ()
        {
            readyForNext = true;
        }
    }
}
