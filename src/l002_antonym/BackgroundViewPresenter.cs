/*
 * Places supplied background objects under the game scene's transform and drives that scene's
 * Animator through named triggers. Init must run first: it caches the Animator, and each Play*Anim
 * method uses that cached reference, so calling one before Init, or after Init logged a missing
 * Animator, throws a NullReferenceException. SetupBackground and GetCurrentBackground share the
 * currentBackground list, which stays null until a non-null list is passed in.
 */
using System.Collections.Generic;
using UnityEngine;

namespace l002_antonym {
    public class BackgroundViewPresenter : GameViewPresenterBase {
        [SerializeField]
        Transform gameSceneTransform;

        [SerializeField] ParticleSystem currentWaterPopup;
        [SerializeField] ParticleSystem winningParticle;
        GameObject backgroundPrefab;
        List<GameObject> currentBackground = null;

        public AudioClip bgm;
        public AudioClip winAudio;

        Animator anim;


        public void Init() {
            if (gameSceneTransform.GetComponent<Animator>() != null) {
                anim = gameSceneTransform.GetComponent<Animator>();
            }
            else {
                Debug.LogError("Animator not found!");
            }
        }

        /// <summary>
        /// Each object is reparented and moved to first sibling in list order, so the last item
        /// ends up first and is drawn behind the others on a UI canvas; for [A, B] the order
        /// becomes B, A, then the older children. Anchored x and z are zeroed while y is kept. A
        /// null argument leaves any earlier background in place.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null) {
            if (background != null) {
                currentBackground = background;

                for (int i = 0; i < currentBackground.Count; i++) {
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    currentBackground[i].transform.SetAsFirstSibling();
                    currentBackground[i].transform.localScale = Vector3.one;
                    var bg = currentBackground[i].GetComponent<RectTransform>();
                    var anchorPos = new Vector3(0, bg.anchoredPosition.y, 0);
                    bg.anchoredPosition3D = anchorPos;
                }
            }
        }


        public void WinParticle() {
            winningParticle.Play();
        }

        public void PlayStartAnim() {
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
        /// Reports only whether a list was ever assigned, not whether it has items.
        /// </summary>
        public bool GetCurrentBackground() {
            if (currentBackground == null) {
                return false;
            }
            return true;
        }
    }
}
