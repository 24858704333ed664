/*
 * Base for pop-up windows. An animator plays the appear and disappear states, and rootCanvasGroup
 * blocks input during each transition. Close fires the owner's close callback at once. After the
 * Wait0500 delay it runs the caller's callback and then Release, which fires the release callback
 * and destroys the object.
 */
using System;
using UnityEngine;

public class PopUpBaseView : BaseView
{
    public CanvasGroup rootCanvasGroup;
    public Animator animator;


    protected Action<PopUpBaseView> onClose;
    protected Action<PopUpBaseView> onGameObjectRelease;

    #region Public function
    public void Init(Action<PopUpBaseView> onClose, Action<PopUpBaseView> onGameObjectRelease)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpBaseView::Init");

        this.onClose = onClose;
        this.onGameObjectRelease = onGameObjectRelease;
    }

    public virtual void PopOn()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpBaseView::PopOn");

        rootCanvasGroup.interactable = false;
        animator.SetTrigger("popOn");
        Wait(WaitConst.Wait0500, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }
    public virtual void PopOff()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpBaseView::PopOff");

        animator.SetTrigger("popOff");
        rootCanvasGroup.interactable = false;
    }

    public virtual void Close(Action callback = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpBaseView::Close");

        PopOff();

        // The owner is told before the exit delay, so it can drop this view from its open list
        // while the popOff animation still plays.
        onClose?.Invoke(this);
        Wait(WaitConst.Wait0500, () =>
        {
            callback?.Invoke();
            Release();
        });
    }

    public void Release()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "PopUpBaseView::Release");

        // Invoked before Destroy, so the owner can react while the object still exists;
        // PopUpGroupView uses it to open its next queued pop-up.
        onGameObjectRelease?.Invoke(this);
        Destroy(gameObject);
    }

    #endregion
}
