/*
 * Shows the page that follows a finished password reset. Its only user action is going back, which
 * removes this mediator and requests the login page. Init hands the view that single callback.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class ResetOverMediator : Mediator, IMediator
{
    public new const string NAME = "ResetOverMediator";
    public const string PREFAB_NAME = "ResetOver";

    public ResetOverMediator() : base(NAME)
    {
    }

    ResetOverView ResetOverView => (ResetOverView)ViewComponent;

    public override void OnRegist()
    {
        base.OnRegist();
    }
    /// <summary>
    /// The prefab is fixed by PREFAB_NAME; any name a caller passes is dropped.
    /// </summary>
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
    public void Init()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "ResetOverMediator::Init");
        }
        ResetOverView.Init(OnBack);
    }

    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "ResetOverMediator::Show");
        }
        ResetOverView.Show();
    }



    void OnBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "ResetOverMediator::OnBack");
        }
        // Removal comes first, so this mediator is already gone by the time E_ShowLoginPage is
        // handled.
        Facade.RemoveMediator(ResetOverMediator.NAME);
        SendNotification("E_ShowLoginPage");
    }
}
