/*
 * Places a list of background objects under the game scene transform and drives that transform's
 * Animator through named triggers. Init must run first, because it caches the Animator that every
 * Play...Anim method calls SetTrigger on. If Init has not run, or no Animator was found, anim
 * stays null and those calls fail. Init clears the start-animation flag, and only EndStartAnim
 * sets it, so callers can poll IsStartAnimEnded to learn when the start sequence has finished.
 */
using System.Collections.Generic;
using UnityEngine;

namespace m010_hiking{
	public class BackgroundViewPresenter : MonoBehaviour {
		[SerializeField]
		private Transform gameSceneTransform;

		private bool startAnimEnded;


		private GameObject backgroundPrefab;
		private List<GameObject> currentBackground;
		public AudioClip bgm;
		private Animator anim;

		public void Init () {
			if(this.gameSceneTransform.GetComponent<Animator>() != null){
				this.anim = this.gameSceneTransform.GetComponent<Animator>();
			} else {
				Debug.LogError("Animator not found!");
			}

			startAnimEnded = false;
		}
		
		/// <summary>
		/// Each object is moved under the scene transform and made the first sibling, so later
		/// entries end up in front of earlier ones in sibling order: [A, B] gives B, A, then the
		/// older children. Scale is reset to one, and the anchored position keeps x while y and z
		/// become 0. A null list leaves the previous background as it was.
		/// </summary>
		public void SetupBackground(List<GameObject> background = null) {
				if (background != null) {
					currentBackground = background;

					for(int i = 0; i < currentBackground.Count; i++){
						currentBackground[i].transform.SetParent (gameSceneTransform); 
						currentBackground[i].transform.SetAsFirstSibling(); 

						currentBackground[i].transform.localScale = Vector3.one;
						RectTransform backTransform = currentBackground[i].GetComponent<RectTransform>();
						Vector3 test = new Vector3(backTransform.anchoredPosition.x, 0, 0);

						backTransform.anchoredPosition3D = test; 
					}
				}
		}

		public void PlayStartAnim(){
			anim.SetTrigger("start");
		}

		public void PlayStart2Anim(){
			anim.SetTrigger("start2");
		}


		public void PlayPauseAnim(){
			anim.SetTrigger("pause");
		}

		public void PlayResumeAnim(){
			anim.SetTrigger("resume");
		}

		public void PlayRestartAnim(){
			anim.SetTrigger("restart");
		}

		public void PlayEndAnim(){
			anim.SetTrigger("end");
		}

		public bool IsStartAnimEnded() {
			return this.startAnimEnded;
		}

		public void EndStartAnim() {
			this.startAnimEnded = true;
		}

		/// <summary>
		/// Returns true once SetupBackground has received a non-null list; it reports presence only
		/// and does not return the objects.
		/// </summary>
		public bool GetCurrentBackground () {
			if (currentBackground == null) {
				return false;
			}
			return true;
		}
	}
}
