/*
 * Creates the MiniLoading prefab view and registers it under MiniLoadingMediator. No method here
 * acts on the view and no notifications are subscribed, so this class adds nothing beyond building
 * the view and keeping it in the facade under its NAME.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class MiniLoadingMediator : Mediator, IMediator
{
    public new const string NAME = "MiniLoadingMediator";
    public const string PREFAB_NAME = "MiniLoading";
    //------------------------------------------------------------------------------------

    public MiniLoadingMediator() : base(NAME) { }

    private MiniLoadingView MiniLoadingView { get { return (MiniLoadingView)ViewComponent; } }

    public override void OnRegist()
    {
        base.OnRegist();
    }

    public override void CreateView(Transform root, string prefabName = null)
    {
        // The prefabName argument is ignored; PREFAB_NAME is always used.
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
}
