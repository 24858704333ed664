/*
 * Drives the game scene's background. Init caches the Animator found on gameSceneTransform, and
 * SetupBackground moves the supplied background objects under that same transform. The Play*Anim
 * methods fire named triggers on the cached Animator, and ParticlesActive starts or clears two
 * particle effects. Init must run before any Play*Anim call, because anim stays null until Init
 * finds an Animator.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace e012_otherhalf
{
    public class BackgroundViewPresenter : GameViewPresenterBase
    {
        [SerializeField]
        Transform gameSceneTransform;

        [SerializeField]
        ParticleSystem currentFirefly;
        [SerializeField]
        ParticleSystem currentWaterPopup;
        

        List<GameObject> currentBackground;

        public AudioClip bgm;

        Animator anim;

        public BackgroundViewPresenter()
        {

        }

        public void Init()
        {
            // If no Animator is found, an error is logged and anim stays null, so every later
            // Play*Anim call throws NullReferenceException.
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
        /// A null argument leaves the previous background in place. Each object is made first
        /// sibling in turn, so the list ends up reversed at the front of the children: [A, B, C]
        /// becomes C, B, A, followed by the existing children. In a UI hierarchy, earlier siblings
        /// draw behind later ones.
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

                    // Every background object needs a RectTransform, otherwise rectTransform is
                    // null and the next line throws. Only x is kept: an anchored position of (120,
                    // 45, 3) becomes (120, 0, 0).
                    RectTransform rectTransform = currentBackground[i].GetComponent<RectTransform>();
                    Vector3 tempV3 = new Vector3(rectTransform.anchoredPosition.x, 0f, 0f);
                    rectTransform.anchoredPosition3D = tempV3;
                }
                
            }
        }

        /// <summary>
        /// Each trigger name must match a trigger parameter defined in the Animator controller on
        /// gameSceneTransform.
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
        /// <summary>
        /// True once SetupBackground has received a non-null list; the list itself is not returned.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if (currentBackground == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Play(true), Clear(true) and Stop(true) also act on child particle systems. When turning
        /// the effects off, Clear runs first to remove the live particles, and Stop then halts
        /// emission, so the effects disappear at once instead of fading out.
        /// </summary>
        public void ParticlesActive(bool active)
        {
            if (active == true)
            {
                currentWaterPopup.Play(true);
                currentFirefly.Play(true);
            }
            else
            {
                currentWaterPopup.Clear(true);
                currentFirefly.Clear(true);

                currentWaterPopup.Stop(true);
                currentFirefly.Stop(true);
            }
        }
    }
}
