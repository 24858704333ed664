/*
 * Adds an Animator to the base login-flow view. Show runs the base show and then fires "idle",
 * while Hide starts the base hide with its callback and then fires "out", so both run together.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ResetOverView : BaseLoginFlowView
{
    public Animator middleAnimator;

    public override void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "ResetOverView::Show");

        base.Show();

        middleAnimator.SetTrigger("idle");
    }

    public override void Hide(Action onComplete)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "ResetOverView::Hide");

        base.Hide(onComplete);

        middleAnimator.SetTrigger("out");

    }
}
