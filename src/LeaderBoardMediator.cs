/*
 * Shows a leaderboard popup for a list of members and the current player. Init gives both to the
 * view with a back-complete callback and then pops the popup on at once, so callers need no
 * separate PopOn after Init. PopOff starts closing but removes nothing. Only the view's
 * OnBackComplete callback removes the mediator by NAME. SetIcons forwards a downloaded image group
 * to the view.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;

public class LeaderBoardMediator : Mediator, IMediator
{
	/// <summary>
	/// Lookups and removal must use this constant, because its text differs from the class name.
	/// </summary>
	public new const string NAME = "LeaderBroadMediator";
    public new const string PREFAB_NAME = "LeaderBoardPopup";


    public LeaderBoardMediator() : base(LeaderBoardMediator.NAME)
    {

    }

    LeaderBoardView LeaderBroadView
    {
        get
        {
            return (LeaderBoardView)ViewComponent;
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
        base.CreateView(root, LeaderBoardMediator.PREFAB_NAME);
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

    public void Init(
        List<UserBase> members,
        UserBase player)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LeaderBoardMediator::Init", null);
        }

        // The view gets its data and callback before PopOn runs on the next line.
        LeaderBroadView.Init(members, player, OnBackComplete);
        PopOn();
    }

    void RegisterCallback()
    {
    }

    public void PopOn()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LeaderBoardMediator::PopOn", null);
        }

        // Init calls this too, so calling it again after Init repeats the view's PopOn.
        LeaderBroadView.PopOn();
    }

    public void PopOff()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LeaderBoardMediator::PopOff", null);
        }

        // Nothing is removed here; removal happens only in OnBackComplete.
        LeaderBroadView.PopOff();
    }

    //-------callback-------

    void OnBackComplete()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LeaderBoardMediator::OnBackComplete", null);
        }

        // NAME is the same constant passed to the base constructor, so this removes this instance.
        Facade.RemoveMediator(LeaderBoardMediator.NAME);
    }

    public void SetIcons(DownloadImageGroupVO downloadImageGroupVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "LeaderBoardMediator::SetIcons", null);
        }
        // The image group is forwarded unchanged, so icons can arrive after Init has run.
        LeaderBroadView.SetIcons(downloadImageGroupVO);
    }
}
