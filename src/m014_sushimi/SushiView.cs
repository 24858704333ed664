/*
 * Controls one sushi. It slides the sushi along x toward a destination in Update, reports clicks,
 * and runs the coroutine that flies it onto a dish. DeclareSushiInfo creates the click and
 * reach-end events and resets state; MoveToDestination then sets moving. Update reports
 * onSushiReachEnd once when x passes the destination. MoveToDish stops belt motion, moves the
 * sushi over a fixed time, triggers "eat", raises onSushiReachTheDish if assigned and deactivates
 * the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace m014_sushimi
{
	public class SushiView : GameViewBase
	{
        #region variables
        [SerializeField]
        private Image Dish;

        /// <summary>
        /// Null until GetAnimator or DeclareSushiInfo runs; the trigger methods need it set.
        /// </summary>
        public Animator _anim; // full control in sushi presenter

        public OnSushiReachTheEndEvent onSushiReachEnd;

        public OnSushiClickedEvent onSushiClicked;

        /// <summary>
        /// DeclareSushiInfo does not create this event; MoveToDish invokes it only when it has been
        /// assigned.
        /// </summary>
        public OnSushiReachTheDishEvent onSushiReachTheDish;

        public SushiAttr attr;

        //value
        public int beltNum;

        public int sushiIndex;

        /// <summary>
        /// Elapsed time, advanced only inside MoveToDish to decide when to snap onto the dish.
        /// </summary>
        private float currentTime;

        private float travelTime;

        /// <summary>
        /// A multiplier on belt speed: 1 is normal and 0 stops movement (see SpeedSetup).
        /// </summary>
        private float speed;

        // status
        public bool clicked;

        public bool moving;

        public bool toDish;

        public bool reached; // mean it's already passed the belt

        public bool dishReached;

        private Vector3 destination;

        private Vector3 beltStartPos;

        /// <summary>
        /// Start minus destination. Update subtracts a fraction of it each frame, so the full
        /// vector is covered in travelTime / speed seconds.
        /// </summary>
        private Vector3 distanceToMove;
        #endregion

        private void Awake()
        {
        }

        public void GetAnimator()
        {
            _anim = GetComponent<Animator>();
        }

        /// <summary>
        /// The touch position comes from Input.GetTouch(0). When there is no active touch, for
        /// example with a mouse-only click in the editor, Input.mousePosition is used instead.
        /// </summary>
        void OnMouseDown()
        {
            Vector3 _pos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;

            // invoke sushiView click
            onSushiClicked.Invoke(this, this.beltNum, _pos);
        }

        /// <summary>
        /// Must run before MoveToDestination and before any click, because it creates the events
        /// that OnMouseDown and ReachDestination invoke. toDish and dishReached are not reset here.
        /// </summary>
        public void DeclareSushiInfo(SushiAttr _attr, int _beltNum, int _index)
        {
            GetAnimator();
            onSushiClicked = new OnSushiClickedEvent();
            onSushiReachEnd = new OnSushiReachTheEndEvent();

            currentTime = 0;
            speed = 1;

            this.clicked = false;
            this.moving = false;
            this.reached = false;

            this.attr = _attr;
            this.beltNum = _beltNum;
            this.sushiIndex = _index;
        }

        public void SetPosition(Vector2 rectPosition)
        {
            GetComponent<RectTransform>().anchoredPosition = rectPosition;
        }
        /// <summary>
        /// Speed 0 also clears moving. A later non-zero speed does not resume the sushi; only
        /// MoveToDestination sets moving back to true.
        /// </summary>
        public void SpeedSetup(float _speed)
        {
            speed = _speed;
            if (speed == 0)
                moving = false;
        }
        public void DishColorSetup(Color _color)
        {
            Dish.color = _color;
        }

        /// <summary>
        /// Example: beltStartPos.x 600, destination.x -600, travel time 13 and speed 1 give
        /// distanceToMove.x 1200. The sushi moves about 92 units left per second, and Update stops
        /// it once x drops below -600.
        /// </summary>
        public void MoveToDestination(Vector3 _dest, Vector3 _beltStartPos, float _travelTime)
        {
            currentTime = 0;
            travelTime = _travelTime;

            destination = _dest;

            beltStartPos = _beltStartPos;

            distanceToMove = beltStartPos - destination;

            // start moving
            moving = true;
        }

        public void WrongAnim()
        {
            _anim.SetTrigger("incorrect");
        }
        public void AppearInResultAnim()
        {
            _anim.SetTrigger("objectIn");
        }
        public void AppearImmediateAnim()
        {
            _anim.SetTrigger("objectShow");
        }


        public void ReachDestination()
        {
            // invoke func declared in viewPresenter class.
            onSushiReachEnd.Invoke(this, this.beltNum);
        }

        private void OnDestroy()
        {
            if ((object)onSushiClicked != null)
            {
                onSushiClicked.RemoveAllListeners();
            }
            if ((object)onSushiReachEnd != null)
            {
                onSushiReachEnd.RemoveAllListeners();
            }
            if ((object)onSushiReachTheDish != null)
            {
                onSushiReachTheDish.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Moves from the current position, covering distanceToMove * deltaTime / travelTime each
        /// frame in scaled time. Example: with 0.5 s at 60 fps that is about 30 frames. Clearing
        /// moving keeps Update from also moving the sushi.
        /// </summary>
        public IEnumerator MoveToDish(Vector3 _dest, float _toDishTime = 0.5f)
        {
            _anim.SetTrigger("correct");

            currentTime = 0;
            travelTime = _toDishTime;

            destination = _dest;

            distanceToMove = transform.position - destination;

            moving = false;

            reached = false;

            toDish = true;

            while (toDish)
            {
                transform.position -= distanceToMove * Time.deltaTime / travelTime;

                if (currentTime < travelTime)
                    currentTime += Time.deltaTime;
                else
                {
                    // Snapping removes any overshoot or shortfall left by the frame-sized steps.
                    transform.position = destination;
                    toDish = false;
                }

                yield return null;
            }

            // Waits 0.5 s so the "eat" animation can play before the object is deactivated.
            if (_anim != null)
            {
                _anim.SetTrigger("eat");
                yield return new WaitForSeconds(0.5f);
            }
            
            if ((object)onSushiReachTheDish != null)
            {
                onSushiReachTheDish.Invoke();
            }

            // The object is deactivated, not destroyed, so SushiViewPresenter still holds it in
            // its belt list.
            DisableSushi();
        }

        public void DisableSushi()
        {
            gameObject.SetActive(false);
        }

        public void EnableSushi()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Only the x axis is tested. The sign of distanceToMove.x picks the direction, and the
        /// sushi counts as arrived once it crosses destination.x. Clearing moving right away makes
        /// ReachDestination fire only once per MoveToDestination.
        /// </summary>
        void Update()
        {
            if (moving)
            {
                transform.position -= distanceToMove * Time.deltaTime * speed / travelTime;

                if (distanceToMove.x < 0) // start Pos on left, dest on right
                {
                    if (transform.position.x > destination.x)
                    {
                        ReachDestination();
                        moving = false;
                        reached = true;
                    }
                }
                if (distanceToMove.x > 0) // start Pos on right, dest on left
                {
                    if (transform.position.x < destination.x)
                    {
                        ReachDestination();
                        moving = false; // need reset everytime deployed more.
                        reached = true;
                    }
                }
            }
        }
    }

}
