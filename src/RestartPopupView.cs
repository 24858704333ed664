using UnityEngine;

/// <summary>
/// Restart popup; raises onAfterRestartView once its animation ends.
/// </summary>
public class RestartPopupView : MonoBehaviour
{
	public GameCommonUI.OnBasicAnimEndEvent onAfterRestartView;

	Animator anim;

	void Start()
	{
		//Get Animator from gameObject
		if (base.gameObject.GetComponent<Animator>() != null)
		{
			anim = base.gameObject.GetComponent<Animator>();
		}
		else
		{
			Debug.LogError("No Animator Found!");
		}
	}

	/// <summary>
	/// 初始化当前背景
	/// </summary>
	public void Init()
	{
		// Replaces the event, so listeners must be added after Init.
		onAfterRestartView = new GameCommonUI.OnBasicAnimEndEvent();
	}

	void OnDestroy()
	{
		if (onAfterRestartView != null)
		{
			onAfterRestartView.RemoveAllListeners();
		}
	}

	/// <summary>
	/// 显示Restart弹框
	/// </summary>
	public void ShowRestartPopup()
	{
		// Needs the Animator found in Start; otherwise anim is null and this throws.
		anim.SetTrigger("in");
	}

	/// <summary>
	/// 防止在Restart Animation未播完时上级结束引致出现KeyNotFound的错误，需要在该View结束后才调用
	/// </summary>
	void OnAfterRestartPopupView()
	{
		//Trigger callback of animation ends
		if (onAfterRestartView != null)
		{
			// Runs from an animation event so listeners see the popup fully played.
			onAfterRestartView.Invoke();
		}
	}

}
