/*
 * Manages the new-password form at the end of a reset. Init passes the verified login and two
 * callbacks to the view, and confirming sends that login plus both typed passwords as
 * E_OnClickConfirmResetPassword. Hide removes the mediator once the view calls back, while OnBack
 * removes it at once and returns to the login page.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class ResetPasswordMediator : Mediator, IMediator
{
    public new const string NAME = "ResetPasswordMediator";
    public const string PREFAB_NAME = "ResetPassword";

    public ResetPasswordMediator() : base(NAME)
    {
    }

    ResetPasswordView ResetPasswordView => (ResetPasswordView)ViewComponent;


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
    public void Init(VerifyingLogin verifyLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::Init");
        }
        // The view receives the login first, then the back and confirm handlers, in that
        // positional order.
        ResetPasswordView.Init(verifyLogin, OnBack, OnClickConfirm);
    }

    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::Show");
        }
        ResetPasswordView.Show();
    }
    public void Hide()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::Hide");
        }
        // Removal waits for the view's hide callback, so the mediator stays registered until the
        // view invokes it.
        ResetPasswordView.Hide(() => {
            Facade.RemoveMediator(ResetPasswordMediator.NAME);
        });
    }
    void OnBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::OnBack");
        }
        // Unlike Hide, this skips the view's hide step, and the removal happens before the login
        // page is requested.
        Facade.RemoveMediator(ResetPasswordMediator.NAME);
        SendNotification("E_ShowLoginPage");
    }



    /// <summary>
    /// The password and its confirmation are not compared here. Both travel unchanged in a
    /// PasswordVO inside VerifyingLoginAndPassword, so any match check has to happen in the view
    /// before this call or in whatever handles E_OnClickConfirmResetPassword.
    /// </summary>
    void OnClickConfirm(VerifyingLogin verifyLogin, string password, string confirmPassword)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "RecordPageMediator::OnClickConfirm");
        }
        SendNotification("E_OnClickConfirmResetPassword", new VerifyingLoginAndPassword()
        {
            passwordVO = new PasswordVO()
            {
                password = password,
                confirmPassword = confirmPassword
            },
            verifyingLogin = verifyLogin
        });
    }
}
