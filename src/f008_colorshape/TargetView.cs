/*
 * Shows a target that holds two patterns, A and B, each with its own sprites and color from
 * InitBothPattern. It tracks which pattern is current in currentTypeNum. Switching and wrong
 * answers fire an Animator trigger, then schedule a return to the current type's idle trigger
 * through one stored coroutine. Start caches the Animator, so the trigger methods need Start to
 * have run.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace f008_colorshape
{
    public class TargetView : GameViewBase
    {
        [SerializeField] private Image typeABack;
        [SerializeField] private Image typeAImg;
        [SerializeField] private Image typeALine;

        [SerializeField] private Image typeBBack;
        [SerializeField] private Image typeBImg;
        [SerializeField] private Image typeBLine;

        [SerializeField] private ParticleSystem orangeParticle;
        [SerializeField] private ParticleSystem greenParticle;


        private Color colorA;
        private Color colorB;

        /// <summary>
        /// 0 means pattern A and 1 means pattern B; WrongAnim and ChangeIdle treat any non-zero
        /// value as B.
        /// </summary>
        public int currentTypeNum;

        private Coroutine coIdle;
        /// <summary>
        /// Updated only by the two switch methods. The idle methods change currentTypeNum but leave
        /// this color alone.
        /// </summary>
        public Color currentColor;

        public Animator anim;

        /// <summary>
        /// The idle trigger follows after 25/60 s, about 0.417 s. Any pending idle wait is stopped
        /// first, so these methods queue only one at a time.
        /// </summary>
        public void TypeAToTypeB() {
            currentTypeNum = 1;
            currentColor = colorB;
            anim.SetTrigger("toTypeB");
            FreeCoIdle();
            coIdle = StartCoroutine(WaitToIdle(25.0f / 60.0f));
        }

        public void TypeBToTypeA() {
            currentTypeNum = 0;
            currentColor = colorA;
            anim.SetTrigger("toTypeA");
            FreeCoIdle();
            coIdle = StartCoroutine(WaitToIdle(25.0f / 60.0f));
        }

        public void TypeAIdle() {
            currentTypeNum = 0;
            anim.SetTrigger("typeAIdle");
        }

        public void TypeBIdle() {
            currentTypeNum = 1;
            anim.SetTrigger("typeBIdle");
        }

        /// <summary>
        /// The wait here is 0.25 s. A wrong answer during a switch replaces the switch's pending
        /// idle.
        /// </summary>
        public void WrongAnim() {
            if (currentTypeNum == 0) {
                anim.SetTrigger("typeAWrong");
            } else {
                anim.SetTrigger("typeBWrong");
            }

            FreeCoIdle();
            coIdle = StartCoroutine(WaitToIdle(0.25f));
        }

        public void ChangeIdle() {
            if (currentTypeNum == 0) {
                TypeAIdle();
            } else {
                TypeBIdle();
            }
        }

        /// <summary>
        /// Back images receive sprites only, while picture and line images also receive the pattern
        /// colors.
        /// </summary>
        public void InitBothPattern(Sprite _typeABack, Sprite _typeAImg, Sprite _typeALine, Sprite _typeBBack,
            Sprite _typeBImg, Sprite _typeBLine, Color _colorA, Color _colorB) {
            typeBBack.sprite = _typeBBack;
            typeABack.sprite = _typeABack;

            typeBImg.sprite = _typeBImg;
            typeAImg.sprite = _typeAImg;

            typeBLine.sprite = _typeBLine;
            typeALine.sprite = _typeALine;


            colorA = _colorA;
            colorB = _colorB;

            typeBImg.color = colorB;
            typeAImg.color = colorA;
            typeBLine.color = colorB;
            typeALine.color = colorA;
        }

        void Start() {
            anim = GetComponent<Animator>();
        }

        void Update() {
        }

        public void OrangeParticle() {
            orangeParticle.Play();
        }

        public void GreenParticle() {
            greenParticle.Play();
        }


        /// <summary>
        /// Clears coIdle once it has fired, so FreeCoIdle does not try to stop a finished
        /// coroutine.
        /// </summary>
        private IEnumerator WaitToIdle(float time) {
            yield return new WaitForSeconds(time);
            ChangeIdle();
            coIdle = null;
        }

        private void FreeCoIdle() {
            if (coIdle != null) {
                StopCoroutine(coIdle);
                coIdle = null;
            }
        }
    }
}
