/*
 * Shows a target-score pop-up. Init creates onTargetViewAnimEnd, ShowTargetScore writes the goal
 * text for the given pop-up type and fires the Animator's "show" trigger, and OnAfterTargetView
 * later raises onTargetViewAnimEnd to its listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameTargetView : MonoBehaviour
{
	//delegates
	public GameCommonUI.OnBasicAnimEndEvent onTargetViewAnimEnd;

	//inspector variable
	[SerializeField] Text targetScoreText;
	Animator anim;

	void Start()
	{
		//Get Animator from gameObject
		if (base.gameObject.GetComponent<Animator>() != null)
		{
			anim = base.gameObject.GetComponent<Animator>();
		}
		else {
			Debug.LogError("No Animator Found!");
		}
	}

	/// <summary>
	/// Init当前画面所有组件
	/// </summary>
	public void Init()
	{
		// A new instance drops any listener added earlier, so subscribe only after Init.
		onTargetViewAnimEnd = new GameCommonUI.OnBasicAnimEndEvent();
	}

	/// <summary>
	/// 設置目標分數
	/// </summary>
	/// <param name="score"></param>
	public void ShowTargetScore(int score,GameCommonUI.TargetPopUpType type)
	{
		// Any other pop-up type leaves the previous text in place, yet the trigger below still
		// fires.
		if (type == GameCommonUI.TargetPopUpType.scoreTarget)
		{
			targetScoreText.text = "達到 " + score.ToString() + " 分";
		}
		else if (type == GameCommonUI.TargetPopUpType.difficultUp)
		{
			targetScoreText.text = "達到 " + score.ToString() + " 分\n以升級!";
		}
		anim.SetTrigger("show");
	}

	/// <summary>
	/// 防止在Animation未播完時上級結束引致出現KeyNotFound的錯誤，需要在該View結束後才調用
	/// </summary>
	void OnAfterTargetView()
	{
		//Trigger callback of animation ends
		if (onTargetViewAnimEnd != null)
		{
			onTargetViewAnimEnd.Invoke();
		}
	}
}
