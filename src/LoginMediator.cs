/*
 * Drives the login page: it builds the LoginPage prefab view, hands the view seven callbacks in
 * Init, and turns each user action into a PureMVC notification. Every view call goes through a
 * cast of ViewComponent, so Init must run after the view component exists. The mediator subscribes
 * to no notifications, so outside code steers it only by calling PageReset, Show,
 * SetUserNameAndPassword or Close directly. OnBack, OnOldLogin and Close each take the mediator
 * out of the facade by its NAME.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class LoginMediator : Mediator, IMediator
{
    public new const string NAME = "LoginMediator";
    public const string PREFAB_NAME = "LoginPage";
    //------------------------------------------------------------------------------------

    public LoginMediator() : base(NAME) { }

    /// <summary>
    /// Casts ViewComponent on every access. Before a view component is set this yields null and any
    /// call through it throws; a view of another type throws InvalidCastException.
    /// </summary>
    private LoginPageView LoginPageView { get { return (LoginPageView)ViewComponent; } }

    public override void OnRegist()
    {
        base.OnRegist();
    }

    public override void CreateView(Transform root, string prefabName = null)
    {
        // Any prefabName a caller passes is ignored; the view is always built from PREFAB_NAME.
        base.CreateView(root, PREFAB_NAME);
    }

    public override IList<string> ListNotificationInterests()
    {
        // The list is empty, so the facade registers no observers for this mediator and
        // HandleNotification is never reached through notifications.
        IList<string> notificationList = new List<string>()
        {
        };

        return notificationList;
    }

    public override void HandleNotification(INotification notification)
    {
    }

    public override void OnRemove()
    {
        base.OnRemove();
    }

    private void RegisterCallback()
    {
    }

    //----------------------------------------------

    public void Init()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::Init");

        // The argument order must match the view's Init signature, with the username/password
        // callback first.
        LoginPageView.Init(OnLogin, OnForgotPassword, OnBack, OnFBLogin, OnQRLogin, OnRegister, OnOldLogin);
    }

    private void OnRegister()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::OnRegister");

        SendNotification(NotiConst.E_ShowRegisterPage);
    }

    private void OnBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::OnBack");

        // SendNotification is synchronous, so handlers of E_ShowInitPage run while this mediator
        // is still registered. Removal happens only after they return.
        SendNotification(NotiConst.E_ShowInitPage);
        Facade.RemoveMediator(NAME);
    }

    private void OnQRLogin()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::OnQRLogin");

        SendNotification(NotiConst.E_ShowQRLogin);
    }

    private void OnForgotPassword()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::OnForgotPassword");

        SendNotification(NotiConst.E_ShowForgetPassword);
    }

    private void OnFBLogin()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::OnFBLogin");

        SendNotification(NotiConst.E_LoginPageFBLogin);
    }

    private void OnLogin(string username, string password)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::OnLogin");

        // The username is trimmed and lower-cased, so " User1 " becomes "user1". The password is
        // sent as the string returned by PelraVio.Sec.GetHashString, not as typed. A null username
        // throws here before anything is sent.
        SendNotification(NotiConst.E_LoginPageLogin, new LoginDataVO(username.Trim().ToLower(), PelraVio.Sec.GetHashString(password)));
    }

    private void OnOldLogin()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::OnOldLogin");

        SendNotification(NotiConst.E_ShowOldLoginPage);
        // Same order as OnBack: the notification goes out first, then the mediator is removed.
        Facade.RemoveMediator(NAME);
    }

    //----------------------------------------------

    public void PageReset()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::PageReset");

        LoginPageView.PageReset();
    }

    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::Show");

        LoginPageView.Show();
    }

    public void Close()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::Close");

        // This only unregisters the mediator; any teardown of the view is left to the base
        // OnRemove, which the facade calls during removal.
        Facade.RemoveMediator(NAME);
    }

    public void SetUserNameAndPassword(LoginDataVO loginDataVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "LoginMediator::SetUserNameAndPassword");

        LoginPageView.SetUserNameAndPassword(loginDataVO);
    }
}
