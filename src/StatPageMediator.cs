/*
 * Feeds the statistics page. The four setters each forward a StatPageDataGroupVO to the matching
 * view section, two of them along with today's date, and they log first when mediator logging is
 * on. Init gives the view the scroll step manager and the lock callback. LockPage and ActivePage
 * switch the page between its locked and usable states, and a tap on the locked page becomes
 * E_PopUpPurchaseIntroBox, the same notification the record page sends.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class StatPageMediator : Mediator, IMediator
{
    public new const string NAME = "StatPageMediator";
    public const string PREFAB_NAME = "StatPage";

    public StatPageMediator() : base(NAME)
    {
    }

    StatPageView StatPageView => (StatPageView)ViewComponent;

    public override void OnRegist()
    {
        base.OnRegist();
    }
    public override void CreateView(Transform root, string prefabName= null)
    {
        base.CreateView(root, PREFAB_NAME);
    }

    public override IList<string> ListNotificationInterests()
    {
        IList<string> interests = new List<string>();

        return interests;
    }

    public override void HandleNotification(INotification notification)
    {
        string noteName = notification.Name;
        switch (noteName)
        {

        }
    }
    public override void OnRemove()
    {
        base.OnRemove();
    }
    private void RegisterCallback()
    {
    }



    public void Init(ScrollStepManager scrollStepManager)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "StatPageMediator::Init");
        }
        // The ScrollStepManager is handed on to the view, and OnClickLock is the only user
        // callback it receives.
        StatPageView.Init(scrollStepManager, OnClickLock);
    }

    /// <summary>
    /// Each setter forwards the group unchanged; which fields a section reads from it is decided in
    /// StatPageView.
    /// </summary>
    public void SetOverall(
        StatPageDataGroupVO statPageDataGroupVO, DateTime today
    )
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "StatPageMediator::SetOverall");
        }
        StatPageView.SetOverall(statPageDataGroupVO, today);
    }
    public void SetConclustion(StatPageDataGroupVO statPageDataGroupVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "StatPageMediator::SetConclustion");
        }
        StatPageView.SetConclustion(statPageDataGroupVO);
    }
    public void SetProgress(StatPageDataGroupVO statPageDataGroupVO, DateTime today)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "StatPageMediator::SetProgress");
        }
        StatPageView.SetProgress(statPageDataGroupVO, today);
    }
    public void SetCompare(StatPageDataGroupVO statPageDataGroupVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "StatPageMediator::SetCompare");
        }
        StatPageView.SetCompare(statPageDataGroupVO);
    }

    /// <summary>
    /// Public here, unlike on the record page, so it can also be called directly; it sends the
    /// purchase prompt whether or not the page is locked.
    /// </summary>
    public void OnClickLock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "StatPageMediator::OnClickLock");
        }
        SendNotification("E_PopUpPurchaseIntroBox");
    }

    /// <summary>
    /// Only the view's state changes; this mediator keeps no lock flag of its own.
    /// </summary>
    public void LockPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "StatPageMediator::LockPage");
        }
        StatPageView.LockPage();
    }
    public void ActivePage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "StatPageMediator::ActivePage");
        }
        StatPageView.ActivePage();
    }
}
