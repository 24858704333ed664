/*
 * Shows the welcome page from the WelcomePage prefab, passing it the display name, and removes
 * itself when the view reports it is done. It subscribes to no notifications. Init hands the view
 * Close as its callback, and Show is a separate step. Close unregisters this mediator and then
 * sends E_OnClickWelcome.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

#region PageMediator
public class WelcomePageMediator : Mediator, IMediator
{
    public new const string NAME = "WelcomePageMediator";
    public const string PREFAB_NAME = "WelcomePage";

    public WelcomePageMediator() : base(NAME)
    {
        // leave empty
    }

    private WelcomePageView WelcomePageView { get { return (WelcomePageView)ViewComponent; } }

    #region struct function
    public override void OnRegist()
    {
        base.OnRegist();
        // leave empty
    }
    /// <summary>
    /// The prefabName argument is ignored in favour of WelcomePage.
    /// </summary>
    public override void CreateView(Transform root, string prefabName = null)
    {
        base.CreateView(root, PREFAB_NAME);
    }
    public override IList<string> ListNotificationInterests()
    {
        IList<string> notifications = new List<string>();
        return notifications;
    }
    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
        }
    }
    public override void OnRemove()
    {
        base.OnRemove();
    }
    private void RegisterCallback()
    {
        // leave empty
    }
    #endregion

    public void Init(string displayName)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "WelcomePageMediator::Init");
        }
        // Close is both the view's callback and a public method, so either the view or other code
        // can end the page.
        WelcomePageView.Init(displayName, Close);
    }

    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "WelcomePageMediator::Show");
        }
        WelcomePageView.Show();
    }

    /// <summary>
    /// Removal comes before the notification, so listeners of E_OnClickWelcome already find no
    /// mediator registered under this NAME.
    /// </summary>
    public void Close()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "WelcomePageMediator::Close");
        }
        Facade.RemoveMediator(NAME);
        SendNotification(NotiConst.E_OnClickWelcome);
    }
}
#endregion

#region ComponentMediator
#endregion
