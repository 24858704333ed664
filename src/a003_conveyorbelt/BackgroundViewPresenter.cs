/*
 * Drives the background of the conveyor-belt game scene. Init finds the Animator on the game scene
 * transform and sets the starting visibility of the game parent and the urgent lights.
 * SetupBackground moves the supplied background objects under that scene, and the Play methods
 * fire Animator triggers or toggle objects. Init must run before any trigger method, because anim
 * is assigned only there.
 */
using ELLEVO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace a003_conveyorbelt {
    public class BackgroundViewPresenter : GameViewPresenterBase {
        [SerializeField]
        Transform gameSceneTransform;

        [SerializeField]
        GameObject urgentLights;

        GameObject backgroundPrefab;

        public AudioClip bgm;
        public AudioClip alert;

        [SerializeField]
        GameObject currentGameParent;
        List<GameObject> currentBackground;

        Animator anim;

        public void Init() {
            // If the scene transform has no Animator, only an error is logged and anim stays
            // unassigned for every later trigger call.
            if (gameSceneTransform.GetComponent<Animator>() != null) {
                anim = gameSceneTransform.GetComponent<Animator>();
            }
            else {
                Debug.LogError("Animator not found!");
            }

            currentGameParent.SetActive(true);

            urgentLights.SetActive(false);
        }

        /// <summary>
        /// A null list (the default) changes nothing and keeps any earlier background. Otherwise
        /// the list is stored and each object is moved under the scene transform.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null) {
            if (background != null) {
                currentBackground = background;
                Debug.Log("BG Count: " + currentBackground.Count);
                for (int i = 0; i < currentBackground.Count; i++) {
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    // SetAsFirstSibling puts each background behind the scene's other children.
                    // With several items, the last one processed ends up first.
                    currentBackground[i].transform.SetAsFirstSibling();
                    currentBackground[i].transform.localScale = UnityEngine.Vector3.one;

                    RectTransform gameSceneRect = currentBackground[i].GetComponent<RectTransform>();
                    // Only x is reset to 0. The y offset is kept and z becomes 0, so (120, -40, 5)
                    // becomes (0, -40, 0).
                    UnityEngine.Vector3 newPos = new UnityEngine.Vector3(0, gameSceneRect.anchoredPosition.y, 0);
                    gameSceneRect.anchoredPosition3D = newPos;
                }
            }
        }

        public void StartPosAnim() {
            anim.SetTrigger("startPos");
        }

        public void PlayStartAnim() {
            anim.SetTrigger("start");
        }

        public void PlayStart2Anim() {
            anim.SetTrigger("start");
        }

        /// <summary>
        /// Switching the lights off before on reactivates them on every call, even when they were
        /// already active.
        /// </summary>
        public void PlayExpress() {
            urgentLights.SetActive(false);
            urgentLights.SetActive(true);
        }
        public void PlayPauseAnim() {
            currentGameParent.SetActive(false);
            anim.SetTrigger("pause");
        }

        public void PlayResumeAnim() {
            currentGameParent.SetActive(true);
            anim.SetTrigger("resume");
        }

        public void PlayRestartAnim() {
            PlayEndAnim();
        }

        /// <summary>
        /// Fires "end" and then "startPos" in the same call, so the Animator receives both
        /// triggers. PlayRestartAnim does exactly the same.
        /// </summary>
        public void PlayEndAnim() {
            anim.SetTrigger("end");
            StartPosAnim();
        }

        /// <summary>
        /// Becomes true once SetupBackground has received a non-null list, and never goes back to
        /// false.
        /// </summary>
        public bool GetCurrentBackground() {
            if (currentBackground == null) {
                return false;
            } else {
                return true;
            }
            
        }

        public void ParticlesActive(bool active) {
        }
    }
}
