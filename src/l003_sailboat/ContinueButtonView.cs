/*
 * A continue button that raises onButtonClicked on pointer down and plays appear and exit
 * animations.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace l003_sailboat
{
    public class ContinueButtonView : GameViewBase
    {

        Animator anim;
        public OnContinueButtonClickedEvent onButtonClicked;

        void Start()
        {
            base.Start();
            anim = GetComponent<Animator>();
            // The event is created here, so listeners such as ButtonViewPresenter's must be added
            // after Start runs or they are discarded.
            onButtonClicked = new OnContinueButtonClickedEvent();
        }

        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            onButtonClicked.Invoke(data);
        }

        public void AppearAnim()
        {
            anim.SetTrigger("continue");
        }

        public void ExitAnim()
        {
            anim.SetTrigger("exit");
        }

        void Update()
        {

        }
    }
}
