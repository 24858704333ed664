/*
 * Drives one bird's animator and tracks its stage in status: Out at start, GoingIn after InAnim,
 * GoingOut after OutAnim, Stealing after StartStealing, and Out again after OutOfTheScreen.
 * Pointer presses and the start of stealing are raised as events that carry this bird, for a
 * presenter to listen to. canClick and inTheScreen are flags set here for other code to read; this
 * class does not check canClick before raising the click event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;
using UnityEngine.UI;

namespace a016_quickeye
{
    public class BirdView : GameViewBase
    {
        [SerializeField]
        Transform _parent;
        Animator _anim;

        public int index;

        Direction direction;

        public Status status;

        public OnBirdClickedEvent onBirdClicked;

        public OnBirdStartStealingEvent onBirdStartStealing;

        public bool canClick;

        public bool inTheScreen;

        /// <summary>
        /// Runs the base class's Start logic from Awake, so it happens as soon as the object is
        /// created; the animator is found among the child objects.
        /// </summary>
        void Awake()
        {
            status = Status.Out;
            base.Start();

            _anim = GetComponentInChildren<Animator>();
        }

        private void OnDestroy()
        {
            onBirdClicked.RemoveAllListeners();
            onBirdStartStealing.RemoveAllListeners();
        }

        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            onBirdClicked.Invoke(this, data);
        }

        public void InAnim()
        {
            status = Status.GoingIn;
            inTheScreen = true;
            canClick = true;
            _anim.SetTrigger("in");
            // Clearing a pending out trigger stops a leftover out from firing right after the bird
            // enters.
            _anim.ResetTrigger("out");
        }

        public void OutAnim()
        {
            status = Status.GoingOut;
            canClick = false;
            _anim.SetTrigger("out");
        }

        public void ResetAnim()
        {
            inTheScreen = false;
            canClick = false;
            _anim.SetTrigger("reset");
        }

        /// <summary>
        /// dir 0 faces left by mirroring the parent with x scale -1, and dir 1 faces right with
        /// unit scale; any other value leaves direction and scale unchanged but still stores the
        /// index.
        /// </summary>
        public void SetDirection(int dir, int _index)
        {
            index = _index;
            switch (dir)
            {
                case 0:
                    direction = Direction.left;
                    _parent.localScale = new Vector3(-1f, 1f, 1f);
                    break;
                case 1:
                    direction = Direction.right;
                    _parent.localScale = Vector3.one;
                    break;
            }
        }

        /// <summary>
        /// Returns the enum member name, for example "left" or "right".
        /// </summary>
        public string GetDirection()
        {
            return direction.ToString();
        }
        
        public void StartStealing()
        {
            status = Status.Stealing;
            onBirdStartStealing.Invoke(this);
        }

        public void OutOfTheScreen()
        {
            status = Status.Out;
            inTheScreen = false;
        }



    }

}
