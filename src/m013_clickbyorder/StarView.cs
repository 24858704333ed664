/*
 * Implements a clickable star in the game view. A pointer press is forwarded through onStarClicked
 * with the star itself and the pointer data. Animator triggers drive its animations, and animation
 * events set completion flags that other code can poll. On a correct click, the combo count set
 * through CurrentCombo chooses between the plain burst and the combo burst.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Carries the clicked view and the press data. The class is serializable so listeners can be wired
/// in the Inspector.
/// </summary>
[Serializable]
public class OnStarClickedEvent : UnityEvent<GameViewBase, PointerEventData> { }

namespace m013_clickbyorder
{
    public class StarView : GameViewBase
    {
        public OnStarClickedEvent onStarClicked;
        public ParticleSystem appearParticle;
        public ParticleSystem correctParticle;
        public ParticleSystem incorrectParticle;
        public ParticleSystem comboParticle;
        public ParticleSystem idleParticle;
        public ParticleSystem disappearParticle;
        public ParticleSystem beforedisParticle;


        [Header("setup by script")]
        public int id;
        private int combo;
        public bool appearAnimFinished;
        public bool incorrectShakeAnimFinished;

        private Animator anim;

        /// <summary>
        /// Caches the Animator after the base setup. A trigger method called before Start runs
        /// would hit a null Animator.
        /// </summary>
        public void Start()
        {
            base.Start();
            anim = GetComponent<Animator>();
        }

        public void CreateStar(int _id)
        {
            // Resets appearAnimFinished so a reused star reports unfinished until its appear
            // animation's event calls AppearFinished.
            id = _id;
            appearAnimFinished = false;
        }

        public void CurrentCombo(int _combo)
        {
            combo = _combo;
        }

        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            onStarClicked.Invoke(this, data);
        }

        private void OnDestroy()
        {
            // Removes all listeners so the handlers registered on this star are released along
            // with it.
            onStarClicked.RemoveAllListeners();
        }


        #region Animation
        public void StartAnim()
        {
            anim.SetTrigger("Start");
        }

        public void CorrectAnim()
        {
            anim.SetTrigger("Correct");
        }

        public void IncorrectAnim()
        {
            anim.SetTrigger("Incorrect");
        }

        public void IncorrectShakeAnim()
        {
            // The flag is cleared before the trigger fires, so a poll made right after this call
            // sees false until IncorrectShakeFinished runs.
            incorrectShakeAnimFinished = false;
            anim.SetTrigger("IncorrectShake");
        }

        public void DisappearAnim()
        {
            anim.SetTrigger("Disappear");
        }

        //Animation Event
        public void AppearFinished()
        {
            appearAnimFinished = true;
        }

        public void IncorrectShakeFinished()
        {
            incorrectShakeAnimFinished = true;
        }
        #endregion

        #region Particle
        public void Appear()
        {
            appearParticle.Play();
        }

        public void SetFalse()
        {
            gameObject.SetActive(false);
        }

        public void Correct()
        {
            // A combo of 0, which is the default until CurrentCombo is called, plays the plain
            // burst. Any other value, negatives included, plays the combo burst.
            if (combo == 0)
            {
                correctParticle.Play();
            }
            else
            {
                comboParticle.Play();
            }
        }

        public void Incorrect()
        {
            incorrectParticle.Play();
        }

        public void Disappear()
        {
            disappearParticle.Play();
        }

        public void IdleStart()
        {
            // Idle particles are switched on and off by activating their GameObject rather than
            // through Play and Stop.
            idleParticle.gameObject.SetActive(true);
        }

        public void IdleStop()
        {
            idleParticle.gameObject.SetActive(false);
        }

        public void BeforeDis()
        {

        }
        #endregion
    }
}
