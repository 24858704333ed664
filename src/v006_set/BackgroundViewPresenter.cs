/*
 * Attaches background objects under a game scene transform and drives that transform's Animator
 * through named triggers for the start, pause, resume, restart and end phases. Init must run
 * before any Play method, because it caches the Animator that every trigger call uses.
 */
namespace v006_set{
    using UnityEngine;
    using System.Collections.Generic;

    public class BackgroundViewPresenter : GameViewPresenterBase {
        [SerializeField] private Transform gameSceneTransform;
        GameObject backgroundPrefab;
        List<GameObject> currentBackground;
        public AudioClip bgm;

        private Animator anim;
        
        public BackgroundViewPresenter(){ }
        public void Init() {
            // If no Animator is found, anim stays unset, so the Play methods rely on this check
            // passing.
            if (gameSceneTransform.GetComponent<Animator>() != null)
            {
                anim = gameSceneTransform.GetComponent<Animator>();
            } else {
                Debug.LogError("Animator not found!");
            }
        }

        public void SetupBackground(List<GameObject> background = null) {
            // A null argument leaves any previously set background in place.
            if(background != null) {
                currentBackground = background;
                for(int i = 0; i < currentBackground.Count; i++){
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    // Moving each object to first sibling puts it behind the scene's other
                    // children in UI draw order, and each later entry is moved in front of the
                    // earlier ones, so the last list entry ends up first.
                    currentBackground[i].transform.SetAsFirstSibling();
                    currentBackground[i].transform.localScale = Vector3.one;
                    RectTransform rt = currentBackground[i].GetComponent<RectTransform>();
                    // Only the horizontal offset is reset: an anchored position of (120, -40)
                    // becomes (0, -40, 0).
                    Vector3 v3 = new Vector3(0,rt.anchoredPosition.y,0);
                    rt.anchoredPosition3D = v3;
                }
            }
        }

        public void PlayStartAnim(){
            anim.SetTrigger("start");
        }

        public void PlayStart2Anim() {
            anim.SetTrigger("start2");
        }

        public void PlayPauseAnim() {
            anim.SetTrigger("pause");
        }

        public void PlayResumeAnim() {
            anim.SetTrigger("resume");
        }

        public void PlayRestartAnim() {
            anim.SetTrigger("restart");
        }

        public void PlayEndAnim() {
            anim.SetTrigger("end");
        }
        /// <summary>
        /// Reports whether SetupBackground has ever received a non-null list.
        /// </summary>
        public bool GetCurrentBackground() {
            if (currentBackground == null) {
                return false;
            }
            return true;
        }
    }
}
