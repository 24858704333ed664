/*
 * Drives the game-scene backdrop. It fires named states on the scene's Animator, starts or clears
 * the star particle layers, shows or hides a hint object, and takes a supplied pair of background
 * objects into the scene. Init must run before any Play…Anim call, because Init is what caches the
 * Animator those calls use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace m013_clickbyorder
{
    public class BackgroundViewPresenter : GameViewPresenterBase
    {
        [SerializeField]
        private Transform gameSceneTransform;

        [SerializeField]
        private ParticleSystem currentStars;
        [SerializeField]
        private ParticleSystem currentStarsCircle;
        [SerializeField]
        private ParticleSystem currentBGShootingStars;
        [SerializeField]
        private ParticleSystem ShootingStars;

        [SerializeField]
        private GameObject HintObject;

        private GameObject backgroundPrefab;
        private List<GameObject> currentBackground;

        public AudioClip bgm;
        public AudioClip questionStartSound;

        private Animator anim;

        public void Init()
        {
            // The Animator is looked up on the scene transform. If it is missing, only an error is
            // logged and anim stays null, so any later Play…Anim call throws
            // NullReferenceException.
            if (gameSceneTransform.GetComponent<Animator>() != null)
            {
                anim = gameSceneTransform.GetComponent<Animator>();
            }
            else { Debug.LogError("Animator not found!"); }

            SetHintObject(true);
        }

        public void ShootingStarsParticle()
        {
            ShootingStars.Play(true);
        }


        public void SetHintObject(bool isActive)
        {
            HintObject.SetActive(isActive);
        }

        /// <summary>
        /// The list must hold at least two objects. A null argument leaves the current background
        /// untouched, so GetCurrentBackground keeps its earlier answer.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null)
        {
            if(background != null)
            {
                currentBackground = background;

                // Element 1 is moved first and element 0 second. Each is made first sibling in
                // turn, so element 0 ends up at the top of the sibling list and is drawn beneath
                // element 1.
                currentBackground[1].transform.SetParent(gameSceneTransform);
                currentBackground[1].transform.SetAsFirstSibling();
                currentBackground[1].transform.localScale = Vector3.one;
                RectTransform rtnew = currentBackground[1].GetComponent<RectTransform>();
                // Only the horizontal offset and the depth are reset: an anchored position of
                // (120, -40) becomes (0, -40, 0).
                Vector3 posnew = new Vector3(0, rtnew.anchoredPosition.y, 0);
                rtnew.anchoredPosition3D = posnew;      // reset position

                currentBackground[0].transform.SetParent(gameSceneTransform);
                currentBackground[0].transform.SetAsFirstSibling();
                currentBackground[0].transform.localScale = Vector3.one;
                RectTransform rt = currentBackground[0].GetComponent<RectTransform>();
                Vector3 pos = new Vector3(0, rt.anchoredPosition.y, 0);
                rt.anchoredPosition3D = pos;      // reset position

                // The added Canvas uses overrideSorting with sortingOrder -2, so element 0 sorts
                // behind canvases on the default order of 0, whatever its sibling position.
                Canvas canvas = currentBackground[0].AddComponent<Canvas>();
                canvas.overrideSorting = true;
                canvas.sortingOrder = -2;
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
        /// Reports only whether SetupBackground has ever been given a non-null list.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if(currentBackground == null)
            {
                return false;
            }
            return true;
        }


        public void ParticlesActive(bool active)
        {
            if (active)
            {
                currentStarsCircle.Play(true);
                currentStars.Play(true);
                currentBGShootingStars.Play(true);
            }
            else
            {
                // Clear removes the particles already alive so the sky empties at once, then Stop
                // halts emission. Passing true applies both steps to child systems.
                currentBGShootingStars.Clear(true);
                currentStarsCircle.Clear(true);
                currentStars.Clear(true);
                currentBGShootingStars.Stop(true);
                currentStarsCircle.Stop(true);
                currentStars.Stop(true);
            }
        }
    }
}
