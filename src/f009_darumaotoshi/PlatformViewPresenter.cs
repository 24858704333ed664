/*
 * Relays the platform's board and Daruma contact events through its own events, so outside code
 * listens here rather than on the PlatformView. Init initializes the platform and hooks up the
 * relays.
 */
using UnityEngine;
using UnityEngine.Events;

namespace f009_darumaotoshi
{
    public class PlatformViewPresenter : MonoBehaviour
    {
        [SerializeField]
        private PlatformView platform;

        // ---Event Action---
        public OnPlatformTouchBoardEvent onPlatformTouchBoard;
        public OnPlatformTouchDarumaEvent onPlatformTouchDaruma;

        // Start is called before the first frame update
        void Start()
        {
            // Setup Event
            onPlatformTouchBoard = new OnPlatformTouchBoardEvent();
            onPlatformTouchDaruma = new OnPlatformTouchDarumaEvent();
        }

        private void OnDestroy()
        {
            // Board Touch Platform Event
            if(onPlatformTouchBoard != null)
            {
                onPlatformTouchBoard.RemoveAllListeners();
            }

            // Daruma Touch Platform Event
            if(onPlatformTouchDaruma != null)
            {
                onPlatformTouchDaruma.RemoveAllListeners();
            }
        }

        public void Init()
        {
            // This reads the platform's events, which PlatformView creates in its Start, so Init
            // must be called after that Start has run.
            platform.Init();
            platform.onPlatformTouchBoard.RemoveAllListeners();
            platform.onPlatformTouchBoard.AddListener(PlatformTouchBoard);
            platform.onPlatformTouchDaruma.RemoveAllListeners();
            platform.onPlatformTouchDaruma.AddListener(PlatformTouchDaruma);
        }

        // ---Event Implement---
        private void PlatformTouchBoard(BoardView view)
        {
            // The view may be null when a board leaves the trigger, and it is passed on unchanged.
            if (onPlatformTouchBoard != null)
            {
                onPlatformTouchBoard.Invoke(view);
            }
        }

        private void PlatformTouchDaruma()
        {
            // The null check covers a contact that arrives before this presenter's Start has
            // created its events.
            if(onPlatformTouchDaruma != null)
            {
                onPlatformTouchDaruma.Invoke();
            }
        }
    }
}
