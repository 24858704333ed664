/*
 * Drives the game scene's background and its animations. Init caches the Animator on
 * gameSceneTransform. SetupBackground moves the given background objects under that transform. The
 * Play methods fire named triggers on that Animator, or on the separate pause-curtain Animator.
 */
using UnityEngine;
using System.Collections.Generic;

namespace a013_dropcard
{
    public class BackgroundViewPresenter : GameViewPresenterBase
    {
        [SerializeField]
        private Transform gameSceneTransform;
        private GameObject backgroundPrefab;
        private List<GameObject> currentBackground;

        public AudioClip bgm;

        [SerializeField]
        private Animator pauseCurtainAnim;

        private Animator anim;

        /// <summary>
        /// Must run before any Play*Anim call, because those use anim without a null check. If
        /// gameSceneTransform has no Animator, an error is logged and anim stays unset.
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

        /// <summary>
        /// A null list leaves the current background as it is. Each object is made first sibling in
        /// turn, so the list ends up reversed at the front of the children: [A, B] leaves B first,
        /// then A, then the earlier children. In Unity UI, earlier siblings draw behind later ones.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null)
        {
            if (background != null)
            {
                currentBackground = background;

                for (int i = 0; i < currentBackground.Count; i++)
                {
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    currentBackground[i].transform.SetAsFirstSibling();
                    currentBackground[i].transform.localScale = Vector3.one;
                    RectTransform rect = currentBackground[i].GetComponent<RectTransform>();
                    // Keeps the anchored y and zeroes x and z, which centres the piece
                    // horizontally on its parent. Each object is assumed to have a RectTransform.
                    Vector3 temp = new Vector3(0, rect.anchoredPosition.y, 0f);
                    rect.anchoredPosition3D = temp;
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
        /// True once SetupBackground has received a non-null list; it returns only this flag, not
        /// the objects.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if (currentBackground == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The curtain triggers go to pauseCurtainAnim, which is set in the Inspector and does not
        /// depend on Init.
        /// </summary>
        public void PlayCurtainPause()
        {
            pauseCurtainAnim.SetTrigger("pause");
        }

        public void PlayCurtainResume()
        {
            pauseCurtainAnim.SetTrigger("resume");
        }

        public void PlayCurtainReset()
        {
            pauseCurtainAnim.SetTrigger("reset");
        }
    }
}
