/*
 * Lets a card pass three events (correct colour, wrong colour, particle playback) to callbacks
 * supplied by its owner. Init creates the events, SetupCardElement binds one listener to each, and
 * the private trigger methods invoke them.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace a013_dropcard
{
    public class CardElement : MonoBehaviour
    {

        private UnityEvent onCorrectColor;
        private UnityEvent onWrongColor;
        private UnityEvent onPlayParticle;

        /// <summary>
        /// Must run before SetupCardElement, which calls RemoveAllListeners on these events without
        /// a null check.
        /// </summary>
        public void Init()
        {
            onCorrectColor = new UnityEvent();
            onWrongColor = new UnityEvent();
            onPlayParticle = new UnityEvent();
        }

        void OnDestroy()
        {
            if (onCorrectColor != null)
            {
                onCorrectColor.RemoveAllListeners();
            }
            if (onWrongColor != null)
            {
                onWrongColor.RemoveAllListeners();
            }
            if (onPlayParticle != null)
            {
                onPlayParticle.RemoveAllListeners();
            }

        }

        /// <summary>
        /// Clearing before adding keeps exactly one listener per event. Calling this again on a
        /// reused card replaces the callbacks instead of stacking them.
        /// </summary>
        public void SetupCardElement(UnityAction correct, UnityAction wrong, UnityAction playParticles)
        {
            onCorrectColor.RemoveAllListeners();
            onCorrectColor.AddListener(correct);
            onWrongColor.RemoveAllListeners();
            onWrongColor.AddListener(wrong);
            onPlayParticle.RemoveAllListeners();
            onPlayParticle.AddListener(playParticles);
        }

        private void CorrectColor()
        {
            // The null check means a trigger fired before Init does nothing.
            if (onCorrectColor != null)
                onCorrectColor.Invoke();
        }

        private void WrongColor()
        {
            if (onWrongColor != null)
                onWrongColor.Invoke();
        }

        private void PlayAnimationParticle()
        {
            if (onPlayParticle != null)
                onPlayParticle.Invoke();
        }

    }
}
