/*
 * Registers under the name BlockingMediator around a BlockingView. It subscribes to no
 * notifications and sends none, and its CreateView always passes a null prefab name to the base,
 * whatever the caller supplies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class BlockingMediator : Mediator, IMediator
{
    new public const string NAME = "BlockingMediator";
    public const string PREFAB_NAME = null;

    public BlockingMediator () : base (NAME)
    {

    }

    private BlockingView BlockingView => (BlockingView)ViewComponent;

    public override void OnRegist ()
    {
        base.OnRegist();
    }

    public override void CreateView(Transform root, string prefabName = null)
    {
        // The argument is ignored and PREFAB_NAME, which is null, is passed instead.
        base.CreateView(root, PREFAB_NAME);
    }

    public override IList<string> ListNotificationInterests ()
    {
        IList<string> list = new List<string> ();

        return list;
    }

    public override void HandleNotification (INotification notification)
    {
        switch (notification.Name)
        {
            default:
                break;
        }
    }

    public override void OnRemove()
    {
        base.OnRemove();
    }

    private void RegisterCallback ()
    {

    }
}
