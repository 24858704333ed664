/*
 * Builds the five-entry color pool from hex strings and exposes it, together with the
 * inspector-set pattern sprites, through read-only getters. The getters return the arrays
 * themselves, so colorPool is null until Init has run, and callers index these arrays directly.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace a013_dropcard {
	public class SharedGameViewPresenter : GameViewPresenterBase {
		private string[] colorStringArray;
		private Color32[] _colorPool;
		private int totalColorNum;
		[SerializeField] private Sprite[] _patternPool;		

		public Color32[] colorPool { get { return _colorPool; } }
		public Sprite[] patternPool { get { return _patternPool; } }

		public void Init() {
			base.Init();
			// totalColorNum must match the number of strings set in SetColorPool; otherwise the
			// fixed index writes go out of bounds.
			totalColorNum = 5;
			SetColorPool();
		}

		private void SetColorPool() {
			colorStringArray = new string[totalColorNum];
			_colorPool = new Color32[totalColorNum];
			colorStringArray[0] = "#b04040";
			colorStringArray[1] = "#4098c7";
			colorStringArray[2] = "#16a169";
			colorStringArray[3] = "#e38a36";
			colorStringArray[4] = "#cccbb3";			
			Color temp;
			for (int i = 0; i < colorStringArray.Length; i++) {
				// parse the color string and put into _colorPool
				if (ColorUtility.TryParseHtmlString(colorStringArray[i], out temp)) {
					_colorPool[i] = temp;
				}
			}
		}

	}
}
