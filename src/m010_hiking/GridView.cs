/*
 * Represents one tappable grid cell: it holds an item id and a position, shows the item sprite,
 * and plays Animator triggers for press, drop-down and result feedback. A pointer-down reaches
 * ClickedAction. That method ignores the press while the drop-down is running or pressing is off;
 * otherwise it turns pressing off, triggers the press animation, and raises onGridClickedListener
 * with the cell and the screen position. Only InitAttr and OnButton turn pressing back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace m010_hiking{
	public class GridView : GameViewBase {	

		private Animator anim;
		public int itemId;
		private Image image;
		public int positionId;
		private bool isDowning;
		private bool canPress;


		public OnGridClickedEvent onGridClickedListener;

		// Use this for initialization
		void Awake () {
			base.Start();

			// The Animator and Image are the first found among the children. InitAttr and
			// InitEmpty dereference image, so they must run after Awake.
			this.anim = base.GetComponentInChildren<Animator> ();
			this.image = base.GetComponentInChildren<Image>();
		}

		public void InitAttr (int _locationId, int _itemId, Sprite imageSprite) {
			this.itemId = _itemId;
			this.image.sprite = imageSprite;
			this.positionId = _locationId;
			canPress = true;
		}

		/// <summary>
		/// Makes the cell fully transparent with itemId -1. canPress is not set here and keeps its
		/// default of false, so an empty cell ignores presses unless OnButton is called.
		/// </summary>
		public void InitEmpty (int _locationId) {
			Color emptyColor = new Color(0, 0, 0, 0);
			this.image.color = emptyColor;
			this.itemId = -1;
			this.positionId = _locationId;
		}

		void OnDestroy () {
			this.onGridClickedListener.RemoveAllListeners();
		}

		protected override void OnPointerDownDelegate (PointerEventData data) {
            this.ClickedAction();
		}

		void ClickedAction () {
			if (isDowning || !canPress) {
				return;
			}
			// Disabling here blocks a second press on the same cell until OnButton or InitAttr
			// enables it again.
			canPress = false;

			// The screen position comes from the first touch, or from the mouse position when
			// there is no touch.
			Vector3 _pos = Input.touchCount > 0 ? (Vector3)Input.GetTouch(0).position : Input.mousePosition;
			this.anim.SetTrigger ("press");

			if (this.onGridClickedListener != null) {
                this.onGridClickedListener.Invoke(this, _pos);
			}
		}

		public void DropDownAnim () {
			this.isDowning=true;
			this.anim.SetTrigger ("down");

			// Presses are ignored until the coroutine clears isDowning after this wait.
			StartCoroutine(WaitToReleaseDown(1.0888889f));
		}

		public void WrongClickedAnim () {
			this.anim.SetTrigger ("Clicked");
		}

		public void AfterClick () {
			this.anim.SetTrigger ("pressed");
		}

		public void OffButton () {
			this.canPress = false;
		}
		public void OnButton () {
			this.canPress = true;
		}

		public void Circled () {
			anim.SetTrigger ("circled");
		}

		public void AfterCorrect () {
			this.anim.SetTrigger ("Correct Choice");
		}

		public void Delete () {
			Destroy (this.gameObject);
		}

		IEnumerator WaitToReleaseDown (float time) {
			yield return new WaitForSeconds(time);
			this.isDowning=false;
		}

		// Update is called once per frame
		void Update () {

		}
	}
}
