/*
 * Shows a loading page and holds notifications back until the page has finished leaving. PageOut
 * queues its non-null argument in onPageOutNotification and starts the view's exit. When the view
 * calls OnPageOut, the queued notifications are sent in the order they were added, and then the
 * mediator removes itself. Init must run first, because it passes OnPageOut to the view together
 * with the loading hint.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;

public class LoadingPageMediator : Mediator, IMediator
{
	public new const string NAME = "LoadingPageMediator";
    public new const string PREFAB_NAME = "LoadingPage";
    /// <summary>
    /// Calls to PageOut before the exit finishes each add an entry; calling with A and then B later
    /// sends A and then B. Nothing in this class clears the list, and removal follows the flush.
    /// </summary>
    public List<PureMVC.Interfaces.INotification> onPageOutNotification = new List<PureMVC.Interfaces.INotification>();

    public LoadingPageMediator() : base(LoadingPageMediator.NAME)
    {

    }

    LoadingPageView LoadingPageView
    {
        get
        {
            return (LoadingPageView)ViewComponent;
        }
    }

    
    public override void OnRegist()
    {
        base.OnRegist();
    }

    //----------------------------create&destroy--------------------------------------

    public override void CreateView(Transform root, string prefabName = null)
    {
        // The prefabName argument is ignored in favour of PREFAB_NAME.
        base.CreateView(root, LoadingPageMediator.PREFAB_NAME);
    }
    public override IList<string> ListNotificationInterests()
    {
        IList<string> notifications = new List<string>();
        return notifications;
    }

    public override void HandleNotification(INotification notification)
    {
        string name = notification.Name;
    }


    public override void OnRemove()
    {
        base.OnRemove();
    }

    void RegisterCallback()
    {
    }
    
    public void Init(LoadingHint loadingHint)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LoadingPageMediator::Init", null);
        }

        // OnPageOut is the only point where queued notifications are sent, so it has to reach the
        // view here.
        LoadingPageView.Init(loadingHint, OnPageOut);
    }

    public void PageIn()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LoadingPageMediator::PageIn", null);
        }

        LoadingPageView.PageIn();
    }

    public void PageOut(PureMVC.Interfaces.INotification notification)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LoadingPageMediator::PageOut", null);
        }

        // A null notification still starts the exit but adds nothing to send.
        if (notification != null)
        {
            onPageOutNotification.Add(notification);
        }

        LoadingPageView.PageOut();
    }

    void OnPageOut()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LoadingPageMediator::OnPageOut", null);
        }

        // The notifications go out in the order they were queued, while this mediator is still
        // registered.
        for (int i = 0; i < onPageOutNotification.Count; i++)
        {
            SendNotification(onPageOutNotification[i]);
        }
        // Removal comes after every queued notification has been sent.
        Facade.RemoveMediator(LoadingPageMediator.NAME);
    }
}
