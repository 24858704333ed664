/*
 * Base settings panel: Awake wires the back button and Init stores its handler. Open, Close and
 * Out show or hide the panel through the CanvasGroup alpha and Animator.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SettingBaseView : BaseView
{
	public CanvasGroup rootCanvasGroup;
	public Animator animator;
	public Button backButton;
	private Action onClickBack;

	protected override void Awake()
	{
		backButton.onClick.AddListener(OnClickBack);
	}

	public virtual void Init(Action onClickBack)
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingBaseView::Init");

		this.onClickBack = onClickBack;
	}

	public virtual void Open()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingBaseView::Open");

		In();
	}

	public virtual void Close()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingBaseView::Close");

		// Skips the animation by jumping "Out" to normalized time 1 and hiding at once; Out
		// instead waits WaitConst.Wait1000 before zeroing alpha.
		animator.Play("Out", 0, 1);
		rootCanvasGroup.alpha = 0;
	}

	protected virtual void In()
	{
		rootCanvasGroup.alpha = 1;
		animator.SetTrigger("in");
	}

	protected virtual void Out()
	{
		animator.SetTrigger("out");
		Wait(WaitConst.Wait1000, () =>
		{
			rootCanvasGroup.alpha = 0;
		});
	}

	protected virtual void OnClickBack()
	{
		if (Debugger.IsShowLog(Debugger.LogType.View)) Debugger.Log(Debugger.LogType.View, "SettingBaseView::OnClickBack");

		// Out starts before the callback runs, so the handler executes while the out animation is
		// under way.
		Out();
		if (onClickBack != null)
		{
			onClickBack();
		}
	}
}
