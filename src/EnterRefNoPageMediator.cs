/*
 * Runs the page where a RefNo is entered for an OT user. Init binds three view callbacks: the
 * old-user path sends the typed refNo, the new-user path sends a bare notification, and back sends
 * E_BackEnterRefNoPage and then closes. Other code can set the displayed OT user name and toggle
 * the page with Show and Hide, which keep the mediator registered, whereas Close removes it from
 * the facade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class EnterRefNoPageMediator : Mediator, IMediator
{
    new public const string NAME = "EnterRefNoPageMediator";
    public const string PREFAB_NAME = "EnterRefNoPage";

    public EnterRefNoPageMediator () : base (NAME)
    {

    }

    private EnterRefNoPageView EnterRefNoPageView => (EnterRefNoPageView)ViewComponent;

    public override void OnRegist ()
    {
        base.OnRegist();
    }

    public override void CreateView(Transform root, string prefabName = null)
    {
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

    public void Init ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EnterRefNoPageMediator::Init",null);
        }

        EnterRefNoPageView.Init(OnClickOldUser, OnClickNewUser, OnBack);
    }

    public void SetOTUserName (string otUserName)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EnterRefNoPageMediator::SetOTUserName",null);
        }

        EnterRefNoPageView.SetOTUserName(otUserName);
    }

    private void OnBack ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EnterRefNoPageMediator::OnBack",null);
        }

        // The back notification goes out while the mediator is still registered. Close then
        // removes it, so listeners should not call back into this mediator after handling the
        // notification.
        SendNotification("E_BackEnterRefNoPage");
        Close();
    }

    private void OnClickOldUser (string refNo)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EnterRefNoPageMediator::OnClickOldUser",null);
        }

        // refNo is forwarded as typed, with no format or emptiness check here.
        SendNotification("E_OnClickOldUserRefNo", refNo);
    }

    private void OnClickNewUser ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EnterRefNoPageMediator::OnClickNewUser",null);
        }

        SendNotification("E_OnClickNewUserRefNo");
    }

    public void Show ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EnterRefNoPageMediator::Show",null);
        }

        EnterRefNoPageView.Show();
    }

    public void Hide ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EnterRefNoPageMediator::Hide",null);
        }

        EnterRefNoPageView.Hide(null);
    }

    public void Close ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"EnterRefNoPageMediator::Close",null);
        }

        // Removes the mediator by NAME, the same key given to the base constructor. Calling Show,
        // Hide or SetOTUserName after this would act on a mediator that is no longer in the
        // facade.
        Facade.RemoveMediator(NAME);
    }
}
