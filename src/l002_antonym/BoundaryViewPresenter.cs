/*
 * Toggles the boundary objects of the play area and relays the death boundary's deadline event to
 * this component's own onBubbleTouchCeiling event. Init re-enables topBound and clears listeners
 * before adding its handler, so repeated Init calls leave exactly one subscription; OnDestroy
 * clears them again.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace l002_antonym {
    public class BoundaryViewPresenter : GameViewPresenterBase {
        public GameObject topBound;
        public GameObject leftBound;
        public GameObject rightBound;
        public DeathBoundaryView dBound;
        public OnBubbleTouchedDeadlineEvent onBubbleTouchCeiling;

        public void Init() {
            ResetWinBound();
            dBound.onBubbleTouchedDeadline.RemoveAllListeners();
            dBound.onBubbleTouchedDeadline.AddListener(OnBubbleTouchCeiling);
        }

        void Update() {

        }

        private void OnDestroy() {
            dBound.onBubbleTouchedDeadline.RemoveAllListeners();
        }

        public void RemoveWinBound() {
            topBound.SetActive(false);
        }

        public void ResetWinBound() {
            topBound.SetActive(true);
        }

        public void RemoveDeathBound() {
            dBound.gameObject.SetActive(false);
        }

        public void ResetDeathBound() {
            dBound.gameObject.SetActive(true);
        }

        /// <summary>
        /// Forwards only when the event object is assigned; an unassigned field is skipped without
        /// error.
        /// </summary>
        public void OnBubbleTouchCeiling() {
            if (onBubbleTouchCeiling != null) {
                onBubbleTouchCeiling.Invoke();
            }
        }
    }
}
