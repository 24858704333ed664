/*
 * A choice button that passes pointer-down events, together with itself, through onButtonClicked.
 * It holds the word shown on two Text labels and plays feedback animations through Animator
 * triggers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace l003_sailboat
{
    public class ButtonView : GameViewBase
    {
        public Text text1;
        public Text text2;
        string _word;
        public string word { get { return _word; } }

        Animator anim;
        public bool canClick;
        public int leftRightIndex;
        public OnButtonClickedEvent onButtonClicked;

        void Start()
        {
            // Runs the base Start before caching the Animator, which every animation method here
            // uses.
            base.Start();
            anim = GetComponent<Animator>();
        }

        void OnDestroy()
        {
            if (onButtonClicked != null)
                onButtonClicked.RemoveAllListeners();
        }

        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            onButtonClicked.Invoke(this, data);
        }

        public void SetText(string _sendWord)
        {
            // Setting new text makes the button clickable again; the presenter's CantClick clears
            // the flag.
            canClick = true;
            _word = _sendWord;
            text1.text = _word;
            text2.text = _word;
        }

        public void CorrectAnim()
        {
            // Clearing a pending exit trigger keeps it from firing after the correct animation.
            anim.ResetTrigger("exit");
            anim.SetTrigger("correct");
        }

        public void TimesUpCorrectAnim()
        {
            anim.SetTrigger("tucorrect");
        }

        public void TimesUpWrongAnim()
        {
            anim.SetTrigger("tuwrong");
        }

        public void WrongAnim()
        {
            anim.ResetTrigger("exit");
            anim.SetTrigger("wrong");
        }

        public void ExitAnim()
        {
            anim.SetTrigger("exit");
        }

        public void ChangeAnim()
        {
            anim.ResetTrigger("exit");
            // Both triggers are cleared first, so only this fresh change trigger is pending.
            anim.ResetTrigger("change");
            anim.SetTrigger("change");
        }

        void Update()
        {

        }
    }
}
