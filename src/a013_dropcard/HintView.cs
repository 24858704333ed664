/*
 * Fills one hint tile either with a flat color on the sliced color sprite or with a pattern sprite
 * on a light box. The pattern overload ignores null and leaves the tile unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace a013_dropcard {
	public class HintView : GameViewBase {		
		
		[SerializeField] private Image box;
		[SerializeField] private Image boxLine;

		[SerializeField] private Image element;

		[Header("Get from graphics")]
		[SerializeField] private Sprite colorImg;

		public void SetupHint(Color32 _color) {
			box.color = new Color32(0, 0, 0, 128);
			boxLine.color = new Color32(255, 238, 219, 255);

			element.sprite = colorImg;
			// Sliced with the center filled, so the color sprite stretches over the element and is
			// tinted to the hint color.
			element.type = Image.Type.Sliced;
			element.fillCenter = true;
			element.color = _color;
		}

		public void SetupHint(Sprite _pattern) {
			if (_pattern != null) {
				box.color = new Color32(255, 238, 219, 179);
				boxLine.color = new Color32(255, 238, 219, 255);

				element.color = new Color32(43, 28, 12, 255);
				// Sets the pattern element to a fixed 170x170 size, whatever its size was in the
				// prefab.
				element.GetComponent<RectTransform>().sizeDelta = new Vector2(170, 170);
				element.sprite = _pattern;
			}
		}
	}
}
