/*
 * Detects what reaches the platform. Its trigger reports a BoardView entering or leaving and a
 * DarumaView entering, through two UnityEvents created in Start. Init sorts the object's
 * BoxCollider2Ds into the trigger collider and the solid collider.
 */
using UnityEngine;
using UnityEngine.Events;

namespace f009_darumaotoshi
{
    public class PlatformView : MonoBehaviour
    {
        private BoxCollider2D platformTrigger;
        private BoxCollider2D platformCollider;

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
            BoxCollider2D[] _boxColliders = gameObject.GetComponents<BoxCollider2D>();

            // Each collider goes into one slot based on its isTrigger flag; if there are several
            // of a kind, the last one found is kept.
            for(int i = 0; i < _boxColliders.Length; i++)
            {
                if(_boxColliders[i].isTrigger == true)
                {
                    platformTrigger = _boxColliders[i];
                }
                else
                {
                    platformCollider = _boxColliders[i];
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D col)
        {
            // The board check and the Daruma check are independent, so an object carrying both
            // components raises both events.
            if(col.GetComponent<BoardView>() != null)
            {
                if(onPlatformTouchBoard != null)
                {
                    onPlatformTouchBoard.Invoke(col.GetComponent<BoardView>());
                }
            }

            if(col.GetComponent<DarumaView>() != null)
            {
                if(onPlatformTouchDaruma != null)
                {
                    onPlatformTouchDaruma.Invoke();
                }
            }
        }

        private void OnTriggerExit2D(Collider2D col)
        {
            if (col.GetComponent<BoardView>() != null)
            {
                if (onPlatformTouchBoard != null)
                {
                    // A board leaving sends null instead of the view, meaning no board is
                    // touching, so listeners must accept a null view.
                    onPlatformTouchBoard.Invoke(null);
                }
            }
        }
        
    }
}
