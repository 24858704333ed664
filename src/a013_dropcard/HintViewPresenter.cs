using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

namespace a013_dropcard {
	public class HintViewPresenter : GameViewPresenterBase {
		private Color32[] colorPool;
		private Sprite[] patternPool;

		[SerializeField] private HintView hintViewPrefab;
		[SerializeField] private Transform hintViewParent;

		public List<HintView> currentHints;

		// Use this for initialization
		private void Start() {
			
		}
		
		// Update is called once per frame
		private void Update() {
			
		}

		public void Init(Color32[] _colorPool, Sprite[] _patternPool) {
			base.Init();
			currentHints = new List<HintView>();
			colorPool = _colorPool;
			patternPool = _patternPool;
		}

		// modify the public variables in this class for next view updating
		// e.g. store the views you create in a list
		public void SetupHintView(bool isColor, int index) {
			// Each call adds one hint; earlier hints stay until ClearHints.
			HintView hint = Instantiate(hintViewPrefab, hintViewParent);
			if (isColor) {
				hint.SetupHint(colorPool[index]);
			} else {
				hint.SetupHint(patternPool[index]);
			}
			currentHints.Add(hint);
		}

		/// <summary>
		/// Uses the child index for both the list and the hierarchy, so it depends on currentHints
		/// matching hintViewParent's children one for one and in order.
		/// </summary>
		public void ClearHints() {
			for (int i = hintViewParent.childCount - 1; i >= 0; i--) {
				currentHints.RemoveAt(i);
				Destroy(hintViewParent.GetChild(i).gameObject);
			}
		}
	}
}
