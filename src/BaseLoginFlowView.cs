/*
 * Shared base for the setting and login flow screens. It fades a root CanvasGroup and drives a
 * title Animator on Show and Hide. The back button goes through Hide before calling the onBack
 * callback stored by Init. Input is enabled only after the fade-in ends and is disabled as soon as
 * a hide starts.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Setting和Login兩個Flow通用的Base
/// 搭配View:
///     ScreenView.SettingFlowView
///     ScreenView.LoginFlowView
/// </summary>
public class BaseLoginFlowView : BaseView
{
    public CanvasGroup rootCanvasGroup;
    public Animator titleAnimator;
    public Button btnBack;

    private Action onBack;

    protected override void Awake()
    {
        base.Awake();

        btnBack.onClick.AddListener(OnClickBack);
        // Starts invisible; Show fades it in.
        rootCanvasGroup.alpha = 0;
    }

    public void Init(Action onBack)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "BaseLoginFlowView::Init");
        }

        this.onBack = onBack;
    }

    protected virtual void OnClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "BaseLoginFlowView::OnClickBack");
        }

        SoundManager.instance.PlayOtherButtonClick();
        OnBack();
    }

    protected virtual void OnBack()
    {
        Hide(() =>
        {
            if (onBack != null)
            {
                onBack();
            }
        });
    }

    public virtual void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "BaseLoginFlowView::Show");
        }

        rootCanvasGroup.alpha = 0;
        rootCanvasGroup.DoFade(
            1,
            0.5f
        ).OnComplete(() =>
        {
            rootCanvasGroup.interactable = true;
        });

        // Jumps to the end of TitleOut (normalized time 1), so the "in" trigger plays from the
        // hidden pose.
        titleAnimator.Play("TitleOut", 0, 1);
        titleAnimator.SetTrigger("in");
    }

    public virtual void Hide(Action onComplete = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "BaseLoginFlowView::Hide");
        }

        // Input is blocked before the 0.75 s fade so no click lands mid-hide; onComplete runs only
        // once the fade ends.
        rootCanvasGroup.interactable = false;
        rootCanvasGroup.DoFade(
            0,
            0.75f
        ).OnComplete(() =>
        {
            if (onComplete != null)
            {
                onComplete();
            }
        });

        titleAnimator.SetTrigger("out");
    }

    protected void PlayNormalSound()
    {
        SoundManager.instance.PlayNormalButtonClick();

        // Input stays off for the WaitConst.Wait0783 delay while the click sound plays.
        rootCanvasGroup.interactable = false;
        Wait(WaitConst.Wait0783, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }
}
