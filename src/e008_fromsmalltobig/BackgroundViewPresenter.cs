/*
 * Attaches background objects under the game scene transform and drives that transform's Animator
 * through named triggers for start, pause, resume, restart and end. Init must run before any Play
 * method, because anim is only filled there. SetupBackground stores the list it is given, and
 * GetCurrentBackground reports whether such a list has been stored.
 */
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable 0414 // Disable warning: The private field is assigned but its value is never used.

namespace e008_fromsmalltobig
{
    public class BackgroundViewPresenter : GameViewPresenterBase {

        [SerializeField]
        private Transform       gameSceneTransform;
        private GameObject      backgroundPrefab;
        private List< GameObject > currentBackground;

        public AudioClip bgm;
        private Animator anim;

        public void Init()
        {
            // If the scene transform has no Animator, only an error is logged and anim stays
            // unset, yet every Play method calls SetTrigger on it.
            if(gameSceneTransform.GetComponent<Animator>() != null)
            {
                anim = gameSceneTransform.GetComponent<Animator>();
            } else {
                Debug.LogError("Animator not found!");
            }
        }

        /// <summary>
        /// A null argument leaves the stored list and the scene untouched, so calling with no
        /// argument does nothing.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null) {
            if(background != null) {
                currentBackground = background;
                for (int i = 0; i < currentBackground.Count; i++)
                {
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    // Each item is moved to index 0 under the scene, so later list items end up
                    // before earlier ones: for [A, B] the order becomes B, A, ahead of the scene's
                    // other children and so drawn behind them.
                    currentBackground[i].transform.SetAsFirstSibling();
                    // SetParent keeps the world transform by default, which can leave a non-unit
                    // local scale; resetting it here makes each background use the scene's own
                    // scale.
                    currentBackground[i].transform.localScale = Vector3.one;
                    RectTransform rectTf = currentBackground[i].GetComponent<RectTransform>();
                    Vector3 fixPos = new Vector3(rectTf.anchoredPosition.x, 0, 0); //set Y axis to 0, because the movement
                    rectTf.anchoredPosition3D = fixPos; //won't play correctly with the background animation
                }
            }
        }

        #region Play Animation

        public void PlayStartAnim()
        {
            anim.SetTrigger("start");
        }

        public void PlayStart2Anim()
        {
            anim.SetTrigger("start2");
        }

        public void PlayPauseAnim()
        {
            anim.SetTrigger("pause");
        }
        
        public void PlayResumeAnim()
        {
            anim.SetTrigger("resume");
        }

        public void PlayRestartAnim()
        {
            anim.SetTrigger("restart");
        }

        public void PlayEndAnim()
        {
            anim.SetTrigger("end");
        }

        #endregion

        #region Others

        /// <summary>
        /// Returns true once SetupBackground has received a non-null list; it does not hand out the
        /// list itself.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if (currentBackground == null)
                return false;
            else
                return true;
        }

        #endregion
    }
}
