/*
 * Runs an account-linking page. Init wires four view buttons to notifications: email and mobile
 * request their link pages, the connect button sends E_ConnectFBInLinkPage, and back logs out,
 * requests the login page and removes this mediator. Data flows the other way through SetData,
 * SetVerifyingLogin and ResetVerifyLogin, which forward member and verification state to the view
 * unchanged. Show displays the view, and no notifications are subscribed.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;

public class LinkPageMediator : Mediator, IMediator
{
	public new const string NAME = "LinkPageMediator";
    public new const string PREFAB_NAME = "LinkPage";


    public LinkPageMediator() : base(LinkPageMediator.NAME)
    {

    }

    LinkPageView LinkPageView
    {
        get
        {
            return (LinkPageView)ViewComponent;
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
        base.CreateView(root, LinkPageMediator.PREFAB_NAME);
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
                "LinkPageMediator::Init", null);
        }

        // All four callbacks are parameterless methods. If the view's parameters share one
        // delegate type, a swapped order would still compile but wire the wrong buttons.
        LinkPageView.Init(OnClickBack, OnClickEmail, OnClickMobile, OnClickConnectFB);
    }

    /// <summary>
    /// verifyingLogins defaults to null, so a call with only a member passes null on to the view.
    /// </summary>
    public void SetData(Member member, VerifyingLogin[] verifyingLogins = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkPageMediator::SetData", null);
        }

        LinkPageView.SetData(member, verifyingLogins);
    }

    public void SetVerifyingLogin(VerifyingLogin verifyingLogin, bool isVerified)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkPageMediator::SetVerifyingLogin", null);
        }

        // The login and its verified flag are forwarded together, and the mediator stores neither.
        LinkPageView.SetVerifyingLogin(verifyingLogin, isVerified);
    }

    public void ResetVerifyLogin(string by)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkPageMediator::ResetVerifyLogin", null);
        }

        // by is passed to the view exactly as given.
        LinkPageView.ResetVerifyLogin(by);
    }

    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkPageMediator::Show", null);
        }

        LinkPageView.Show();
    }

    void OnClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
            "LinkPageMediator::OnClickBack", null);
        }

        // 返回登出
        SendNotification("E_DataResetLogout");
        // The logout is sent before the login page request, and removal comes last, so both
        // notifications go out while the mediator is still registered.
        SendNotification("E_ShowLoginPage");
        Facade.RemoveMediator(LinkPageMediator.NAME);
    }
    
    void OnClickEmail()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkPageMediator::OnClickEmail", null);
        }

        // Only a navigation request is sent, and this page stays registered.
        SendNotification("E_ShowLinkEmailPage");
    }

    void OnClickMobile()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkPageMediator::OnClickMobile", null);
        }

        // As with email, the link page is not removed here.
        SendNotification("E_ShowLinkPhonePage");
    }
    void OnClickConnectFB()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LinkPageMediator::OnClickConnectFB", null);
        }

        // The connect request carries no body.
        SendNotification("E_ConnectFBInLinkPage");
    }
}
