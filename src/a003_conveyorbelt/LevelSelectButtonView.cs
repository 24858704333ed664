/*
 * Level button with locked and unlocked visuals and press animations. A click raises
 * onLevelSelected with the button itself, so listeners can read its level.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace a003_conveyorbelt {
    public class LevelSelectButtonView : GameViewBase {
        public OnLevelSelectedEvent onLevelSelected;

        public int level;

        Animator anim;
        private Button button;
        [SerializeField] GameObject lock_btm_obj;
        [SerializeField] GameObject unlock_btm_obj;
        Image _img;
        
        [SerializeField] Text levelText;

        private void Start() {
            base.Start();
        }

        /// <summary>
        /// Must run before LockThis or UnlockThis, which both use _img. It also creates the event
        /// that listeners attach to.
        /// </summary>
        public void Init() {
            button = GetComponent<Button>();
            onLevelSelected = new OnLevelSelectedEvent();

            anim = GetComponent<Animator>();

            _img = GetComponent<Image>();
            
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(onClicked);
        }

        /// <summary>
        /// The locked state stops its Image from receiving raycasts. The label is zero-padded below
        /// 10: level 7 shows "07" and level 12 shows "12".
        /// </summary>
        public void LockThis() {
            lock_btm_obj.SetActive(true);
            unlock_btm_obj.SetActive(false);
            _img.raycastTarget = false;
            levelText.text = (level < 10) ? 
                "0" + level.ToString() : level.ToString();
        }

        public void UnlockThis() {
            lock_btm_obj.SetActive(false);
            unlock_btm_obj.SetActive(true);
            _img.raycastTarget = true;
            levelText.text = (level < 10) ?
                "0" + level.ToString() : level.ToString();
        }

        /// <summary>
        /// The Animator needs "down" and "up" triggers for the press feedback.
        /// </summary>
        protected override void OnPointerDownDelegate(PointerEventData data) {
            anim.SetTrigger("down");
        }

        protected override void OnPointerUpDelegate(PointerEventData data) {
            anim.SetTrigger("up");
        }

        public void onClicked() {
            onLevelSelected.Invoke(this);
        }

        private void OnDestroy() {            
            if (onLevelSelected != null) {
                onLevelSelected.RemoveAllListeners();
            }
        }
    }
}
