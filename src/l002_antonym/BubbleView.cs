/*
 * Drives one word bubble: CreateBubble sets its word, color and random drift and grows it frame by
 * frame, then the animation and burst methods react to game results. Clicks are forwarded through
 * onBubbleClicked with the pointer position, and canClicked is cleared while a bubble animates or
 * bursts. The Animator and Rigidbody2D references are fetched only in CreateBubble, so every
 * method that uses them needs CreateBubble to have run first. Bursting schedules removal of the
 * whole game object after a delay matched to its animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace l002_antonym
{
    public class BubbleView : GameViewBase
    {
        private Animator anim;
        [SerializeField]
        private Image bubbleImage;
        public BubbleAttr attr;
        [SerializeField]
        private Text txt;
        [SerializeField]
        private ParticleSystem selectParticle;
        [SerializeField]
        private ParticleSystem correctParticle;

        [Header("setup by script")]
        private CircleCollider2D collider;
        private Rigidbody2D rigidbody;

        public bool canClicked;
        public bool bubbleDestroyed;

        private Coroutine coDestroy;

        public OnBubbleClickedEvent onBubbleClicked;
        public OnBubbleTouchedDeadlineEvent onBubbleTouchCeiling;

        void Awake()
        {
        }

        void Start()
        {
            base.Start();
            collider = GetComponent<CircleCollider2D>();
        }

        /// <summary>
        /// Runs synchronously up to its first yield, so onBubbleClicked already exists when the
        /// caller that started the coroutine wires listeners right after. The scale grows by 0.01
        /// per frame until its x reaches attr.scale, so growing from 0 to 1 takes about 100 frames
        /// and may overshoot by less than 0.01.
        /// </summary>
        public IEnumerator CreateBubble(BubbleAttr _attr, Color _color)
        {
            canClicked = true;
            anim = GetComponent<Animator>();
            rigidbody = GetComponent<Rigidbody2D>();
            onBubbleClicked = new OnBubbleClickedEvent();
            rigidbody.AddForce(new Vector2(UnityEngine.Random.Range(-30f, 30f), UnityEngine.Random.Range(0f, 20f)));
            attr = _attr;
            txt.text = _attr.word;
            bubbleImage.color = _color;

            while (transform.localScale.x < attr.scale)
            {
                Vector3 size = transform.localScale;
                size += new Vector3(0.01f, 0.01f, 0.01f);
                transform.localScale = size;
                yield return null;
            }
        }

        public void AddRandomForceUp()
        {
            rigidbody.AddForce(new Vector2((float)UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(2500f, 3000f)));
        }

        public IEnumerator IncorrectEnlarge(float val)
        {
            canClicked = false;
            Color originalColor = bubbleImage.color;
            bubbleImage.color = (Color32)new Color32(219, 116, 116, 255);

            yield return new WaitForSeconds(0.2f);
            bubbleImage.color = originalColor;
            UnselectAnim();
            // The target is the current scale times val: at scale 1 and val 1.2 the loop adds 0.05
            // four times to reach 1.2, while a val of 1 or less skips the loop entirely.
            Vector3 size = transform.localScale * val;
            while (transform.localScale.x < size.x)
            {
                transform.localScale += new Vector3(0.05f, 0.05f, 0.05f);
                yield return null;
            }
            canClicked = true;

        }

        public void UnselectAnim()
        {
            anim.SetTrigger("idle");
        }

        public void SelectAnim()
        {
            anim.SetTrigger("select");
        }

        public void BurstAnim()
        {
            // Auto mass is switched off first so the zero mass set next is not recomputed from the
            // collider.
            rigidbody.useAutoMass = false;
            rigidbody.mass = 0.0f;
            canClicked = false;
            anim.SetTrigger("correct");
            Destroy(0.5f);
        }

        public void AllWrongBurstAnim()
        {
            rigidbody.useAutoMass = false;
            rigidbody.mass = 0.0f;
            canClicked = false;
            anim.SetTrigger("allWrong");
            // The 0.917 second delay matches the wait BubbleViewPresenter.BurstAllBubble adds
            // after its last burst.
            Destroy(0.917f);
        }

        public void WrongAnim()
        {
            anim.SetTrigger("Enlarge");
        }

        void OnMouseDown()
        {
            // Reads the first touch, or the mouse position when no touch is active.
            Vector3 pos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
            if (onBubbleClicked != null)
            {
                onBubbleClicked.Invoke(this, pos);
            }
        }

        public void PlaySelectParticle()
        {
            selectParticle.Play();
        }
        public void playCorrectParticle()
        {
            correctParticle.Play();
        }

        void Destroy(float waitSec, Action callback = null)
        {
            // Restarting cancels any pending removal, so only the latest delay and callback apply.
            if (coDestroy != null)
            {
                StopCoroutine(coDestroy);
            }
            coDestroy = StartCoroutine(_Destroy(waitSec, callback));
        }

        IEnumerator _Destroy(float waitSec, Action callback)
        {
            yield return new WaitForSeconds(waitSec);
            Destroy(gameObject);
            if (callback != null)
            {
                callback();
            }
        }


    }

}
