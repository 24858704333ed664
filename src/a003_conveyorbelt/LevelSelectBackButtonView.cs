/*
 * Wraps the back button: Init hooks the Button's click to raise onBackSelected. Init creates the
 * event, so listeners must subscribe after it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace a003_conveyorbelt {
    public class LevelSelectBackButtonView : GameViewBase {
        public OnBackSelectedEvent onBackSelected;

        private Button button;

        private void Start() {
            base.Start();
        }

        public void Init() {
            button = GetComponent<Button>();
            onBackSelected = new OnBackSelectedEvent();

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(BackClicked);
        }

        private void BackClicked() {
            onBackSelected.Invoke();
        }

        /// <summary>
        /// The empty body replaces the base pointer-down handling, so a press does nothing beyond
        /// the click.
        /// </summary>
        protected override void OnPointerDownDelegate(PointerEventData data) {

        }

        private void Update() {

        }

        private void OnDestroy() {
            if (onBackSelected != null) {
                onBackSelected.RemoveAllListeners();
            }
        }
    }
}
