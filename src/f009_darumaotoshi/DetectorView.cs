using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace f009_darumaotoshi
{
    /// <summary>
    /// Passes pointer input on as events; up and drag are only forwarded between StartTouching and
    /// EndTouching, while down always is.
    /// </summary>
    public class DetectorView : GameViewBase
    {
        private Vector3 startPos; // Pos to compare for detect swipe direction
        private bool isTouching; // Check whether player is touching the screen. For stop n restart control reaction

        // Event Action
        public OnDetectorTouchDownEvent onDetectorDown;
        public OnDetectorTouchUpEvent onDetectorUp;
        public OnDetectorDragEvent onDetectorDrag;
        

        // Start is called before the first frame update
        void Start()
        {
            // The events exist only from Start, so pointer input arriving before Start is dropped
            // by the null checks.
            base.Start();
            onDetectorDown = new OnDetectorTouchDownEvent();
            onDetectorUp = new OnDetectorTouchUpEvent();
            onDetectorDrag = new OnDetectorDragEvent();
        }

        private void OnDestroy()
        {
            // Detector Down Event
            if(onDetectorDown != null)
            {
                onDetectorDown.RemoveAllListeners();
            }

            // Detector Up Event
            if(onDetectorUp != null)
            {
                onDetectorUp.RemoveAllListeners();
            }

            // Detector Drag Event
            if(onDetectorDrag != null)
            {
                onDetectorDrag.RemoveAllListeners();
            }
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void Init()
        {

        }

        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            if(onDetectorDown != null)
            {
                onDetectorDown.Invoke(data);
            }

        }

        protected override void OnPointerUpDelegate(PointerEventData data)
        {
            // The false argument is a fixed value given to every listener of the up event.
            if (onDetectorUp != null && isTouching == true)
            {
                onDetectorUp.Invoke(data, false);
            }
        }

        protected override void OnPointerDragDelegate(PointerEventData data)
        {
            if (onDetectorDrag != null && isTouching == true)
            {
                // Listeners get the press point saved by StartTouching to compare with the current
                // position when judging swipe direction.
                onDetectorDrag.Invoke(data, startPos);
            }
        }

        /// <summary>
        /// Expected to be called by a touch-down listener; pressPosition is where this press began,
        /// not where the pointer is now.
        /// </summary>
        public void StartTouching(PointerEventData data)
        {
            startPos = data.pressPosition;
            isTouching = true;
        }

        public void EndTouching()
        {
            isTouching = false;
            startPos = Vector3.zero;
        }
    }
}
