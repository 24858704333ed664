/*
 * A single ice block that shows a number, can be plain or a bomb, and reports clicks and its first
 * collision through UnityEvents. One of the two Init methods must run first, because they create
 * the event objects and cache the Animator. Clicks then pass the block and the pointer position to
 * listeners, and the destroy animation stops further clicks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace e002_ice
{
    public class IceView : GameViewBase
    {
        private Animator anim;
        public GameObject bgNum;
        public GameObject selected;
        public GameObject frontNum;
        public OnIceClickedEvent onClickedListener;
        public OnIceCollidedEvent onCollidedListener;
        private Collider2D collider;
        private Image image;
        private int _value;
        private int _index;
        public bool bomb;

        public int value { get { return _value; } }
        public int index { get { return _index; } }


        void Start()
        {
            // The collider is cached here on Start; neither Init method sets it.
            collider = GetComponent<Collider2D>();
        }

        public void InvisibleIce()
        {
            anim.SetTrigger("invisible");
        }

        /// <summary>
        /// Creates new event objects on each call, so any listeners added before Init are dropped.
        /// </summary>
        public void InitIce(int _indexs, int _values, Sprite _bg, Sprite _front)
        {
            onCollidedListener = new OnIceCollidedEvent();
            onClickedListener = new OnIceClickedEvent();

            image = GetComponent<Image>();
            anim = GetComponent<Animator>();

            Image sprite = bgNum.GetComponent<Image>();
            sprite.sprite = _bg;
            Image sprite2 = frontNum.GetComponent<Image>();
            sprite2.sprite = _front;

            _value = _values;
            _index = _indexs;
            bomb = false;

        }
        /// <summary>
        /// Tints the background orange, makes the front white and swaps the block's own sprite for
        /// the bomb picture; InitIce sets none of these colours or sprites.
        /// </summary>
        public void InitBombIce(int _indexs, int _values, Sprite _bg, Sprite _front, Sprite _bomb_pic)
        {
            onCollidedListener = new OnIceCollidedEvent();
            onClickedListener = new OnIceClickedEvent();

            anim = GetComponent<Animator>();

            Image sprite = bgNum.GetComponent<Image>();
            sprite.sprite = _bg;
            sprite.color = new Color32(249, 92, 13, 255);
            Image sprite2 = frontNum.GetComponent<Image>();
            sprite2.sprite = _front;
            sprite2.color = Color.white;

            image = GetComponent<Image>();
            image.sprite = _bomb_pic;
            bomb = true;

            _value = _values;
            _index = _indexs;
        }

        void OnMouseDown()
        {
            if (onClickedListener != null)
            {
                // Reads the first touch, or the mouse position when no touch is active.
                Vector3 mouse_pos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
                onClickedListener.Invoke(this, mouse_pos);
            }
        }
        /// <summary>
        /// Needs an Init call first, since anim is cached only there.
        /// </summary>
        public void Highlight()
		{
            
            selected.SetActive(true);
            anim.SetTrigger("select");
		}
        public void Unhighlight()
		{
            selected.SetActive(false);
            anim.SetTrigger("deselect");
		
		}
        
		/// <summary>
		/// Click listeners are removed before the animation, so the block cannot be chosen again
		/// while it disappears.
		/// </summary>
		public void DestroyIceAnimation()
		{
            onClickedListener.RemoveAllListeners();
            anim.SetTrigger ("destroy");
		}

        public void DestroyIce()
        {
            Destroy(gameObject);
        }
        /// <summary>
        /// Listeners are cleared after the first invoke, so only the first contact is reported.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D col)
        {
            if (onCollidedListener != null)
            {
                onCollidedListener.Invoke();
                onCollidedListener.RemoveAllListeners();
            }
        }
        void OnDestroy()
        {
            if (onClickedListener != null)
            {
                onClickedListener.RemoveAllListeners();
            }
            if (onCollidedListener != null)
            {
                onCollidedListener.RemoveAllListeners();
            }

        }
    }
}
