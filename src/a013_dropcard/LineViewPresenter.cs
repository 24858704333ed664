/*
 * Manages the lane views: it configures lanes by index from an inspector-set array, plays, stops
 * or gradually slows the active lanes, and recolors lanes to flag them. Init empties the active
 * array and index list, parses the lane colors and creates onFinishSlowing; those collections are
 * filled elsewhere before the play, stop and slow calls act on anything.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace a013_dropcard {
	public class LineViewPresenter : GameViewPresenterBase {
		/// <summary>
		/// Indexed by line ID: SetupLine and SetRedLine use the ID directly as the index.
		/// </summary>
		public LineView[] lineViewTotalArray;
		
		[Header("Setup by scripts")]
		public LineView[] lineViewActiveArray;
		public List<int> activeLineIndexList;

        private string redLineColorString;
        private string normalLineColorString;
        private Color32 redLineColor;
        private Color32 normalLineColor;
                
		public OnFinishSlowingEvent onFinishSlowing;

		private void Awake() {
			
		}

		public void Init() {
			lineViewActiveArray = new LineView[0];
			activeLineIndexList = new List<int>();
            normalLineColorString = "#403020";
            redLineColorString = "#FF1D35";
            Color temp;
            ColorUtility.TryParseHtmlString(normalLineColorString, out temp);
            normalLineColor = temp;
            ColorUtility.TryParseHtmlString(redLineColorString, out temp);
            redLineColor = temp;
            onFinishSlowing = new OnFinishSlowingEvent();
		}

		private void OnDestroy() {
			if (onFinishSlowing != null) { onFinishSlowing.RemoveAllListeners(); }
		}
		
		private void Update() {
			
		}

		public void SetupLine(int _id, float _speed, LineDirection _dir, float _minInterval, float _maxInterval) {
			// Calls the lane's Init every time, so the dot list and a fresh LineAttr are rebuilt
			// before the new settings are applied.
			lineViewTotalArray[_id].Init();
			lineViewTotalArray[_id].SetupLine(_id, _speed, _dir, _minInterval, _maxInterval);
		}

		public void PlayLinesAnimation() {
			for (int i = 0; i < lineViewActiveArray.Length; i++) {
				lineViewActiveArray[i].PlayLineAnim();
			}
		}

		public void StopLinesAnimation() {
			for (int i = 0; i < lineViewActiveArray.Length; i++) {
				lineViewActiveArray[i].StopLineAnim();
			}
		}

		/// <summary>
		/// Works like the card slowdown: every 5 frames each active lane loses 5/frames of its base
		/// speed, and onFinishSlowing fires after the last frame.
		/// </summary>
		public IEnumerator SlowLinesAnimation(int frames) {
			int framesPerAction = 5;			
			for (int i = 0; i < frames; i++) {
				if (i % framesPerAction == 0) {
					for (int j = 0; j < lineViewActiveArray.Length; j++) {
						lineViewActiveArray[j].SlowLineAnimSpeed((float)framesPerAction / frames);
					}
				}
				yield return null;
			}
			if (onFinishSlowing != null) { onFinishSlowing.Invoke(); }
		}

        public void SetRedLine(int lineID, bool changeToRed) {
            if (changeToRed) {
                lineViewTotalArray[lineID].SetLineColor(redLineColor);
            } else {
                lineViewTotalArray[lineID].SetLineColor(normalLineColor);
            }
        }

        public void ResetAllRedLines() {
            // Only lanes listed in activeLineIndexList are reset; other lanes keep whatever color
            // they had.
            for (int i = 0; i < activeLineIndexList.Count; i++) {
                SetRedLine(activeLineIndexList[i], false);
            }
        }

	}

	
}
