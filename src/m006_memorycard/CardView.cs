/*
 * Represents a single memory card. InitCard binds its sprite, attributes and Animator, and pointer
 * presses are forwarded to onCardClickedListener along with the screen position. The public
 * methods fire Animator triggers, emit particles or toggle whether presses are accepted. canPress
 * gates clicks: FlipOpenAnimation and OffButton turn it off, InitCard and OnButton turn it back
 * on, and FlipCloseAnimation leaves it unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace m006_memorycard
{
	public class CardView : GameViewBase
	{
        public bool opened;
        public bool correctAnimFinished;
        private Animator anim;
        public CardAttr attr;
		public GameObject highlightLine;
        public OnCardClickedEvent onCardClickedListener;
        public GameObject containImage;
        public ParticleSystem fireParticle;
        public ParticleSystem leafParticle;
		public ParticleSystem correctParticle;
		public ParticleSystem beforeComboParticle;
		public ParticleSystem comboParticleYellow;
		public ParticleSystem comboParticleOrange;
        private bool canPress;
	    private Image image;
	    /// <summary>
	    /// Must run before any animation or highlight call, because anim and image are only looked
	    /// up here.
	    /// </summary>
	    public void InitCard(CardAttr _attr, Sprite _image)
	    {
	        image = containImage.GetComponent<Image>();
	        anim = GetComponent<Animator>();
	        opened = false;
            correctAnimFinished = false;
	        image.sprite = _image;
	        attr = _attr;
            canPress = true;
	    }

		void Awake()
		{

        }

		void Start()
		{
		    base.Start();
		}

	    protected override void OnPointerDownDelegate(UnityEngine.EventSystems.PointerEventData data)
	    {
	        ClickedAction();
	    }

	    /// <summary>
	    /// Ignored while canPress is false, so an opened or switched-off card sends no further
	    /// click events.
	    /// </summary>
	    void ClickedAction()
	    {
            if (!canPress)
                return;

	        // The position comes from the first touch, or from the mouse when no touch is active.
	        Vector3 touchPos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;

	        if (onCardClickedListener != null)
	            onCardClickedListener.Invoke(this, touchPos);
	    }

        void OnDestroy()
        {
            onCardClickedListener.RemoveAllListeners();
        }

        public void BurnAnimation()
        {
            anim.SetTrigger("burnflipopen");
        }
	    public void InitOpenAnimation()
	    {
	        anim.SetTrigger("initFlipOpen");
	    }

        public void SetCorrectAnimation()
        {
            anim.SetTrigger("openedcombo");
        }

        public void CorrectAnimation()
        {
            anim.SetTrigger("flipopencorrect");
        }
		
        public void FlipOpenAnimation()
	    {
	        opened = true;
	        anim.SetTrigger("flipopen");
            canPress = false;
	    }
	    public void LeafTrigger()
	    {
	        anim.SetTrigger("leaf");
	    }
        public void FireParticle()
        {
            fireParticle.Play();
        }
	    public void LeafParticle()
	    {
	        // Emit spawns the given number of particles at once, unlike the fire particle's Play,
	        // which starts the system's own emission.
	        leafParticle.Emit(13);
	    }

		public void ComboParticle()
		{
			beforeComboParticle.Emit(7);
		}

		public void ComboParticleYellow()
		{
			comboParticleYellow.Emit(7);
		}

		public void ComboParticleOrange()
		{
			comboParticleOrange.Emit(7);
		}

		public void CorrectParticle()
		{
			correctParticle.Emit(10);
		}

		/// <summary>
		/// Sets a flag that only InitCard clears again, so a caller can check it to see that the
		/// correct-answer animation has reached this point.
		/// </summary>
		public void CorrectAnimFinished()
		{
			correctAnimFinished = true;
		}

	    public void FlipCloseAnimation()
	    {
	        opened = false;
	        anim.SetTrigger("flipclose");
	    }
		
		public void Delete()
		{
			Destroy(gameObject);
		}

	    public void OnButton()
        {
            canPress = true;
        }

        public void OffButton()
        {
            canPress = false;
        }

		/// <summary>
		/// The highlight line takes the given colour; UnHighlight restores white rather than any
		/// earlier colour.
		/// </summary>
		public void Highlight(Color _color)
		{
			anim.SetTrigger("highlight");
			highlightLine.GetComponent<Image>().color = _color;
		}

		public void UnHighlight()
		{
			anim.SetTrigger("unhighlight");
			highlightLine.GetComponent<Image>().color = Color.white;
		}

		// Update is called once per frame
		void Update()
		{

        }
	}
}
