/*
 * Sets up the in-game background from a caller's list of objects plus one instance of
 * backgroundPrefab. It then drives the first entry's Animator with open, close and next triggers,
 * and starts or clears a leaf particle effect. SetupBackground must run with a list before any
 * trigger method, since it is the only place anim is assigned. The pause, resume and restart calls
 * map onto close, open and next.
 */
using System.Collections.Generic;
using UnityEngine;

namespace v009_cantseeme
{
    public class BackgroundViewPresenter : GameViewPresenterBase {
        [SerializeField]
        private Transform gameSceneTransform = null;
        [SerializeField]
        private Transform buildingParent = null;
        [SerializeField]
        private ParticleSystem leafParticle = null;

        [SerializeField]
        private GameObject backgroundPrefab;
        private List<GameObject> currentBackground;
        
        public AudioClip bgm;

        private Animator anim;

        public void Init()
        {
        }

        /// <summary>
        /// The list is kept by reference and the prefab instance is appended to it, so the caller's
        /// own list grows by one. The first entry is moved under buildingParent, drawn first,
        /// scaled to one and given an anchored x of zero while keeping its y. When the list held
        /// one item, index 1 is the prefab instance.
        /// </summary>
        public void SetupBackground(List<GameObject> background = null)
        {
            if(background != null)
            {
                currentBackground = background;

                GameObject leavesBack = Instantiate(backgroundPrefab, gameSceneTransform);
                currentBackground.Add(leavesBack);
                for (int i = 0; i < currentBackground.Count; i++)
                {
                    currentBackground[0].transform.SetParent(buildingParent);
                    currentBackground[0].transform.SetAsFirstSibling();
                    currentBackground[0].transform.localScale = Vector3.one;

                    RectTransform rt = currentBackground[0].GetComponent<RectTransform>();

                    Vector3 temp = new Vector3(0f, rt.anchoredPosition.y, 0f);

                    rt.anchoredPosition3D = temp;
                }
                currentBackground[1].transform.SetAsFirstSibling();

                // Only the first entry is searched for an Animator; without one, anim stays null
                // and OpenAnim, CloseAnim and NextAnim cannot run.
                if (currentBackground[0].GetComponent<Animator>() != null)
                {
                    anim = currentBackground[0].GetComponent<Animator>();
                }else
                {
                    Debug.LogError("Animator not found!");
                }

            }

        }

        public void PlayStartAnim()
        {
        }

        public void OpenAnim()
        {
            anim.SetTrigger("open");
        }

        public void CloseAnim()
        {
            anim.SetTrigger("close");
        }

        public void NextAnim()
        {
            anim.SetTrigger("next");
        }

        public void PlayStart2Anim()
        {
        }

        public void PlayPauseAnim()
        {
            CloseAnim();
        }

        public void PlayResumeAnim()
        {
            OpenAnim();
        }

        public void PlayRestartAnim()
        {
            NextAnim();
        }

        public void PlayEndAnim()
        {
        }

        /// <summary>
        /// True once SetupBackground has received a non-null list; a call with null leaves this
        /// false.
        /// </summary>
        public bool GetCurrentBackground()
        {
            if (currentBackground == null)
            {
                return false;
            }else
            {
                return true;
            }
        }
        
        public void ParticlesActive(bool active)
        {
            if(active) {
                leafParticle.Play(true);
            } else {
                // Clearing before stopping removes live particles at once, child systems included,
                // instead of letting them fade out.
                leafParticle.Clear(true);
                leafParticle.Stop(true);
            }
        }
        
    }
}
