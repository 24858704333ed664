/*
 * Drives a forgot-password page. It builds its view from the prefab named in PREFAB_NAME, and Init
 * hands the view a back callback and a confirm callback. Back sends E_ShowLoginPage and then
 * removes the mediator. Confirm forwards the entered string in E_ForgetPassword and leaves the
 * page in place. Hide waits for the view's hide completion before removing the mediator, and the
 * empty interest list means only view callbacks and direct calls make it act.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;


public class ForgetPasswordMediator : Mediator, IMediator
{
	public new const string NAME = "ForgetPasswordMediator";
    public new const string PREFAB_NAME = "ForgetPassword";


    /// <summary>
    /// The base constructor receives NAME, and Facade.RemoveMediator later uses the same constant,
    /// so the registered key and the removal key always match.
    /// </summary>
    public ForgetPasswordMediator() : base(ForgetPasswordMediator.NAME)
    {

    }

    /// <summary>
    /// Casts the base ViewComponent to the concrete view, so CreateView has to build it first; a
    /// component of another type would make the cast throw.
    /// </summary>
    ForgetPasswordView ForgetPasswordView
    {
        get
        {
            return (ForgetPasswordView)ViewComponent;
        }
    }

    
    public override void OnRegist()
    {
        base.OnRegist();
    }

    //----------------------------create&destroy--------------------------------------

    public override void CreateView(Transform root, string prefabName = null)
    {
        // Whatever prefabName the caller passes is ignored, and the view is always built from
        // PREFAB_NAME.
        base.CreateView(root, ForgetPasswordMediator.PREFAB_NAME);
    }
    public override IList<string> ListNotificationInterests()
    {
        // An empty list means the framework routes no notifications to HandleNotification.
        IList<string> notifications = new List<string>();
        return notifications;
    }

    public override void HandleNotification(INotification notification)
    {
        string name = notification.Name;

        switch (name)
        {
        }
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
                "ForgetPasswordMediator::Init", null);
        }
            
        // Init must follow CreateView, because the ForgetPasswordView property reads
        // ViewComponent.
        ForgetPasswordView.Init(OnBack, OnConfirm);
    }

    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "ForgetPasswordMediator::Show", null);
        }

        ForgetPasswordView.Show();
    }

    public void Hide()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "ForgetPasswordMediator::Hide", null);
        }

        // Removal runs inside the view's completion callback, so the mediator stays registered
        // until hiding has finished.
        ForgetPasswordView.Hide(() =>
        {
            Facade.RemoveMediator(ForgetPasswordMediator.NAME);
        });
        
    }

    void OnBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "ForgetPasswordMediator::OnBack", null);
        }

        // The login page is requested first, so the notification goes out while this mediator is
        // still registered; removal comes last.
        SendNotification("E_ShowLoginPage");
        Facade.RemoveMediator(ForgetPasswordMediator.NAME);
    }

    void OnConfirm(string s)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "ForgetPasswordMediator::OnConfirm", null);
        }

        // No check is made here on s; it is passed on exactly as the view supplied it.
        SendNotification("E_ForgetPassword", s);
    }  
}
