/*
 * Displays one mushroom by applying a pattern sprite and two colors, playing Animator triggers at
 * per-state speeds, and firing particle effects for correct, combo and incorrect feedback.
 * Pointer-down is reported through the view's own click event. CreateMushroom must run first,
 * because the coroutine it starts assigns the Animator and the click event before its first wait.
 */
namespace v006_set{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections;
    using DG.Tweening;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class MushroomView : GameViewBase {
        public MushroomAttr attr;
        public Image[] patterns;
        public Image[] mainImage;
        public Image[] bottomImage;

        public ParticleSystem lineUp;
        public ParticleSystem lineDown;
        public ParticleSystem growingCorrect;
        public ParticleSystem combo;

        [Header("setup by script")]
        public OnMushRoomClickedEvent onMushroomClicked;
        /// <summary>
        /// Kept so OnDestroy can stop the setup coroutine if the view is destroyed while that
        /// coroutine is still waiting.
        /// </summary>
        public IEnumerator createIenum;
        
        Animator anim;

        void Start() {
            base.Start();
        }
        
        public void CreateMushroom(MushroomAttr _attr, Sprite _patterns, Color _bottomColor, Color _color) {
            createIenum = _CreateMushroom(_attr, _patterns, _bottomColor, _color);
            StartCoroutine(createIenum);
        }

        /// <summary>
        /// Everything before the yield runs at once inside StartCoroutine, so onMushroomClicked
        /// already exists when the caller adds listeners. The random 0.05 to 0.2 second delay
        /// staggers the grow trigger and the sprite and color changes across mushrooms created
        /// together.
        /// </summary>
        IEnumerator _CreateMushroom(MushroomAttr _attr, Sprite _patterns, Color _bottomColor, Color _color) {
            attr = _attr;
            onMushroomClicked = new OnMushRoomClickedEvent();
            anim = GetComponentInChildren<Animator>();
            anim.speed = 2f;
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.2f));
            anim.SetTrigger("grow");            
            foreach (Image img in patterns) {
                img.sprite = _patterns;
            }
            foreach (Image img in bottomImage) {
                img.color = _bottomColor;
            }
            foreach (Image img in mainImage) {
                img.color = _color;
            }
        }
        /// <summary>
        /// Forwards the pointer-down with this view as the sender, so listeners know which mushroom
        /// was hit.
        /// </summary>
        protected override void OnPointerDownDelegate(PointerEventData data) {
            onMushroomClicked.Invoke(this, data);
        }

        public void SelectAnim() {
            anim.speed = 1f;
            anim.SetTrigger("select");
        }
        /// <summary>
        /// Each effect is snapped back to the view's local origin before it is enabled and played.
        /// </summary>
        public void CorrectAnim(){
            anim.speed = 1.3f;
            anim.SetTrigger("correct");
            
            lineUp.gameObject.transform.localPosition = Vector3.zero;
            lineUp.gameObject.SetActive(true);
            lineUp.Play();

            growingCorrect.gameObject.transform.localPosition = Vector3.zero;
            growingCorrect.gameObject.SetActive(true);
            growingCorrect.Play();
        }
        /// <summary>
        /// Same as CorrectAnim, with the combo particle effect also played.
        /// </summary>
        public void ComboAnim() {
            anim.speed = 1.3f;
            anim.SetTrigger("correct");
            
            lineUp.gameObject.transform.localPosition = Vector3.zero;
            lineUp.gameObject.SetActive(true);
            lineUp.Play();

            combo.gameObject.transform.localPosition = Vector3.zero;
            combo.gameObject.SetActive(true);
            combo.Play();
            
            growingCorrect.gameObject.transform.localPosition = Vector3.zero;
            growingCorrect.gameObject.SetActive(true);
            growingCorrect.Play();
        }
        /// <summary>
        /// Plays the incorrect trigger at 0.8 speed, slower than the 1.3 used for correct and
        /// combo.
        /// </summary>
        public void IncorrectAnim() {

            anim.speed = 0.8f;
            lineDown.gameObject.transform.localPosition = Vector3.zero;
            anim.SetTrigger("incorrect");
            lineDown.gameObject.SetActive(true);
            lineDown.Play();
        }
        public void IdleAnim(){
            anim.speed = 2f;
            anim.SetTrigger("idle");
        }
        void Update() {

        }

        /// <summary>
        /// Stopping the coroutine keeps it from writing to the images after destruction, and
        /// clearing listeners also drops the presenter's forwarding handler.
        /// </summary>
        void OnDestroy() {
            if (createIenum != null) {
                StopCoroutine(createIenum);
            }
            if (onMushroomClicked != null) {
                onMushroomClicked.RemoveAllListeners();
            }
        }
    }
}
