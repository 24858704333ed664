/*
 * Relays a board's animation callbacks back to its BoardView. Init creates six UnityEvents,
 * SetupBoardElement hooks one BoardView handler to each, and the private parameterless methods
 * raise them. BoardView reads its Animator from this object, so Unity animation events on that
 * Animator can reach these methods by name. Init must come before SetupBoardElement, because the
 * setup calls RemoveAllListeners on the events that Init creates.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

namespace f009_darumaotoshi
{
    public class BoardElement : MonoBehaviour
    {
        /// <summary>
        /// Each event holds at most one runtime listener, because SetupBoardElement clears each
        /// event before it adds a handler.
        /// </summary>
        private UnityEvent onCorrectParticle;
        private UnityEvent onComboParticle;
        private UnityEvent onTurnOffCollider;
        private UnityEvent onDestroyBoard;
        private UnityEvent onBoom;
        private UnityEvent onWrongChangeColor;

        public void Init()
        {
            onCorrectParticle = new UnityEvent();
            onComboParticle = new UnityEvent();
            onTurnOffCollider = new UnityEvent();
            onDestroyBoard = new UnityEvent();
            onBoom = new UnityEvent();
            onWrongChangeColor = new UnityEvent();
        }

        /// <summary>
        /// The actions are tied to events in argument order: correct and combo play particles,
        /// offCollider stops the board's physics, destroy deactivates the board, boom plays the
        /// bomb particle, and wrongChangeColor recolors it. Clearing first means a second call
        /// replaces the earlier handlers rather than stacking them.
        /// </summary>
        public void SetupBoardElement(UnityAction correct, UnityAction combo, UnityAction offCollider, UnityAction destroy, UnityAction boom, UnityAction wrongChangeColor)
        {
            // Correct Event
            onCorrectParticle.RemoveAllListeners();
            onCorrectParticle.AddListener(correct);

            // Combo Event
            onComboParticle.RemoveAllListeners();
            onComboParticle.AddListener(combo);

            // OffColllider Event
            onTurnOffCollider.RemoveAllListeners();
            onTurnOffCollider.AddListener(offCollider);
            
            // DestroyBoard Event
            onDestroyBoard.RemoveAllListeners();
            onDestroyBoard.AddListener(destroy);

            // Boom Event
            onBoom.RemoveAllListeners();
            onBoom.AddListener(boom);

            // WrongChange Event
            onWrongChangeColor.RemoveAllListeners();
            onWrongChangeColor.AddListener(wrongChangeColor);
        }

        /// <summary>
        /// Each relay checks for null, so a callback that fires before Init does nothing instead of
        /// throwing.
        /// </summary>
        private void PlayCorrectParticle()
        {
            if(onCorrectParticle != null)
            {
                onCorrectParticle.Invoke();
            }
        }

        private void PlayComboParticle()
        {
            if(onComboParticle != null)
            {
                onComboParticle.Invoke();
            }
        }

        private void TurnOffCollider()
        {
            if(onTurnOffCollider != null)
            {
                onTurnOffCollider.Invoke();
            }
        }

        private void DestroyBoard()
        {
            if(onDestroyBoard != null)
            {
                onDestroyBoard.Invoke();
            }
        }

        private void PlayBoomParticle()
        {
            if(onBoom != null)
            {
                onBoom.Invoke();
            }
        }

        private void PlayWrongAction()
        {
            if(onWrongChangeColor != null)
            {
                onWrongChangeColor.Invoke();
            }
        }

        /// <summary>
        /// The null checks cover a board destroyed before Init ran. Clearing the listeners drops
        /// this object's references to the BoardView handlers.
        /// </summary>
        private void OnDestroy()
        {
            // Correct Event
            if(onCorrectParticle != null)
            {
                onCorrectParticle.RemoveAllListeners();
            }

            // Combo Event
            if(onComboParticle != null)
            {
                onComboParticle.RemoveAllListeners();
            }

            // OffColllider Event
            if(onTurnOffCollider != null)
            {
                onTurnOffCollider.RemoveAllListeners();
            }
            
            // DestroyBoard Event
            if(onDestroyBoard != null)
            {
                onDestroyBoard.RemoveAllListeners();
            }

            // Boom Event
            if(onBoom != null)
            {
                onBoom.RemoveAllListeners();
            }

            // WrongChange Event
            if(onWrongChangeColor != null)
            {
                onWrongChangeColor.RemoveAllListeners();
            }
        }
    }
}
