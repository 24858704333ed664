/*
 * Animates a shown score toward a target total, sizing a fill bar along a progress bar and showing
 * three star images as thresholds are passed. Init must run first: it caches the bar width, resets
 * all scores and places the star markers along the bar. UpdateScore raises the target and restarts
 * the animation from the value currently shown. Update then moves the shown value a step each
 * frame until it snaps to the target.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarProgressView : MonoBehaviour {
	[SerializeField]
	private Image[] star;
	[SerializeField]
	private Transform[] starBase;
	[SerializeField]
	private Image fillBar;
	[SerializeField]
	private Image progressBar;

	private float progressBarWidth;
	private int passPoint;
	private int levelupPoint;
	private int excellentPoint;
	private int maxPoint;

	private int prevScore = 0;
	private int _gameScore = 0;
	private int animatedScore = 0;
	private float lerpFloat = 1f;

	private RectTransform fillBarRect;
	private bool animating = false;

	public int gameScore {
		get {
			return _gameScore;
		}
		set {
			_gameScore = value;
		}
	}

	public void Init (int passScore, int levelupScore, int excellentScore, int maxScore) {
		fillBarRect = fillBar.GetComponent<RectTransform> ();
		progressBarWidth = progressBar.GetComponent<RectTransform> ().sizeDelta.x;

		prevScore = _gameScore = animatedScore = 0;
		lerpFloat = 0f;

		passPoint = passScore;
		levelupPoint = levelupScore;
		excellentPoint = excellentScore;
		maxPoint = maxScore;

		for (int i = 0; i < star.Length; i++) {
			star[i].gameObject.SetActive (false);
		}
		// Markers sit at threshold divided by excellent score of the bar width; a 300-wide bar
		// with pass 50 and excellent 200 puts this one at x 75, and the third always lands at the
		// full width.
		starBase [0].localPosition = Vector3.right * progressBarWidth * (passScore / (float)excellentScore);
		starBase [1].localPosition = Vector3.right * progressBarWidth * (levelupScore / (float)excellentScore);
		starBase [2].localPosition = Vector3.right * progressBarWidth * (excellentScore / (float)excellentScore);
		fillBarRect.sizeDelta = new Vector2 (0f, fillBarRect.sizeDelta.y);
		fillBarRect.anchoredPosition = Vector2.zero;
		animating = false;
	}

	public void UpdateScore (int _scoreToAdd)
	{
		if (_scoreToAdd != 0) {
			// Starting from the shown value, not the old target, lets points added mid-animation
			// continue smoothly.
			prevScore = animatedScore;
			lerpFloat = 0f;
			_gameScore += _scoreToAdd;
			animating = true;
		}
	}

	public void Update ()
	{
		if (animating) {
			animatedScore = (int)Mathf.Lerp (prevScore, _gameScore, lerpFloat);
			UpdateStar (animatedScore);
			// Capped at excellentPoint so the fill never outgrows the bar; width 300, excellent
			// 200 and shown 100 give 150.
			fillBarRect.sizeDelta = new Vector2 (progressBarWidth * ((animatedScore > excellentPoint ? excellentPoint : animatedScore) / (float)excellentPoint), fillBarRect.sizeDelta.y);
			fillBarRect.anchoredPosition = Vector2.zero;

			if (lerpFloat <= 1f) {
				lerpFloat += 0.05f;
			}

			// t rises 0.05 a frame, so after about 19 frames this snaps to the exact target that
			// the truncated Lerp may not reach.
			if (lerpFloat >= 0.95f) {
				animatedScore = _gameScore;
				UpdateStar (animatedScore);
				animating = false;
			}
		}
	}

	/// <summary>
	/// Each star is set on or off on its own, so a lower score hides stars again.
	/// </summary>
	private void UpdateStar (int _currentScore)
	{
		if (_currentScore >= passPoint) {
			star [0].gameObject.SetActive (true);
		} else {
			star [0].gameObject.SetActive (false);
		}

		if (_currentScore >= levelupPoint) {
			star [1].gameObject.SetActive (true);
		} else {
			star [1].gameObject.SetActive (false);
		}

		if (_currentScore >= excellentPoint) {
			star [2].gameObject.SetActive (true);
		} else {
			star [2].gameObject.SetActive (false);
		}
	}


}
