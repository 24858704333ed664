/*
 * Plays the logo animation. The view is built from the LogoAnimation prefab, and StartAnimation
 * hands the view a completion callback. When that callback fires, the mediator broadcasts
 * E_OnLogoAnimationEnd through the facade. It lists no notification interests, and
 * HandleNotification does nothing for any name.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class LogoMediator : Mediator, IMediator
{
    public new const string NAME = "LogoMediator";
    public const string PREFAB_NAME = "LogoAnimation";
    //------------------------------------------------------------------------------------

    public LogoMediator() : base(NAME) { }

    private LogoView LogoView { get { return (LogoView)ViewComponent; } }

    public override void OnRegist()
    {
        base.OnRegist();
    }

    public override void CreateView(Transform root, string prefabName = null)
    {
        // Any prefabName passed in is ignored in favour of PREFAB_NAME.
        base.CreateView(root, PREFAB_NAME);
    }

    public override IList<string> ListNotificationInterests()
    {
        IList<string> notificationList = new List<string>()
        {
        };

        return notificationList;
    }

    public override void HandleNotification(INotification notification)
    {
        string notificationName = notification.Name;
        switch (notificationName)
        {
            default:
                break;
        }
    }

    public override void OnRemove()
    {
        base.OnRemove();
    }

    private void RegisterCallback()
    {
    }

    public void StartAnimation()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LogoMediator::StartAnimation");

        LogoView.StartAnimation(OnAnimationComplete);
    }

    private void OnAnimationComplete()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LogoMediator::StartAnimation");

        // This goes through Facade.SendNotification rather than the mediator's own
        // SendNotification, and the notification carries no body.
        Facade.SendNotification(NotiConst.E_OnLogoAnimationEnd);
    }
}
