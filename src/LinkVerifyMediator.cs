/*
 * Handles a page for verifying an email address or a phone number while linking an account. Init
 * gives the view five callbacks. Back returns via E_LinkingPage and removes the mediator; resend
 * and remove forward the given VerifyingLogin; errors are raised through the shared message box.
 * Confirm chooses among three notifications based on whether a VerifyingLogin is present and on
 * the login type. SetVerifyLogin tells the view which pending login and which type it is handling.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;

public class LinkVerifyMediator : Mediator, IMediator
{
	public new const string NAME = "LinkVerifyMediator";
    public new const string PREFAB_NAME = "LinkEmailPhonePage";


    public LinkVerifyMediator() : base(LinkVerifyMediator.NAME)
    {

    }

    LinkVerifyView LinkVerifyView
    {
        get
        {
            return (LinkVerifyView)ViewComponent;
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
        base.CreateView(root, LinkVerifyMediator.PREFAB_NAME);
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
                "LinkVerifyMediator::Init", null);
        }

        // Init must follow CreateView, and the five callbacks must stay in the order the view's
        // Init expects.
        LinkVerifyView.Init(OnBack, OnClickResend, OnClickRemove, OnPopUpError, OnClickConfirm);
    }

    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkVerifyMediator::Show", null);
        }

        LinkVerifyView.Show();
    }

    public void SetVerifyLogin(VerifyingLogin verifyingLogin, PublicEnum.VerifyLoginType verifyLoginType)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkVerifyMediator::SetVerifyLogin", null);
        }

        // The mediator keeps no copy of these values; the view passes the login back through its
        // callbacks.
        LinkVerifyView.SetVerifyLogin(verifyingLogin, verifyLoginType);
    }

    void OnBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkVerifyMediator::OnBack", null);
        }

        // The linking page is requested while this mediator is still registered, and removal
        // follows.
        SendNotification("E_LinkingPage");
        Facade.RemoveMediator(LinkVerifyMediator.NAME);
    }

    void OnClickResend(VerifyingLogin verifyingLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkVerifyMediator::OnClickResend", null);
        }

        // The resend request names the pending login, so the receiver knows which address or
        // number to use.
        SendNotification("E_ResendVerfityInLinkPage", verifyingLogin);
    }

    void OnClickRemove(VerifyingLogin verifyingLogin)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkVerifyMediator::OnClickRemove", null);
        }

        SendNotification("E_RemoveVerfityInLinkPage", verifyingLogin);
    }

    void OnPopUpError(PopUpVO popUpVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
            "LinkVerifyMediator::OnPopUpError", null);
        }

        // Errors are not shown here; the PopUpVO goes to whatever handles E_PopUpMessageBox.
        SendNotification("E_PopUpMessageBox", popUpVO);
    }

    void OnClickConfirm(VerifyingLogin verifyingLogin, string inputValue, 
        PublicEnum.VerifyLoginType verifyLoginType)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkVerifyMediator::OnClickConfirm", null);
        }

        // If a VerifyingLogin is present, inputValue is stored as its verifyCode and the two are
        // sent together. If none is present, inputValue is sent alone and verifyLoginType picks
        // the notification.
        if(verifyingLogin != null)
        {
            // The wrapper pairs the login with the typed code so that a single notification body
            // carries both.
            VerifyingLoginAndCode verifyingLoginAndCode = new VerifyingLoginAndCode();
            verifyingLoginAndCode.verifyingLogin = verifyingLogin;
            verifyingLoginAndCode.verifyCode = inputValue;

            SendNotification("E_VerfityCodeConfirmInLinkPage",
               verifyingLoginAndCode);
        }
        else
        {
            // Any type other than phone takes the email branch. For example, phone with input
            // sends E_PhoneVerfityConfirmInLinkPage, and every other value sends
            // E_EmailVerfityConfirmInLinkPage.
            if (verifyLoginType == PublicEnum.VerifyLoginType.phone)
            {
                SendNotification("E_PhoneVerfityConfirmInLinkPage", inputValue);
            }
            else
            {
                SendNotification("E_EmailVerfityConfirmInLinkPage", inputValue);
            }
        }
    }
}
