/*
 * Drives the map's Animator and a text label that has its own Animator. Awake caches both
 * animators and the Text on textGameobj, then fires the end trigger at once. SetText shows a
 * string through the appear bool. textAnimOver becomes false on appear and true on DisappearText
 * or TextAnimationOver, so callers can poll when the text is done.
 */
using UnityEngine;
using UnityEngine.UI;

namespace m010_hiking{
	public class MapView : GameViewBase {
		private Animator anim;
		public GameObject textGameobj;
		private Text text;
		private Animator textAnim;
		public AudioClip flipPages;
		public bool textAnimOver;

		// Use this for initialization
		void Awake() {
			base.Start(); 
			this.anim = GetComponent<Animator>();
			this.textAnim = this.textGameobj.GetComponent<Animator>();
			this.text = this.textGameobj.GetComponent<Text>();

			this.MapEndGame();
		} 

		public void SetText(string a){
			this.text.text = a;
			textAppear ();
		}
		/// <summary>
		/// Clears the string and sets textAnimOver at once, without waiting for the hide animation.
		/// </summary>
		public void DisappearText () {
			this.textAnimOver = true;
			this.text.text = string.Empty;
			this.textAnim.SetBool ("appear", false);
		}
		public void textAppear () {
			this.textAnimOver = false;
			this.textAnim.SetBool ("appear", true);
		}
		/// <summary>
		/// Only sets the flag; it does not hide or clear the text.
		/// </summary>
		public void TextAnimationOver () {
			textAnimOver = true;
		}
		public void MapPause () {
			this.anim.SetTrigger ("pause");
		}
		public void MapResume () {
			this.anim.SetTrigger ("resume");
		}
		public void MapEndGame () {
			this.anim.SetTrigger ("end");
		}
		public void MapStart () {
			this.anim.SetTrigger ("start");
		}
		public void Init () {
			this.anim.SetTrigger ("startPos");
		}
		public void MapNextSet () {
			this.anim.SetTrigger ("nextSet");
		}

		public void MapContinue () {
			this.anim.SetTrigger ("continue");
		}
	}
}
