/*
 * Spawns card views under one parent, tints and patterns them from color and sprite pools, and
 * forwards each card's answer check to a single presenter-level event. Init must run before
 * CreateCard, because it sets the pools, resets the card ID counter and creates the events.
 * CreateCard hands each card the shared detector collider and the correct and wrong feedback
 * colors. SlowCardsAnimation and PlayTutCardsDownEndAnim act on whatever CardView children the
 * parent holds at that moment, and SlowCardsAnimation raises onFinishSlow when it is done.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

namespace a013_dropcard {
	public class CardViewPresenter : GameViewPresenterBase {
		private Color32[] colorPool;
		private Sprite[] patternPool;

		[SerializeField] private Transform _cardParent;
		[SerializeField] private CardView cardPrefab;
		
		[SerializeField] private BoxCollider2D detector;

		/// <summary>
		/// Init replaces both events with new objects, so listeners added before Init are lost;
		/// subscribe after Init.
		/// </summary>
		public OnFinishSlowingEvent onFinishSlow;
		public OnCardCheckAnswerEvent onCardCheckAnswer;
		/// <summary>
		/// Gives each card its cardID; Init sets it back to 0, so IDs restart from 0 after a
		/// re-Init.
		/// </summary>
		private int spawnedCardIndexCounter;

		private string correctColorString;
		private string wrongColorString;
		protected Color32 correctColor;
		protected Color32 wrongColor;

		public Transform cardParent { get { return _cardParent; } }

		private void Start() {
						
		}

		private void Update() {
			
		}

		private void OnDestroy() {
			// Clears subscribers so they are not held by events of a destroyed presenter.
			if (onFinishSlow != null) { onFinishSlow.RemoveAllListeners(); }
			if (onCardCheckAnswer != null) { onCardCheckAnswer.RemoveAllListeners(); }
		}

		public void Init(Color32[] _colorPool, Sprite[] _patternPool) {
			base.Init();
			colorPool = _colorPool;
			patternPool = _patternPool;			
			spawnedCardIndexCounter = 0;
			onFinishSlow = new OnFinishSlowingEvent();
			onCardCheckAnswer = new OnCardCheckAnswerEvent();
			correctColorString = "#8EDF22";
			wrongColorString = "#F47B23";
			// The parsed Color is stored as Color32 via Unity's implicit conversion.
			Color temp;
			ColorUtility.TryParseHtmlString(correctColorString, out temp);
			correctColor = temp;
			ColorUtility.TryParseHtmlString(wrongColorString, out temp);
			wrongColor = temp;
		}
		
		// create a new object and return its attr
		public CardAttr CreateCard(CardAttr cardAttr, LineAttr lineAttr, Transform place, bool isTutorial) {			
			// The card is first spawned under the parent, then moved to the world position of the
			// spawn point.
			CardView cardView = Instantiate(cardPrefab, _cardParent);
			cardView.Init();
			cardView.transform.position = place.position;
			// The line and card IDs are written into cardAttr and that value is returned, so
			// callers should read the assigned IDs from the return value.
			cardAttr.belongingLineID = lineAttr.lineID;
			cardAttr.cardID = spawnedCardIndexCounter;
			
			// A colorID of -1 leaves the card opaque white; any other value must be a valid index
			// into colorPool.
			Color32 tempColor = new Color32(255, 255, 255, 255);
			if (cardAttr.colorID != -1) {
				tempColor = colorPool[cardAttr.colorID];
			}
			Sprite tempImg = null;  // it won't be used if nothing change in following if state
			// A patternID of -1 passes a null sprite; any other value must be a valid index into
			// patternPool.
			if (cardAttr.patternID != -1) {
				tempImg = patternPool[cardAttr.patternID];
			}

			// setup scroll direction
			cardView.SetupCard(lineAttr, cardAttr, tempColor, tempImg, detector, correctColor, wrongColor, isTutorial);
			
			// Removing listeners first keeps exactly one forwarding listener on the card, even if
			// the prefab or a reused view already had one.
			cardView.onCardCheckAnswer.RemoveAllListeners();
			cardView.onCardCheckAnswer.AddListener(OnCardCheckAnswer);
			spawnedCardIndexCounter += 1;
			return cardAttr;
		}

		/// <summary>
		/// Re-raises a card's answer event on the presenter's event, so listeners subscribe once
		/// here rather than on every card.
		/// </summary>
		private void OnCardCheckAnswer(CardView view, bool answered, PointerEventData data) {
			if (onCardCheckAnswer != null) { onCardCheckAnswer.Invoke(view, answered, data); }
		}

		public void ClearActiveCards() {
			// Walks from the last child to the first. Destroy is deferred to the end of the frame,
			// so the children stay in place while the loop runs.
			for (int i = _cardParent.childCount - 1; i >= 0; i--) {
				Destroy(_cardParent.GetChild(i).gameObject);
			}
		}

		/// <summary>
		/// Every 5th frame, each card's speed is cut by 5/frames. For example, frames=20 gives 0.25
		/// per step at i=0,5,10,15, which adds up to 1.0. With frames=0 the loop is skipped and the
		/// event fires at once.
		/// </summary>
		public IEnumerator SlowCardsAnimation(int frames) {
			int framesPerAction = 5;			
			for (int i = 0; i < frames; i++) {
				if (i % framesPerAction == 0) {
					for (int j = 0; j < _cardParent.childCount; j++) {
						_cardParent.GetChild(j).GetComponent<CardView>().SlowCardAnimSpeed((float)framesPerAction / frames);
					}
				}
				yield return null;
			}
			if (onFinishSlow != null) { onFinishSlow.Invoke(); }
		}

		public void PlayTutCardsDownEndAnim() {
			for (int i = 0; i < _cardParent.childCount; i++) {
				_cardParent.GetChild(i).GetComponent<CardView>().PlayTutDownEndAnim();
			}
		}
	}
}
