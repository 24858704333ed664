/*
 * One clickable answer label. InitAttr caches its Animator, Text and Image, then tints it and
 * fills its text and optional discount badge from a LabelAttr. Each pointer press is re-raised
 * through onLabelClickedListener, carrying the label itself. The other public methods are called
 * from outside to play feedback: particle bursts, recolouring with Animator triggers, and
 * switching the canClick flag. InitAttr must run before the animation methods, because it assigns
 * the Animator they use.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace e008_fromsmalltobig
{
    public class LabelView : GameViewBase
    {
        Animator anim;
        public bool canClick;

        public LabelAttr attr;
        Image thisImage;

        public Text txt;

        public GameObject texts;
        public GameObject dice;
        public GameObject discount;
        Text discount_txt;

        public ParticleSystem wrongParticle;
        public ParticleSystem correctParticle;

        [SerializeField]
        public OnLabelClickedEvent onLabelClickedListener;

        void Start()
        {

        }


        /// <summary>
        /// Sets canClick and calls GameViewBase's Start directly, since LabelView's own Start is
        /// empty. It caches the Animator, Text and first child Image before applying colour and
        /// text. The discount badge shows only when discountText is non-null, so an empty string
        /// still shows an empty badge.
        /// </summary>
        public void InitAttr(LabelAttr _attr, Color color)
        {
            canClick = true;
            base.Start();
            anim = GetComponent<Animator>();
            txt = texts.gameObject.GetComponent<Text>();
            thisImage = GetComponentInChildren<Image>();

            discount_txt = discount.GetComponentInChildren<Text>();

            thisImage.color = color;

            attr = _attr;
            txt.text = attr.displayText;
            if (attr.discountText != null)
            {
                discount.SetActive(true);
                discount_txt.text = attr.discountText;
            }
            else
            {
                discount.SetActive(false);
            }
        }
        /// <summary>
        /// Raises onLabelClickedListener with this label and the pointer data on every press;
        /// canClick is not checked here.
        /// </summary>
        protected override void OnPointerDownDelegate(PointerEventData ped)
        {
            if (onLabelClickedListener != null)
            {
                onLabelClickedListener.Invoke(this, ped);
            }
        }

        /// <summary>
        /// Drops every listener, including the presenter's ClickedAction added in InitLabel.
        /// </summary>
        void OnDestroy()
        {
            onLabelClickedListener.RemoveAllListeners();
        }

        public void WrongParticle()
        {
            // Emit(7) spawns seven particles at once, apart from the system's own emission rate.
            wrongParticle.Emit(7);
        }

        public void CorrectParticle()
        {
            correctParticle.Emit(7);
        }

        /// <summary>
        /// Hides the text, dice and discount children so only the tinted image remains, then fires
        /// the Clicked trigger; GetComponentInChildren checks this object before its children.
        /// </summary>
        public void WrongClickedAnim(Color _redColor)
        {
            texts.SetActive(false);
            dice.SetActive(false);
            discount.SetActive(false);

            GetComponentInChildren<Image>().color = _redColor;

            anim.SetTrigger("Clicked");
        }

        public void StartDropAnim()
        {
            anim.SetTrigger("StartDrop");
        }

        public void StartLoseDropAnim()
        {
            anim.SetTrigger("FadeOut");
        }

        public void AfterClick()
        {
            OffButton();
        }


        public void CorrectClickedAnim(Color _color)
        {
            texts.SetActive(false);
            dice.SetActive(false);
            discount.SetActive(false);

            GetComponentInChildren<Image>().color = _color;


            anim.SetTrigger("Correct Choice");
        }

        /// <summary>
        /// Unity destroys the object at the end of the current frame, not immediately.
        /// </summary>
        public void Delete()
        {
            Destroy(gameObject);
        }

        public void OnButton()
        {
            canClick = true;
        }
        public void OffButton()
        {
            canClick = false;
        }

        void Update()
        {

        }
    }
}
