/*
 * Fills and animates the pause page. Start caches the Animator, the fill bar's RectTransform and
 * the full bar width, and Init creates onPageInEnd. GamePauseMenuSetup copies game details and
 * score into the texts, lights stars, sizes the bar against the third-star score, and rebinds the
 * buttons and onPageInEnd to the pause data's actions. PageIn and PageOut fire triggers, and
 * PageInEnd raises onPageInEnd.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class PauseView : MaskableGraphicAttr
{
	[SerializeField] GameObject viewRoot;

	//Page
	[SerializeField] Button pauseBtn;
	[SerializeField] Button resumeBtn;

	[SerializeField] Button restartBtn;
	[SerializeField] Button homeBtn;
	[SerializeField] Button quickRecapBtn;

	//For Button Name Update
	[SerializeField] Text homeTxt;

	[SerializeField] Image gameIcon;
	[SerializeField] Text gameName;
	[SerializeField] Text gameScope;
	[SerializeField] Text gameScore;
	[SerializeField] Text gameLevel;

	[SerializeField] Transform[] starsGroupBase;
	[SerializeField] GameObject[] stars;

	[SerializeField] Image fillBar;
	[SerializeField] RectTransform fillBarBase;

	//variable 
	Animator anim;

	float fillWidth;
	RectTransform fillBarRect;

	public GameCommonUI.OnBasicAnimEndEvent onPageInEnd;

	void Start()
	{
		if (base.gameObject.GetComponent<Animator>() != null)
		{
			anim = base.gameObject.GetComponent<Animator>();
		}
		else
		{
			Debug.LogError("No Animator Found!");
		}

		fillBarRect = fillBar.GetComponent<RectTransform>();
		fillWidth = fillBarBase.sizeDelta.x;
	}

	/// <summary>
	/// 初始化View
	/// </summary>
	public void Init()
	{
		onPageInEnd = new GameCommonUI.OnBasicAnimEndEvent();
	}

	void OnDestroy()
	{
		if (onPageInEnd != null)
		{
			onPageInEnd.RemoveAllListeners();
		}
	}

	/// <summary>
	/// Needs Start and Init to have run, since it uses the cached bar values and onPageInEnd.
	/// </summary>
	public void GamePauseMenuSetup(HUDDataClass data,PauseMenuDataClass pauseData)
	{
		gameIcon.sprite = data.gameIcon;
		gameScope.text = pauseData.scope;
		gameName.text = pauseData.chineseName;
		gameLevel.text = pauseData.currentLevel.ToString();
		SetScore(data.currentScore);

		// A star shows once the score reaches its threshold, so a score equal to secondStarScore
		// already lights the second star.
		if (data.currentScore >= data.firstStarScore)
			stars[0].gameObject.SetActive(true);
		else
			stars[0].gameObject.SetActive(false);

		if (data.currentScore >= data.secondStarScore)
			stars[1].gameObject.SetActive(true);
		else
			stars[1].gameObject.SetActive(false);

		if (data.currentScore >= data.thirdStarScore)
			stars[2].gameObject.SetActive(true);
		else
			stars[2].gameObject.SetActive(false);

		// The fill is capped at the third-star score: with a full width of 400 and thirdStarScore
		// 300, a score of 150 gives 200 and a score of 450 gives 400.
		fillBarRect.sizeDelta = new Vector2(fillWidth * ((float)(data.currentScore > data.thirdStarScore ? data.thirdStarScore : data.currentScore) / (float)data.thirdStarScore), fillBarRect.sizeDelta.y);
		fillBarRect.anchoredPosition = Vector2.zero;

		// Each star marker sits at its share of the third-star score, so with firstStarScore 100
		// the first marker is at 400 × 100/300 ≈ 133; the third is always at the full width.
		starsGroupBase[0].localPosition = Vector3.right * fillWidth * ((float)data.firstStarScore / (float)data.thirdStarScore);
		starsGroupBase[1].localPosition = Vector3.right * fillWidth * ((float)data.secondStarScore / (float)data.thirdStarScore);
		starsGroupBase[2].localPosition = Vector3.right * fillWidth * ((float)data.thirdStarScore / (float)data.thirdStarScore);

		// Clearing before adding keeps listeners from piling up over repeated setups, and the same
		// holds for the buttons below.
		onPageInEnd.RemoveAllListeners();
		onPageInEnd.AddListener(pauseData.pageInEndAction);

		resumeBtn.onClick.RemoveAllListeners();
		resumeBtn.onClick.AddListener(pauseData.resumeAction);

		if (pauseData.restartAction != null)
		{
			restartBtn.onClick.RemoveAllListeners();
			restartBtn.onClick.AddListener(pauseData.restartAction);
		}
		else
			restartBtn.gameObject.SetActive(false);

		// Without an exit string the home label keeps its current text.
		if (pauseData.exitString != null)
			homeTxt.text = pauseData.exitString;
		homeBtn.onClick.RemoveAllListeners();
		homeBtn.onClick.AddListener(pauseData.exitAction);

		quickRecapBtn.onClick.RemoveAllListeners();
		quickRecapBtn.onClick.AddListener(pauseData.quickRecapAction);
	}

	public void PageIn()
	{
		viewRoot.SetActive(true);
		anim.SetTrigger("in");
	}

	public void PageInEnd()
	{
		onPageInEnd.Invoke();
	}

	public void PageOut()
	{
		anim.SetTrigger("out");
	}

	void SetScore(int _score)
	{
		gameScore.text = Mathf.FloorToInt(_score).ToString();
	}
}
