/*
 * Drives the username login page. Init hands the view three callbacks, and a login submits the
 * same E_LoginPageLogin notification as LoginMediator, with the same treatment of username and
 * password. Going back and going to password recovery both unregister the mediator, but they do it
 * in opposite order relative to their notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public class OldLoginMediator : Mediator, IMediator
{
    public new const string NAME = "OldLoginMediator";
    public const string PREFAB_NAME = "UsernameLoginPage";
    //------------------------------------------------------------------------------------
    public OldLoginMediator() : base(NAME) { }

    private OldLoginView OldLoginView { get { return (OldLoginView)ViewComponent; } }

    public override void OnRegist()
    {
        base.OnRegist();
    }

    public override void CreateView(Transform root, string prefabName = null)
    {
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

    public void Init()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "OldLoginMediator::Init");

        // The arguments must follow the view's Init order: login, forgot password, back.
        OldLoginView.Init(OnLogin, OnForgotPassword, OnBack);
    }

    private void OnBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "OldLoginMediator::OnBack");

        // The notification is sent while this mediator is still registered; removal follows once
        // its handlers return.
        SendNotification(NotiConst.E_ShowLoginPage);
        Facade.RemoveMediator(NAME);
    }

    private void OnLogin(string username, string password)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "OldLoginMediator::OnLogin");

        // Identical to LoginMediator.OnLogin: a trimmed, lower-cased username and the
        // GetHashString result. Both pages therefore produce the same LoginDataVO for the same
        // input.
        SendNotification(NotiConst.E_LoginPageLogin, new LoginDataVO(username.Trim().ToLower(), PelraVio.Sec.GetHashString(password)));
    }

    private void OnForgotPassword()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "OldLoginMediator::OnForgotPassword");

        // Here removal comes first, so handlers of E_ShowForgetPassword run with this mediator
        // already gone from the facade. LoginMediator sends the same notification but stays
        // registered.
        Facade.RemoveMediator(NAME);
        SendNotification(NotiConst.E_ShowForgetPassword);
    }

    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "OldLoginMediator::Show");

        OldLoginView.Show();
    }

    public void Close()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
            Debugger.Log(Debugger.LogType.Mediator, "OldLoginMediator::Close");

        Facade.RemoveMediator(NAME);
    }
}
