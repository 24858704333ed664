/*
 * A button view that raises onButtonClicked with true and the pointer data as soon as the pointer
 * goes down, and plays correct or wrong feedback through its Animator. Init must run first,
 * because it creates the event and caches the Animator.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace m017_embroidery
{
    public class ButtonView : GameViewBase
    {
        public OnButtonClickedEvent onButtonClicked;
        Animator anim;

        void Start()
        {
            base.Start();
        }

        public void Init()
        {
            anim = GetComponent<Animator>();
            // Builds a new event object, so any listeners added before Init are dropped.
            onButtonClicked = new OnButtonClickedEvent();
        }

        /// <summary>
        /// Fires on press, not on release.
        /// </summary>
        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            Debug.Log("Pointer Down");
            onButtonClicked.Invoke(true, data);
        }

        public void CorrectAnim()
        {
            anim.SetTrigger("correct");
        }

        public void WrongAnim()
        {
            anim.SetTrigger("wrong");
        }

        /// <summary>
        /// Removes all listeners so subscribers are not kept referenced once the button is
        /// destroyed.
        /// </summary>
        void OnDestroy()
        {
            if (onButtonClicked != null)
            {
                onButtonClicked.RemoveAllListeners();
            }
        }
    }
}
