/*
 * Places background objects under the game scene transform and drives that transform's Animator
 * through named triggers. Init must run before any Play call, because the Play methods use the
 * anim field that Init fills from the scene transform. SetupBackground can run at any time, and
 * GetCurrentBackground reports whether it has received a list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace a016_quickeye
{
    public class BackgroundViewPresenter : MonoBehaviour
    {
        [SerializeField] Transform gameSceneTransform;

        GameObject backgroundPrefab;

        List<GameObject> currentBackground;
        public AudioClip bgm;
        public Animator anim;

        /// <summary>
        /// Reads the Animator from gameSceneTransform. When none is found it only logs, so anim
        /// keeps whatever value it already held, such as one set in the Inspector.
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
        /// A null argument leaves currentBackground unchanged, so an earlier list stays in place.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null)
        {
            if (background != null)
            {
                currentBackground = background;
                // The loop body touches each element in turn, so every element is reparented.
                // Each element gets the same steps.
                for (int i = 0; i < currentBackground.Count; i++)
                {
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    // Each element is moved to the first sibling slot in turn. A list [A, B, C]
                    // therefore ends up ordered C, B, A ahead of the older children, and A is
                    // drawn on top of B and C.
                    currentBackground[i].transform.SetAsFirstSibling();
                    currentBackground[i].transform.localScale = Vector3.one;
                    RectTransform bRect;
                    bRect = currentBackground[i].GetComponent<RectTransform>();
                    // Centres the element horizontally and zeroes its depth while keeping its
                    // vertical anchored offset.
                    Vector3 newPos = new Vector3(0, bRect.anchoredPosition.y, 0);
                    bRect.anchoredPosition3D = newPos;
                }
            }
        }

        /// <summary>
        /// Each Play method sets one trigger, and its name must match a trigger parameter in the
        /// Animator controller.
        /// </summary>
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

        public bool GetCurrentBackground()
        {
            if (currentBackground == null)
            {
                return false;
            }
            return true;
        }
    }
}
