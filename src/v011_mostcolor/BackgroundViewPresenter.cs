/*
 * Parents the given background objects under the game scene transform and fires named triggers on
 * that transform's Animator for the start, pause, resume, restart and end phases. Init must run
 * before any Play method, because anim stays null otherwise and SetTrigger would throw.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace v011_mostcolor {
    public class BackgroundViewPresenter : GameViewPresenterBase {
        [SerializeField]
        Transform gameSceneTransform;

        GameObject backgroundPrefab;
        List <GameObject> currentBackground;

        public AudioClip bgm;

        Animator anim;

        public void Init () {
            // A missing Animator only logs an error, so anim is left unset.
            if (gameSceneTransform.GetComponent<Animator>() != null) {
                anim = gameSceneTransform.GetComponent<Animator>();
            } else {
                Debug.LogError("Animator not found!");
            }
        }

        public void SetupBackground (List<GameObject> background = null) {
            // A null argument keeps whatever list was set before.
            if (background != null) {
                currentBackground = background; //stage preface what bg(from question) must have

                for (int i = 0; i < currentBackground.Count; i++) {
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    // Moving each item to first sibling draws it behind the scene's other UI
                    // children. Because each item is moved in turn, the last item in the list ends
                    // up first.
                    currentBackground[i].transform.SetAsFirstSibling();
                    currentBackground[i].transform.localScale = Vector3.one;

                    RectTransform rect = currentBackground[i].GetComponent<RectTransform>();
                    // x and z are zeroed so the background is centred horizontally, while the
                    // prefab's own y offset is kept.
                    Vector3 posTemp = new Vector3(0, rect.anchoredPosition.y, 0);
                    rect.anchoredPosition3D = posTemp;
                }
            }
        }

        public void PlayStartAnim () {
            anim.SetTrigger("start");
        }

        public void PlayStart2Anim () {
            anim.SetTrigger("start2");
        }

        public void PlayPauseAnim () {
            anim.SetTrigger("pause");
        }

        public void PlayResumeAnim () {
            anim.SetTrigger("resume");
        }

        public void PlayRestartAnim () {
            anim.SetTrigger("restart");
        }

        public void PlayEndAnim () {
            anim.SetTrigger("end");
        }

        /// <summary>
        /// Reports only whether a list has been set, not its contents.
        /// </summary>
        public bool GetCurrentBackground () {
            if (currentBackground == null) {
                return false;
            }
            return true;
        }
    }
}
