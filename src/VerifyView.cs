/*
 * Hosts a VerifyComponent and wraps its callbacks. Back, resend and confirm gain button sounds,
 * while remove and error popups pass straight through. Confirm forwards the entry with the
 * component's verifyLoginType and then closes the view by the same path as back. In and Out
 * animate the panel, Out hides the canvas group after a delay that In cancels, and Close hides it
 * at once.
 */
using System;
using PelraVio;
using UnityEngine;
using UnityEngine.UI;

public class VerifyView : BaseView
{
    public CanvasGroup rootCanvasGroup;
    public Animator animator;
    public VerifyComponent verifyComponent;
    private Action onBack;
    private Action<VerifyingLogin> onClickResend;
    private Action<VerifyingLogin> onClickRemove;
    private Action<VerifyingLogin, string, PublicEnum.VerifyLoginType> onClickConfirm;

    private Coroutine coCanvasGroupAlpha;

    public void Init(Action onBack, Action<VerifyingLogin> onClickResend, Action<VerifyingLogin> onClickRemove, Action<PopUpVO> onPopUpError, Action<VerifyingLogin, string, PublicEnum.VerifyLoginType> onClickConfirm)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "VerifyView::Init");
        }

        this.onBack = onBack;
        this.onClickResend = onClickResend;
        this.onClickRemove = onClickRemove;
        this.onClickConfirm = onClickConfirm;

        // Because the caller's onClickRemove is passed directly, removal plays no sound and does
        // not close the view.
        verifyComponent.Init(OnClickBack, OnClickResend, onClickRemove, onPopUpError, OnClickConfirm);
    }

    public void SetVerifyLogin(VerifyingLogin verifyingLogin, PublicEnum.VerifyLoginType verifyLoginType)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "VerifyView::SetVerifyLogin");
        }

        verifyComponent.SetVerifyLogin(verifyingLogin, verifyLoginType);
    }

    public void Open()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "VerifyView::Open");
        }

        In();
    }

    public void Close()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "VerifyView::Close");
        }

        rootCanvasGroup.alpha = 0;
        // Jumps the Out state to its end (normalized time 1), so the panel is hidden without
        // animating.
        animator.Play("Out", 0, 1);
    }

    public void In()
    {
        // Cancels a pending hide from Out so it cannot blank the panel after it reopens.
        CheckCoroutineCanvasGroupAlpha();

        rootCanvasGroup.alpha = 1;
        animator.SetTrigger("in");
    }

    public void Out()
    {
        animator.SetTrigger("out");
        
        CheckCoroutineCanvasGroupAlpha();
        // Keeping the coroutine lets In stop this delayed hide.
        this.coCanvasGroupAlpha = Wait(WaitConst.Wait1000, () =>
        {
            rootCanvasGroup.alpha = 0;
            this.coCanvasGroupAlpha = null;
        });
    }

    private void CheckCoroutineCanvasGroupAlpha()
    {
        if (this.coCanvasGroupAlpha != null)
        {
            StopCoroutine(this.coCanvasGroupAlpha);
            this.coCanvasGroupAlpha = null;
        }
    }

    private void OnClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "VerifyView::OnClickBack");
        }

        PlayOtherButtonSound();
        OnBack();
    }

    private void OnBack()
    {
        // Without an onBack callback the view stays open.
        if (onBack != null)
        {
            Out();
            onBack();
        }
    }

    private void OnClickConfirm(VerifyingLogin verifyingLogin, string inputValue)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "VerifyView::OnClickConfirm");
        }

        PlayNormalButtonSound();

        if (onClickConfirm != null)
        {
            onClickConfirm(verifyingLogin, inputValue, verifyComponent.verifyLoginType);
        }

        // Runs after the confirm callback, so the view closes whether or not that callback was
        // set.
        OnBack();
    }

    private void OnClickResend(VerifyingLogin verifyingLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "VerifyView::OnClickResend");
        }

        PlayNormalButtonSound();

        if (onClickResend != null)
        {
            onClickResend(verifyingLogin);
        }
    }

    private void PlayOtherButtonSound()
    {
        SoundManager.instance.PlayOtherButtonClick();
    }

    private void PlayNormalButtonSound()
    {
        SoundManager.instance.PlayNormalButtonClick();
    }
}
