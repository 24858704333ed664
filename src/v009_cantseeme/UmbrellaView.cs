/*
 * Drives one umbrella target that drifts across the screen. InitView must run first: it resets
 * flags, scales the view to zero and fires the "in" trigger. It also fetches the Animator,
 * collider and Rigidbody2D, and creates fresh click and out-of-bound events, which drops listeners
 * from any earlier use. AssignAttr then sets the layer sprites and colors, and SetDirection gives
 * the body its velocity. Each frame Update spins the view according to attr.rotate and checks the
 * bounds, while OnMouseDown reports clicks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace v009_cantseeme {
    public class UmbrellaView : GameViewBase
    {
        [SerializeField] private Image shape;
        [SerializeField] private Image shape2;
        [SerializeField] private Image pattern;
        [SerializeField] private Image top;
        [SerializeField] private Transform umbrellaTransform;
        [SerializeField] private Transform leftTop;
        [SerializeField] private Transform rightBottom;
        private Animator anim;
        private Rigidbody2D rigid;
        private new Collider2D collider;
        private PointerEventData touchData;
        public Vector2 startVelocity;
        public Vector2 startPosition;

        public UmbrellaAttr attr;

        public int umbrellaId;

        public bool canRotate;
        public bool canClick;
        public bool finishedEndAnim;
        
        public float rotateSpeed;
        public float moveSpeed;

        public OnUmOutOfBoundEvent onUmOutOfBound;
        public OnUmClickedEvent onUmClicked;

        /// <summary>
        /// The events are replaced here, so listeners must be added after this call, as
        /// UmbrellaViewPresenter.ReassignUmbrellas does.
        /// </summary>
        public void InitView(int _umbrellaId, float _moveSpeed, float _rotateSpeed)
        {
            moveSpeed = _moveSpeed;
            rotateSpeed = _rotateSpeed;

            finishedEndAnim = false;

            umbrellaId = _umbrellaId;

            anim = GetComponent<Animator>();
            transform.localScale = Vector3.zero;
            anim.SetTrigger("in");

            collider = GetComponent<CircleCollider2D>();
            rigid = GetComponent<Rigidbody2D>();

            startVelocity = new Vector2();

            canRotate = true;
            canClick = true;

            onUmOutOfBound = new OnUmOutOfBoundEvent();

            onUmClicked = new OnUmClickedEvent();
        }

        /// <summary>
        /// The second layer and the pattern are only ever switched off here; a pooled view is
        /// reused only with its own umbrella's attributes.
        /// </summary>
        public void AssignAttr(int _umbrellaId, UmbrellaAttr _attr, Color _firstColor, Sprite _shape, Sprite _shape2, Sprite _top, Color _secondColor = new Color(), Sprite _pattern = null)
        {
            umbrellaId = _umbrellaId;

            attr = _attr;
            shape.sprite = _shape;
            shape2.sprite = _shape2;
            shape.color = _firstColor;
            // When secondColor is NONE the layer is hidden just below, so the default color passed
            // in that case is not seen.
            shape2.color = _secondColor;
            pattern.sprite = _pattern;
            top.sprite = _top;

            if (_attr.secondColor ==  ColorType.NONE)
            {
                shape2.gameObject.SetActive(false);
            }

            if(_pattern == null)
            {
                pattern.gameObject.SetActive(false);
            }

        }

        public void SetDeathBound(Transform _leftTop, Transform _rightBottom)
        {
            leftTop = _leftTop;
            rightBottom = _rightBottom;
        }

        /// <summary>
        /// Needs InitView first, since rigid is fetched there.
        /// </summary>
        public void SetDirection(Vector2 _endPos, Vector2 _startPos, Vector2 _startVelocity)
        {
            startPosition = _startPos;

            startVelocity = _startVelocity;

            rigid.velocity = startVelocity;
        }

        public void PlayCorrectAnim()
        {
            anim.SetTrigger("correct");
        }

        public void PlayIncorrectAnim()
        {
            anim.SetTrigger("incorrect");
        }

        public void PlayComboAnim()
        {
            anim.SetTrigger("combo");
        }

        public void PlayOutAnim()
        {
            anim.SetTrigger("out");
        }

        public void ResetAnimation()
        {
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// AnimationEnd and OutAnimationEnd both set finishedEndAnim 0.1 seconds later through
        /// DelayEnd.
        /// </summary>
        public void AnimationEnd()
        {
            StartCoroutine(DelayEnd());
        }

        public void OutAnimationEnd()
        {
            StartCoroutine(DelayEnd());
        }

        IEnumerator DelayEnd()
        {
            yield return new WaitForSeconds(0.1f);
            finishedEndAnim = true;
        }

        // Start is called before the first frame update
        void Start()
        {
            base.Start();
        }

        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            touchData = data;
        }

        /// <summary>
        /// Unity calls this when the pointer is pressed over the collider; the position passed on
        /// is in screen pixels.
        /// </summary>
        void OnMouseDown()
        {
            // Uses the first touch point, or the mouse position when no touch is active.
            Vector3 vec = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
            onUmClicked.Invoke(this, vec);
        }

        // Update is called once per frame
        void Update()
        {
            // A deltaTime of zero, as when the time scale is zero, skips both the rotation and the
            // NoRotate reset, so the umbrella stops spinning.
            if (Time.deltaTime > 0)
            {
                // The angle changes by rotateSpeed degrees each frame, not per second; right
                // rotation uses a negative z angle and left rotation a positive one.
                if (attr.rotate == RotationType.RightRotate)
                {
                    transform.Rotate(0, 0, -rotateSpeed);
                }

                if (attr.rotate == RotationType.LeftRotate)
                {
                    transform.Rotate(0, 0, rotateSpeed);
                }

                if(attr.rotate == RotationType.NoRotate)
                {
                    transform.localEulerAngles = Vector3.zero;
                }
            }
            // Only the edges the umbrella is heading toward are tested, each widened by 50 units.
            // For a startVelocity of (-3, 2) with leftTop at (-500, 300), the event fires when x
            // drops below -550 or y rises above 350. Zero counts as positive, so a zero x velocity
            // tests the right edge.
            if(startVelocity.x <0)
            {
                if(transform.localPosition.x < leftTop.localPosition.x-50)
                {
                    onUmOutOfBound.Invoke(this);
                    // Returning after a report keeps it to one event per frame; it repeats on
                    // later frames while the umbrella stays outside and a listener remains.
                    return;
                }
            }

            if (startVelocity.x >= 0)
            {
                if (transform.localPosition.x > rightBottom.localPosition.x+50)
                {
                    onUmOutOfBound.Invoke(this);
                    return;
                }
            }
            if (startVelocity.y < 0)
            {
                if (transform.localPosition.y < rightBottom.localPosition.y-50)
                {
                    onUmOutOfBound.Invoke(this);
                    return;
                }
            }
            if (startVelocity.y >= 0)
            {
                if (transform.localPosition.y > leftTop.localPosition.y+50)
                {
                    onUmOutOfBound.Invoke(this);
                }
            }

        }

        /// <summary>
        /// Passing false keeps the click and out-of-bound listeners attached while the velocity is
        /// zeroed.
        /// </summary>
        public void StopMovement(bool removeListener = true)
        {
            canClick = false;
            rigid.velocity = Vector2.zero;
            
            if(removeListener)
            {
                if (onUmClicked != null)
                {
                    onUmClicked.RemoveAllListeners();
                }
                if (onUmOutOfBound != null)
                {
                    onUmOutOfBound.RemoveAllListeners();
                }
            }
            
        }

        /// <summary>
        /// Leaves startVelocity alone, so Update keeps testing the edges chosen by the first
        /// direction.
        /// </summary>
        public void SetMovement(Vector2 _velocity)
        {
            rigid.velocity = _velocity;
        }

        private void OnDestroy()
        {
            if (onUmClicked != null)
            {
                onUmClicked.RemoveAllListeners();
            }
            if (onUmOutOfBound != null)
            {
                onUmOutOfBound.RemoveAllListeners();
            }
        }

    }

}
