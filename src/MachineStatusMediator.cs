/*
 * Builds the MachineStatus prefab view and registers it under the name MachineStatusMediator, and
 * does nothing more. It lists no notification interests, HandleNotification ignores every name,
 * and no public method reaches the view.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class MachineStatusMediator : Mediator, IMediator
{
    public new const string NAME = "MachineStatusMediator";
    public const string PREFAB_NAME = "MachineStatus";
    //------------------------------------------------------------------------------------

    public MachineStatusMediator() : base(NAME) { }

    /// <summary>
    /// A cast of ViewComponent; nothing in this class reads it.
    /// </summary>
    private MachineStatusView MachineStatusView { get { return (MachineStatusView)ViewComponent; } }

    public override void OnRegist()
    {
        base.OnRegist();
    }

    public override void CreateView(Transform root, string prefabName = null)
    {
        // Whatever prefabName is passed, PREFAB_NAME is used.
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
