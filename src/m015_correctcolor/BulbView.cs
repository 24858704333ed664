/*
 * Controls one tappable bulb. It paints four Image parts from a BulbColor, turns taps into
 * answer-check events, fires Animator triggers and plays particle effects. Init must run first,
 * because it creates both events and the home position. SetupBulb then binds the data and colour,
 * finds or adds a BulbElement and hands it six private callbacks for effects. Reset sends the bulb
 * home and deactivates it so it can be set up again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace m015_correctcolor
{
  public class BulbView : GameViewBase
  {
        /// <summary>
        /// SetupBulb stores the caller's BulbAttr reference, so the colorID write in ChangeColor
        /// also changes the caller's object.
        /// </summary>
        private BulbAttr _attr;
        public BulbAttr attr
        {
            get { return _attr; }
        }

        [SerializeField] Image bulbTop;
        [SerializeField] Image bulbBot;
        [SerializeField] Image bulbInside;
        [SerializeField] Image bulbLeaf;

        [SerializeField] Animator animator;

        /// <summary>
        /// Stays null until SetupBulb runs. Before that, Reset skips repositioning, and MoveUpBulb
        /// or MoveDownBulb cannot be used.
        /// </summary>
        BulbElement element;

        private bool _isAnswered;
        public bool isAnswered
        {
            get { return _isAnswered; }
        }

        /// <summary>
        /// Set in Init. Reset snaps the element back to it, and MoveUpBulb passes it to BulbUp.
        /// </summary>
        Vector3 defaultPos;

        [Header("Particle System & Effects")]
        [SerializeField] Image moreAnsSelectedCircle;
        [SerializeField] GameObject lightCircle;
        [SerializeField] GameObject answerCircle;
        [SerializeField] GameObject answerCircleBlur;
        [SerializeField] ParticleSystem idleParticle1;
        [SerializeField] ParticleSystem idleParticle2;
        [SerializeField] ParticleSystem correctParticle;
        [SerializeField] ParticleSystem moreAnsParticle;
        [SerializeField] ParticleSystem gameStartParticle;
        [SerializeField] ParticleSystem incorrectParticle;
        [SerializeField] ParticleSystem correctComboParticle;

        public OnAnswerCheckEvent onAnswerCheck;
        public OnCheckWhichCorrectParticlesEvent onCheckWhichCorrectParticles;

        // Use this for initialization
        void Start()
        {
            base.Start();
        }

        // Update is called once per frame
        void Update()
        {        
        }

        public void Init()
        {
            // These fresh event objects replace any earlier ones, so listeners added before Init
            // are lost and owners must subscribe after calling it.
            onAnswerCheck = new OnAnswerCheckEvent();
            onCheckWhichCorrectParticles = new OnCheckWhichCorrectParticlesEvent();

            defaultPos = new Vector3(0, 2704, 0);
        }

        private void OnDestroy()
        {
            // The null checks cover bulbs that are destroyed before Init ever ran.
            if (onAnswerCheck != null)
            {
                onAnswerCheck.RemoveAllListeners();
            }   
            if (onCheckWhichCorrectParticles != null)
            {
                onCheckWhichCorrectParticles.RemoveAllListeners();
            }
        }

        public void Reset()
        {
            if (element != null)
            {
                element.GetComponent<RectTransform>().anchoredPosition3D = defaultPos;
            }
            else
            {
            }

            // Effects are restored before deactivation: the selection circle is hidden and the
            // idle particles are switched back on, ready for the next SetupBulb.
            MoreAnsOff();
            IdleStart();

			gameObject.SetActive(false);
		}

        public void SetupBulb(BulbAttr bAttr, BulbColor _color)
        {
            _attr = bAttr;
            SetBulbColor(_color);

            // An existing BulbElement is reused, so calling SetupBulb again on a recycled bulb
            // does not add a second component.
            if (animator.gameObject.GetComponent<BulbElement>() != null)
            {
                element = animator.gameObject.GetComponent<BulbElement>();
            }
            else
            {
                element = animator.gameObject.AddComponent<BulbElement>();
            }
            element.Init();
            // The element receives these private methods as callbacks and decides when the start,
            // idle, correct-choice, incorrect and circle-off effects fire.
            element.SetupBulbElement(StartParticles, IdleStart, IdleStop, CheckWhichCorrectParticle, IncorrectParticles, MoreAnsOff);

            // A newly set-up bulb always starts unanswered, which re-enables tap forwarding.
            BulbAnswered(false);
        }

        public void ChangeColor(BulbColor _color, int colorIndex)
        {
            // Only the index is stored, and nothing here checks that the given BulbColor matches
            // colorIndex.
            _attr.colorID = colorIndex;
            SetBulbColor(_color);
        }

        void SetBulbColor(BulbColor color)
        {
            bulbTop.color = color.top;
            bulbBot.color = color.bot;
            bulbInside.color = color.inside;
            bulbLeaf.color = color.leaf;
        }

        protected override void OnPointerDownDelegate(PointerEventData data)
        {
            // After BulbAnswered(true), taps on this bulb are dropped until SetupBulb or
            // BulbAnswered(false) runs.
            if ((onAnswerCheck != null) && (!_isAnswered))
            {
                onAnswerCheck.Invoke(this, data);
            }
        }

        public void CorrectAnim()
        {
            // The trigger names must match parameters in the Animator controller.
            animator.SetTrigger("correct");
        }

        public void IncorrectAnim()
        {
            animator.SetTrigger("incorrect");
        }

        public void GameStartAnim()
        {
            animator.SetTrigger("start");
        }

        public void LightOffAnim()
        {
            animator.SetTrigger("close");
        }

        public void MoreAnsOn()
        {
            moreAnsParticle.Play();
            moreAnsSelectedCircle.enabled = true;
        }

        public void BulbAnswered(bool isTapped)
        {
            _isAnswered = isTapped;
        }

        [ContextMenu("Fly")]
        public void MoveUpBulb()
        {
            // The body becomes Dynamic before BulbUp runs, while MoveDownBulb leaves the body type
            // as it is.
            element.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
            StartCoroutine(element.BulbUp(defaultPos));
        }

        [ContextMenu("Drop")]
        public void MoveDownBulb()
        {
            StartCoroutine(element.BulbDown());
        }

        private void StartParticles()
        {
            gameStartParticle.Play();
        }

        void CheckWhichCorrectParticle()
        {
            // The element does not pick the correct-answer effect itself; it hands this bulb to
            // listeners, who make the choice.
            if (onCheckWhichCorrectParticles != null)
            {
                onCheckWhichCorrectParticles.Invoke(this);
            }
        }

        public void CorrectParticles(bool isConsequentWin)
        {
            correctParticle.Play();

            if (isConsequentWin)
            {
                correctComboParticle.Play();
            }
        }

        public void MoreAnsOff()
        {
            // This only hides the circle; a moreAnsParticle started in MoreAnsOn is not stopped.
            moreAnsSelectedCircle.enabled = false;
        }

        private void IncorrectParticles()
        {
            incorrectParticle.Play();

        }

        private void IdleStart()
        {
            // Idle effects are toggled by activating and deactivating their GameObjects, not by
            // Play and Stop.
            idleParticle1.gameObject.SetActive(true);
            idleParticle2.gameObject.SetActive(true);
        }

        private void IdleStop()
        {
            idleParticle1.gameObject.SetActive(false);
            idleParticle2.gameObject.SetActive(false);
        }
    }
}
