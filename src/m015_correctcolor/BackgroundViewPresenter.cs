/*
 * Attaches background objects supplied by the caller under a UI parent and fires named triggers on
 * the game scene's Animator. Init must run before any Play*Anim call, because it is the only place
 * that sets the Animator. SetupBackground stores the list it is given, which lets
 * GetCurrentBackground report whether a background has been set up.
 */
using System.Collections.Generic;
using UnityEngine;

namespace m015_correctcolor
{
    public class BackgroundViewPresenter : GameViewPresenterBase
    {
        [SerializeField]
        private Transform gameSceneTransform;
        [SerializeField]
        private Transform backgroundParent;
        private GameObject backgroundPrefab;
        private List<GameObject> currentBackground;
        public AudioClip bgm;
        private Animator anim;

        public BackgroundViewPresenter() { }

        /// <summary>
        /// Caches the Animator found on gameSceneTransform. If there is none, it logs an error and
        /// leaves anim null, and every Play*Anim call then throws.
        /// </summary>
        public void Init()
        {
                    if (gameSceneTransform.GetComponent<Animator>() != null)
            {
                anim = gameSceneTransform.GetComponent<Animator>();
            }
            else
            {
                Debug.LogError("Animator not found!");
            }
        }

        #region Main Methods
        /// <summary>
        /// A null argument changes nothing, so an earlier background stays in place.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null)
        {
            if (background != null)
            {
                currentBackground = background;
                for (int i = 0; i < currentBackground.Count; i++)
                {
                    currentBackground[i].transform.SetParent(backgroundParent);
                // Each item moves to the front of the sibling order in turn, so the list ends up
                // reversed. For example, [A, B, C] becomes C, B, A under backgroundParent, with
                // earlier siblings drawn behind later ones in UI layout.
                currentBackground[i].transform.SetAsFirstSibling();
                currentBackground[i].transform.localScale = Vector3.one;
                RectTransform rect = currentBackground[i].GetComponent<RectTransform>();
                // Keeps the current y, snaps x to 0 and pushes z to -5. For example, an anchored
                // position of (120, 40) becomes (0, 40, -5).
                Vector3 offset = new Vector3(0, rect.anchoredPosition.y, -5);
                rect.anchoredPosition3D = offset;
                }
            }
        }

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
        /// <summary>
        /// Returns true once SetupBackground has received a non-null list, and false before that.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if (currentBackground == null)
            {
                return false;
            }
            return true;
        }
        #endregion

    }
}
