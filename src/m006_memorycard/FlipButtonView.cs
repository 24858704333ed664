using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace m006_memorycard
{
    /**
     * @brief This class is attached to the UI view that covers the screen.
     *  It will handle the press events and pass the touch position on.
     */
    public class FlipButtonView : GameViewBase
    {
        public GameObject flipInstantly;
        public OnScreenClickedEvent onScreenClickedListener;

        bool canPress;
        Button fliping;

        public void CreateButton()
        {
            canPress = true;
        }

        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            base.OnPointerDownDelegate(data);
            ScreenClicked();
        }

        public void ScreenClicked()
        {
            if (!canPress) return;
            
            // Reads the first active touch, or the pointer position when there are no touches.
            Vector3 pos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
            if (onScreenClickedListener != null)
            {
                onScreenClickedListener.Invoke(pos);
            }
        }

        void OnDestroy() {
            // Throws if onScreenClickedListener was never assigned.
            onScreenClickedListener.RemoveAllListeners();
        }
    }
}
