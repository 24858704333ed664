/*
 * Represents one moving shape on a lane. SignalSetup must run first: it caches the collider and
 * Animator, creates the collision event, and colors the picture, line and particles. Movement is a
 * coroutine that slides the object along x to a target and then snaps it there. SpeedSetup,
 * PauseSpeedSetup and ResumeSpeedSetup change the speed that the coroutine reads each frame.
 * Trigger contacts are raised through onSignalCollision, SelfDisable raises onDestroySignal, and
 * the remaining methods fire Animator triggers or play particle systems.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace f008_colorshape
{
    public class SignalView : GameViewBase
    {
        public SignalAttr attr;
        /// <summary>
        /// Set by SignalSetup or SwitchSignalSetup, then copied to the line, picture and particle
        /// start colors.
        /// </summary>
        private Color color;

        [SerializeField] private ParticleSystem correctParticle;
        [SerializeField] private ParticleSystem incorrectParticle;
        [SerializeField] private ParticleSystem comboParticle;
        [SerializeField] private ParticleSystem objectOutParticle;

        [SerializeField] private ParticleSystem switchParticle;

        [SerializeField] private ParticleSystem getZParticle;
        [SerializeField] private ParticleSystem smallZParticle;

        [SerializeField] private Image normalPic;
        [SerializeField] private Image normalBack;
        [SerializeField] private Image normalLine;

        [SerializeField] private Image switchPic;
        [SerializeField] private Image switchBack;


        private float speed;
        /// <summary>
        /// Holds the speed while paused; ResumeSpeedSetup restores it and resets it to 0.
        /// </summary>
        private float tempSpeed;
        /// <summary>
        /// True while Movement's loop runs; only Movement sets or clears it.
        /// </summary>
        private bool move;

        private Animator anim;
        private BoxCollider2D _collider;


        public OnSignalCollisionEvent onSignalCollision;

        public OnDestroySignalEvent onDestroySignal;

        private Vector3 _afterLeakPos;

        public Vector3 afterLeakPos {
            get { return _afterLeakPos; }
        }

        /// <summary>
        /// Drops listeners when the object is destroyed. The null checks cover a view destroyed
        /// before SignalSetup created onSignalCollision, or one whose onDestroySignal was never
        /// assigned.
        /// </summary>
        void OnDestroy()
        {
            if (onSignalCollision != null) {
                onSignalCollision.RemoveAllListeners();
            }

            if (onDestroySignal != null) {
                onDestroySignal.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Resets speed to 0, so a Movement started afterwards sets its own direction-signed speed.
        /// normalBack gets the picture sprite but keeps its own color.
        /// </summary>
        public void SignalSetup(Sprite _normalPic, Sprite _normalLine, SignalAttr _attr, Color _color) {
            _collider = GetComponent<BoxCollider2D>();
            onSignalCollision = new OnSignalCollisionEvent();
            speed = 0.0f;
            attr = _attr;
            anim = GetComponent<Animator>();
            color = _color;
            normalPic.sprite = _normalPic;
            normalBack.sprite = _normalPic;
            normalLine.sprite = _normalLine;
            normalLine.color = color;
            normalPic.color = color;
            ParticleColorSetup();
        }

        /// <summary>
        /// Coroutine that applies the new attributes and colors to the switch images, waits one
        /// frame, then fires the switch trigger. Only the line sprite is shared with the normal
        /// images.
        /// </summary>
        public IEnumerator SwitchSignalSetup(Color _switchColor, Sprite _switchPic, Sprite _normalLine,
            SignalAttr _attr) {
            attr = _attr;

            color = _switchColor;
            switchPic.sprite = _switchPic;
            switchBack.sprite = _switchPic;
            normalLine.sprite = _normalLine;
            normalLine.color = color;
            switchPic.color = color;
            ParticleColorSetup();
            yield return null;
            SwitchAnim();
        }

        /// <summary>
        /// Only these four systems are tinted; the switch particle and the two Z particle systems
        /// keep their own colors.
        /// </summary>
        public void ParticleColorSetup() {
            correctParticle.startColor = color;
            incorrectParticle.startColor = color;
            comboParticle.startColor = color;
            objectOutParticle.startColor = color;
        }


        /// <summary>
        /// The sign of speed is chosen once, from the starting side. Starting at local x -5 with
        /// endPos.x 3 and _speed 2, speed becomes +2. Each frame then moves 2 * deltaTime * 60
        /// units along the object's own x axis, which is 2 units per frame at 60 frames per second.
        /// </summary>
        public IEnumerator Movement(Vector2 endPos, float _speed) {
            move = true;
            // endPos comes as a world position; the checks below and the snap work in the
            // parent's space.
            endPos = gameObject.transform.parent.InverseTransformPoint(endPos);

            if (gameObject.transform.localPosition.x < endPos.x) {
                speed = _speed;
            } else {
                speed = -_speed;
            }

            while (move) {
                // The step is skipped when deltaTime is 0, as it is while Time.timeScale is 0.
                if (Time.deltaTime > 0) {
                    gameObject.transform.Translate(speed * Time.deltaTime * 60.0f, 0, 0);
                }

                // The loop ends once x passes endPos.x in the direction of travel. While
                // PauseSpeedSetup holds speed at 0, neither check can fire, so the coroutine keeps
                // waiting until speed is restored.
                if (speed > 0) {
                    if (gameObject.transform.localPosition.x > endPos.x) {
                        move = false;
                    }
                }

                if (speed < 0) {
                    if (gameObject.transform.localPosition.x < endPos.x) {
                        move = false;
                    }
                }

                yield return null;
            }

            // The overshoot is snapped back to the exact end x in local space, then local z is
            // reset to 0.
            gameObject.transform.localPosition = new Vector2(endPos.x, gameObject.transform.localPosition.y);
            gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x,
                gameObject.transform.localPosition.y, 0f);
        }

        public void SpeedSetup(float _speed) {
            speed = _speed;
        }

        /// <summary>
        /// Pause and resume must alternate. A second pause stores the current 0 in tempSpeed, and
        /// the following resume would then leave the signal stopped.
        /// </summary>
        public void PauseSpeedSetup() {
            tempSpeed = speed;
            speed = 0;
        }

        public void ResumeSpeedSetup() {
            speed = tempSpeed;
            tempSpeed = 0f;
        }

        public void SelfDisable() {
            onDestroySignal.Invoke(this);
        }

        /// <summary>
        /// Raised for every trigger contact, passing this view and the other collider.
        /// onSignalCollision only exists after SignalSetup.
        /// </summary>
        public void OnTriggerEnter2D(Collider2D objectCollider) {
            onSignalCollision.Invoke(this, objectCollider);
        }

        public void SaveAfterLeakPos(Vector3 pos) {
            _afterLeakPos = pos;
        }

        public void CorrectAnim() {
            anim.SetTrigger("correct");
        }

        public void IncorrectAnim() {
            anim.SetTrigger("incorrect");
        }

        public void ComboAnim() {
            anim.SetTrigger("combo");
        }

        public void DisappearAnim() {
            anim.SetTrigger("disappear");
        }

        public void SwitchAnim() {
            anim.SetTrigger("switch");
        }

        public void CorrectParticlePlay() {
            correctParticle.Play();
        }

        public void IncorrectParticlePlay() {
            incorrectParticle.Play();
        }

        public void ComboParticlePlay() {
            comboParticle.Play();
        }

        public void ObjectOutParticlePlay() {
            objectOutParticle.Play();
        }

        public void SwitchParticlePlay() {
            switchParticle.Play();
        }


        public void GetZParticlePlay() {
            getZParticle.Play();
        }

        public void SmallZParticlePlay() {
            smallZParticle.Play();
        }
    }
}
