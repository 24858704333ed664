/*
 * Wraps an initial page whose view reports a single close event. Init gives the view OnClosePage.
 * When that fires, the mediator sends E_ShowLoginPage and then removes itself from the facade
 * under NAME. Show only asks the view to display itself, and the mediator listens for no
 * notifications.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;

public class InitPageMediator : Mediator, IMediator
{
	public new const string NAME = "InitPageMediator";
    public new const string PREFAB_NAME = "InitPage";

    public InitPageMediator() : base(InitPageMediator.NAME)
    {

    }

    InitPageView InitPageView
    {
        get
        {
            // The cast depends on CreateView having built the view from the InitPage prefab.
            return (InitPageView)ViewComponent;
        }
    }

    
    public override void OnRegist()
    {
        base.OnRegist();
    }

    //----------------------------create&destroy--------------------------------------

    public override void CreateView(Transform root, string prefabName = null)
    {
        // Any prefabName passed in is ignored in favour of PREFAB_NAME.
        base.CreateView(root, InitPageMediator.PREFAB_NAME);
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

    public void Init()
    {
         if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "InitPageMediator::Init", null);
        }

        // Init must follow CreateView, since InitPageView reads ViewComponent.
        InitPageView.Init(OnClosePage);
    }

    void OnClosePage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "InitPageMediator::OnClosePage", null);
        }

        // The login page is requested while this mediator is still registered, and removal comes
        // last.
        SendNotification("E_ShowLoginPage");
        Facade.RemoveMediator(InitPageMediator.NAME);
    }

    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "InitPageMediator::Show", null);
        }

        InitPageView.Show();
    }
}
