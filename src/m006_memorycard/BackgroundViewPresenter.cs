/*
 * Drives the game scene's background. Init caches the Animator found on the scene transform.
 * SetupBackground adopts a list of background objects as children of that transform. The Play
 * methods fire named triggers on the cached Animator, so Init must run before any of them, because
 * anim stays null until then.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace m006_memorycard
{
	public class BackgroundViewPresenter : GameViewPresenterBase
	{
		[SerializeField] private Transform gameSceneTransform;
		private GameObject backgroundPrefab;
		private List<GameObject> currentBackground;
		public AudioClip bgm;
		private Animator anim;

		public void Init()
		{
			if (gameSceneTransform.GetComponent<Animator>() != null)
				anim = gameSceneTransform.GetComponent<Animator>();
			else
				Debug.LogError("Animator not found!");
		}
		public void SetupBackground (List<GameObject> background = null)
		{
			if (background != null) {
				currentBackground = background;
				for (int i = 0; i < currentBackground.Count; ++i) {
					currentBackground [i].transform.SetParent (gameSceneTransform);
					// Each object is moved to the first sibling slot so it draws behind the rest
					// of the scene; with [A, B] the loop leaves B first and A second.
					currentBackground [i].transform.SetAsFirstSibling ();
					currentBackground [i].transform.localScale = Vector3.one;
					RectTransform rectTrans = currentBackground [i].GetComponent<RectTransform> ();
					// Only x and z are reset to zero; the object's original vertical anchored
					// offset is kept.
					Vector3 newPosition = new Vector3 (0f, rectTrans.anchoredPosition.y, 0f);
					rectTrans.anchoredPosition3D = newPosition;
				}

			}
		}

		public void PlayStartAnim()
		{
			anim.SetTrigger ("start");
		}
        public void PlayStart2Anim()
        {
            anim.SetTrigger("start2");
        }
        public void PlayPauseAnim()
        {
			anim.SetTrigger ("pause");
        }
		public void PlayResumeAnim()
		{
			anim.SetTrigger ("resume");
		}
		public void PlayRestartAnim()
		{	
			anim.SetTrigger ("restart");
		}
		public void PlayEndAnim()
		{
			anim.SetTrigger ("end");
		}
		/// <summary>
		/// Reports whether SetupBackground has ever received a non-null list.
		/// </summary>
		public bool GetCurrentBackground()
		{
			if(currentBackground == null)
				return false;

			return true;
		}
	}
}
