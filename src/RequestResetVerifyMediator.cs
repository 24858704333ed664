/*
 * Handles the verification step of a password reset. Init gives the view three callbacks plus the
 * login being verified, and those callbacks turn back, resend and verify taps into notifications.
 * Callers update the shown login through SetVerifyingLogin or VerifyingLoginUpdate, and show or
 * hide the page. There are two exits: Hide lets the view finish before the mediator is removed,
 * while OnBack removes it at once and asks for the login page.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class RequestResetVerifyMediator : Mediator, IMediator
{
    public new const string NAME = "RequestResetVerifyMediator";
    public const string PREFAB_NAME = "VerifyPage";

    public RequestResetVerifyMediator() : base(NAME)
    {
    }

    RequestResetVerifyView RequestResetVerifyView => (RequestResetVerifyView)ViewComponent;

    public override void OnRegist()
    {
        base.OnRegist();
    }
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
    public void Init(VerifyingLogin verifyData)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RequestResetVerifyMediator::Init");
        }
        // OnBack comes before the two handlers and the login data goes last; this order must match
        // RequestResetVerifyView.Init.
        RequestResetVerifyView.Init(OnBack ,OnClickResend, OnClickVerify, verifyData);
    }

    public void SetVerifyingLogin(VerifyingLogin verifyingLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RequestResetVerifyMediator::SetVerifyingLogin");
        }
        // Kept apart from VerifyingLoginUpdate because the two call different view methods; what
        // each changes on screen is decided in the view.
        RequestResetVerifyView.SetVerifyingLogin(verifyingLogin);
    }
    public void VerifyingLoginUpdate(VerifyingLogin verifyLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RequestResetVerifyMediator::VerifyingLoginUpdate");
        }
        RequestResetVerifyView.VerifyingLoginUpdate(verifyLogin);
    }


    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RequestResetVerifyMediator::Show");
        }
        RequestResetVerifyView.Show();
    }
    public void Hide()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RequestResetVerifyMediator::Hide");
        }
        // Removal is deferred to the callback, so the mediator stays registered while the view
        // hides.
        RequestResetVerifyView.Hide(()=> {
            Facade.RemoveMediator(RequestResetVerifyMediator.NAME);
        });
    }


    void OnBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RequestResetVerifyMediator::OnBack");
        }
        // Removed immediately, without the view's hide step, and before E_ShowLoginPage goes out.
        Facade.RemoveMediator(RequestResetVerifyMediator.NAME);
        SendNotification("E_ShowLoginPage");
    }
    void OnClickResend(VerifyingLogin verifyLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RequestResetVerifyMediator::OnClickResend");
        }
        SendNotification("E_ResendRequestResetVerify", verifyLogin);
    }
    /// <summary>
    /// The view passes the login and code separately. They are packed here into a
    /// VerifyingLoginAndCode so the E_VerifyRequestResetVerify handler receives one body, the same
    /// shape the register page sends with E_RegisterVerify.
    /// </summary>
    void OnClickVerify(VerifyingLogin verifyLogin, string s)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RequestResetVerifyMediator::OnClickVerify");
        }
        SendNotification("E_VerifyRequestResetVerify", new VerifyingLoginAndCode()
        {
            verifyingLogin = verifyLogin,
            verifyCode = s
        });
    }
}
