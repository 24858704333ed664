/*
 * Shows training progress as a row of four dots. Init builds the dots once and keeps the click
 * callback, SetProgress highlights every dot up to an index, In and Out fire Animator triggers,
 * and the button forwards clicks to the callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class MiniTrainingProgressView : MonoBehaviour
{
	public GameObject progressDotPrefab;
	public RectTransform parent;
	Image[] imgProgressDot;
	public Animator animator;
	public Button btnMiniProgressBar;
	System.Action onClickProgressBar;

	protected void Awake()
	{
		btnMiniProgressBar.onClick.AddListener(OnClickMiniProgressBar);
	}

	public void Init(System.Action onClickProgressBar)
	{
		// Runs only on the first call; later calls neither add dots nor replace the callback.
		if (imgProgressDot == null)
		{
			this.onClickProgressBar = onClickProgressBar;
			imgProgressDot = new Image[4];
			for (int i = 0; i < 4; i++)
			{
				GameObject go = Instantiate(progressDotPrefab);
				go.transform.SetParent(parent, false);
				// Spaced 100 apart around the parent's centre: x = -150, -50, 50, 150.
				go.transform.localPosition = new Vector3(-150 + 100 * i, 0, 0);
				go.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
				imgProgressDot[i] = go.GetComponent<Image>();
			}
		}
	}

	public void SetProgress(int index)
	{
		for (int i = 0; i < imgProgressDot.Length; i++)
		{
			// With index 1, dots 0 and 1 take the highlight colour at full size and dots 2 and 3
			// go grey at 0.6; index -1 greys all, and 3 or more lights all. Needs Init first,
			// since Init fills the array.
			if (index >= i)
			{
				imgProgressDot[i].color = new Color(0x11 / 255f, 0x5B / 255f, 0x74 / 255f);
				imgProgressDot[i].transform.localScale = Vector3.one;
			}
			else
			{
				imgProgressDot[i].color = new Color(0x80 / 255f, 0x82 / 255f, 0x85 / 255f);
				imgProgressDot[i].transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			}
		}
	}

	public void In()
	{
		animator.SetTrigger("in");
	}

	public void Out()
	{
		animator.SetTrigger("out");
	}

	void OnClickMiniProgressBar()
	{
		if(onClickProgressBar != null)
		{
			onClickProgressBar();
		}
	}
}
