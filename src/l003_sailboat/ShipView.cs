/*
 * Controls the ship. Init stores three reference points; the ship is then placed by a fraction
 * along the left-to-right track or the start-to-right boost track, and its position can be read
 * back as such fractions. Spine animations play idle or boost at a given speed, and Destroy raises
 * onShipToBeDestroy for listeners.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;

namespace l003_sailboat
{
    public class ShipView : GameViewBase
    {
        Vector2 leftEnd;
        Vector2 rightEnd;
        Vector2 startPos;
        Animator anim;
        public SkeletonGraphic shipAni;
        public ParticleSystem ps;

        public float boostSpeed;

        public OnShipToBeDestroyEvent onShipToBeDestroy;

        public void Init(Transform _leftEnd, Transform _rightEnd, Transform _startPos)
        {
            // The positions are copied once, so later moves of these transforms are not followed.
            startPos = _startPos.localPosition;
            leftEnd = _leftEnd.localPosition;
            rightEnd = _rightEnd.localPosition;
            anim = GetComponent<Animator>();
            // The event is created here, so listeners must be added after Init.
            onShipToBeDestroy = new OnShipToBeDestroyEvent();
        }

        public void SetPosition(float lerpPercent)
        {
            // Lerp clamps to 0..1, and assigning a Vector2 sets local z to 0.
            transform.localPosition = Vector2.Lerp(leftEnd, rightEnd, lerpPercent);
        }

        public float GetLeftToRightEndPosition()
        {
            // Clamped to 0..1 and based on x only; with ends at -400 and 400, x = 0 gives 0.5.
            return Mathf.InverseLerp(leftEnd.x, rightEnd.x, transform.localPosition.x);
        }

        public float GetStartToRightEndPosition()
        {
            return Mathf.InverseLerp(startPos.x, rightEnd.x, transform.localPosition.x);
        }

        public void SetBoostPosition(float boostPercent)
        {
            transform.localPosition = Vector2.Lerp(startPos, rightEnd, boostPercent);
        }

        public void DestroyAnim()
        {
            anim.SetTrigger("destroy");
        }

        public void BoostAnim(float speed)
        {
            shipAni.AnimationState.TimeScale = speed;
            shipAni.AnimationState.SetAnimation(0, "boost", true);
        }

        public void PlayParticle(bool play)
        {
            if (play)
            {
                ps.Play();
            }
            else
            {
                ps.Stop();
            }
        }

        public void IdleAnim(float speed)
        {
            shipAni.AnimationState.TimeScale = speed;
            shipAni.AnimationState.SetAnimation(0, "idle", true);
        }



        /// <summary>
        /// Only raises the event; the object itself is not destroyed here.
        /// </summary>
        public void Destroy()
        {
            onShipToBeDestroy.Invoke();
        }

        void OnDestroy()
        {
            if (onShipToBeDestroy != null)
                onShipToBeDestroy.RemoveAllListeners();
        }

        void Start()
        {

        }

        void Update()
        {

        }
    }
}
