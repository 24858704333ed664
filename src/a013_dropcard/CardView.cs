/*
 * Represents one card that rides along a line using its own Animator. Init resets state and
 * creates a fresh answer event, so it must run before listeners attach and before SetupCard.
 * SetupCard applies colour, sprite, direction trigger and the line's speed. Once the card enters
 * the detector collider, a reaction timer counts scaled game time. A tap, or leaving the detector,
 * raises onCardCheckAnswer until a listener calls OnAfterTapAction.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace a013_dropcard {
	public class CardView : GameViewBase {
		/// <summary>
		/// SetupCard replaces this with the caller's CardAttr instance, so writing movingSpeed
		/// later changes that caller-owned object too.
		/// </summary>
		private CardAttr _attr;
		
		[SerializeField] private Image colorImg;
		[SerializeField] private Image patternImg;  // map a sprite

		/// <summary>
		/// Fetched in Awake from this GameObject. Its playback speed is the card's travel speed,
		/// which SetupCard and SlowCardAnimSpeed both change.
		/// </summary>
		private Animator cardMovingAnim;  // the animator component of the card itself
		[SerializeField] private Animator cardAnim;  // the animator component of the child which has sprite animation on
		[SerializeField] private CardElement cardElement;
		private Collider2D detector;
		/// <summary>
		/// Seconds between detector entry and the latest frame. It is recomputed only while
		/// startReactionTimer is true, so it freezes when OnAfterTapAction clears the flag.
		/// </summary>
		private float _reactionTimer;
		private float startTimePoint;
		private bool startReactionTimer;
		/// <summary>
		/// Gates CheckAnswer. Only OnAfterTapAction sets it, so the answer event can fire more than
		/// once until a listener calls that method.
		/// </summary>
		private bool answered;  // record if the user has tapped on this card or the reaction time went out	

		private Color32 correctColor;
		private Color32 wrongColor;
        [SerializeField] private ParticleSystem particle;

		/// <summary>
		/// Init replaces this object, so any listeners added before Init are dropped.
		/// </summary>
		public OnCardCheckAnswerEvent onCardCheckAnswer;

		public CardAttr attr { get { return _attr; } }
		public float reactionTimer { get { return _reactionTimer; } }

		private void Awake() {
            startReactionTimer = false;
            // When no Animator is present, this logs an error and leaves cardMovingAnim
            // unassigned.
            if (GetComponent<Animator>() != null) {
                cardMovingAnim = GetComponent<Animator>();
            } else {
                Debug.LogError("Cannot Find Animator!");
            }
        }
		
		private void Start() {
			// Forwards to GameViewBase's Start so the base setup runs alongside this class's own
			// Start.
			base.Start();
		}
		
		private void Update() {
			if (startReactionTimer) { UpdateReactionTimer(); }
		}

		private void OnDestroy() {
			// Drops listeners so nothing keeps invoking handlers through a destroyed card.
			if (onCardCheckAnswer != null) { onCardCheckAnswer.RemoveAllListeners(); }
		}

		public void Init() {
			answered = false;
			_reactionTimer = 0;
			// A placeholder that SetupCard overwrites with the caller's CardAttr.
			_attr = new CardAttr();
			onCardCheckAnswer = new OnCardCheckAnswerEvent();
			cardElement.Init();
		}

		// setup and match attr and image for the cardAttr
		public void SetupCard(LineAttr lineAttr, CardAttr cardAttr, Color32 _color, Sprite img, Collider2D col, Color32 correct, Color32 wrong, bool isTutorial) {
			_attr = cardAttr;

			colorImg.color = _color;
			
			// With a null sprite, patternImg keeps whatever active state and sprite it already
			// had.
			if (img != null) {
				patternImg.gameObject.SetActive(true);
				patternImg.sprite = img;
			}

			// Downward lines use "down", or "tutDown" in the tutorial, which PlayTutDownEndAnim
			// later ends. Upward lines ignore isTutorial, and any other direction sets no trigger.
			if (lineAttr.direction == LineDirection.down) {
				if (!isTutorial) {
					cardMovingAnim.SetTrigger("down");
				} else {
					cardMovingAnim.SetTrigger("tutDown");
				}
			} else if (lineAttr.direction == LineDirection.up) {
				cardMovingAnim.SetTrigger("up");
			}

			// match animation speed to lineAttr.speed
			_attr.movingSpeed = lineAttr.speed;
			// Animator speed multiplies clip playback, so a line speed of 2 plays the movement
			// clip twice as fast.
			cardMovingAnim.speed = _attr.movingSpeed;
			
			// Trigger callbacks compare against this reference: entering it starts the timer and
			// leaving it reports an unanswered card.
			detector = col;

			// setup cardElement click callback
			cardElement.SetupCardElement(ChangeToCorrectColor, ChangeToWrongColor, PlayAnimationParticle);

			correctColor = correct;
			wrongColor = wrong;
		}

		private void OnTriggerEnter2D(Collider2D col) {
			if (col == detector) {
				// Example: entry at scaled time 10.0 and a tap at 10.8 leave reactionTimer at
				// about 0.8, its value from the last Update.
				startTimePoint = (GameGM.instance as GameGM).GetScaledGameTime();
				startReactionTimer = true;
			}
		}
		
		private void OnTriggerExit2D(Collider2D col) {
			if (col == detector) {
				// A card that leaves unanswered reports isUserInput false with null pointer data.
				CheckAnswer(false);
			}
		}

		protected override void OnPointerDownDelegate(PointerEventData data) {
			CheckAnswer(true, data);
		}

		private void CheckAnswer(bool isUserInput, PointerEventData data = null) {
			if (!answered) {
				if (onCardCheckAnswer != null) { onCardCheckAnswer.Invoke(this, isUserInput, data); }
			}
		}

		/// <summary>
		/// Returns the card for chaining. Disabling eventTrigger stops further pointer-down calls
		/// from reaching OnPointerDownDelegate.
		/// </summary>
		public CardView OnAfterTapAction() {
			answered = true;
			eventTrigger.enabled = false;
			startReactionTimer = false;
            return this;
		}

		private void UpdateReactionTimer() {
			_reactionTimer = (GameGM.instance as GameGM).GetScaledGameTime() - startTimePoint;
		}

		public void PlayCorrectAnim(int combo) {            
            if (combo == 0) {
                cardAnim.SetTrigger("combo");
            } else {
                cardAnim.SetTrigger("combo");
            }
		}

		public void PlayWrongAnim() {
			cardAnim.SetTrigger("wrong");
        }

		public void PlayTutDownEndAnim() {
			cardMovingAnim.SetTrigger("tutDownEnd");
		}

		private void ChangeToCorrectColor() {
			colorImg.color = correctColor;
		}

		private void ChangeToWrongColor() {
			colorImg.color = wrongColor;
		}

		private void PlayAnimationParticle() {
			particle.Play();
		}

		public void SlowCardAnimSpeed(float ratioAmount) {
			// Each call subtracts a fixed share of the original movingSpeed and stops at zero.
			// Example: movingSpeed 2 and ratio 0.25 give 2, 1.5, 1, 0.5, 0, after which calls do
			// nothing.
			if (cardMovingAnim.speed > 0f) {
				float amount = attr.movingSpeed * ratioAmount;
				if (cardMovingAnim.speed - amount <= 0f) {
					cardMovingAnim.speed = 0f;
				} else {
					cardMovingAnim.speed -= amount;
				}
			}
		}

		private void DestroyThisObj() {
			Destroy(gameObject, 1.5f);
		}

	}
}
