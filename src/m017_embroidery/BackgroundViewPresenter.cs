/*
 * Manages the game scene's background layer. It drives an Animator that Init finds on the scene
 * transform, places background objects handed in from outside under that transform, and turns a
 * bubble particle effect on and off. Init must run before any Play*Anim call, because those calls
 * use the cached Animator.
 */
using UnityEngine;
using System.Collections.Generic;

namespace m017_embroidery
{
    public class BackgroundViewPresenter : GameViewPresenterBase
    {
        [SerializeField] Transform gameSceneTransform;
        [SerializeField] ParticleSystem bgBubble;
        public Transform AnswerDisplayTransform;
        GameObject backgroundPrefab;
        List<GameObject> currentBackground;
        public AudioClip bgm;
        Animator anim;

        public void Init()
        {
            // If no Animator is found, anim stays null and every later Play*Anim call throws
            // NullReferenceException.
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
        /// A null argument leaves currentBackground as it was, so calling this with no argument
        /// changes nothing. Each object needs a RectTransform, or GetComponent returns null and the
        /// anchoredPosition read throws.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null)
        {
            if (background != null)
            {
                currentBackground = background;
                for (int i = 0; i < currentBackground.Count; i++)
                {
                    currentBackground[i].transform.SetParent(gameSceneTransform);
                    // Every object is moved to first sibling in list order, so the list ends up
                    // reversed behind the existing children. For example, [A, B, C] becomes C, B,
                    // A, followed by the old children, and A is drawn last of the three.
                    currentBackground[i].transform.SetAsFirstSibling();
                    currentBackground[i].transform.localScale = Vector3.one;
                    RectTransform rt = currentBackground[i].GetComponent<RectTransform>();
                    // Keeps the horizontal anchored offset but sets y and z to 0.
                    Vector3 vt = new Vector3(rt.anchoredPosition.x, 0f, 0f);
                    rt.anchoredPosition3D = vt;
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
        /// Returns true once SetupBackground has received any non-null list, even an empty one.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if (currentBackground == null)
                return false;
            else
                return true;
        }

        public void ParticlesActive(bool active)
        {
            if (active)
            {
                bgBubble.Play();
            }
            else
            {
                // Clear runs before Stop so live bubbles vanish at once; Stop alone only halts
                // emission and lets existing particles finish.
                bgBubble.Clear();
                bgBubble.Stop();
            }
        }
    }
}
