/*
 * Forwards pointer-down events to onScreenClicked, but only when the primary mouse button went
 * down this frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace f008_colorshape
{
    public class ScreenDetectorView : GameViewBase
    {
        public OnScreenClickedEvent onScreenClicked;

        private void Start()
        {
            base.Start();
        }

        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            if (Input.GetMouseButtonDown(0)) {
                onScreenClicked.Invoke(data);
            }
        }

        void Update()
        {
        }
    }
}
