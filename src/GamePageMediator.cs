/*
 * Connects a games page view to the rest of the program in both directions. Init passes the view a
 * ScrollStepManager and three callbacks, each of which turns a user action into a notification: a
 * scope tab index becomes E_OnClickChangeScopeTab, edited favourites become E_OnClickFavourite,
 * and a chosen game group becomes E_OnClickGameButton. In the other direction, ChangeScope,
 * PageActive, UpdateServerGameInfo and ForceUploadNonUploadData pass their data straight down to
 * the view. No method here removes the mediator, and it subscribes to no notifications.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;

public class GamePageMediator : Mediator, IMediator
{
	public new const string NAME = "GamePageMediator";
    public new const string PREFAB_NAME = "GamesPage";



    /// <summary>
    /// NAME is the key under which the facade stores this instance.
    /// </summary>
    public GamePageMediator() : base(GamePageMediator.NAME)
    {

    }

    /// <summary>
    /// The cast assumes CreateView has already built the view from the GamesPage prefab.
    /// </summary>
    GamePageView GamePageView
    {
        get
        {
            return (GamePageView)ViewComponent;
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
        base.CreateView(root, GamePageMediator.PREFAB_NAME);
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

    /// <summary>
    /// Init must follow CreateView. The three method references are how the view reports user
    /// actions back to this mediator.
    /// </summary>
    public void Init(ScrollStepManager scrollStepManager)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GamePageMediator::Init", null);
        }

        GamePageView.Init(
            scrollStepManager,
            OnClickChangeScope,
            OnEditedStableFavourite,
            OnClickGameButton
            );
    }

     void OnClickChangeScope(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GamePageMediator::OnClickChangeScope", null);
        }
        
        // The index travels as a boxed int in the notification body, so receivers must cast it
        // back to int.
        SendNotification("E_OnClickChangeScopeTab", index);
    }

    void OnEditedStableFavourite(Dictionary<string, object> favouriteGame)
    {
         if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GamePageMediator::OnEditedStableFavourite", null);
        }

        // The dictionary is passed on as the same reference the view handed over.
        SendNotification("E_OnClickFavourite", favouriteGame);
    }

    void OnClickGameButton(GameInfoGroupVO gameInfoGroupVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GamePageMediator::OnClickGameButton", null);
        }
        
        // The selected GameInfoGroupVO becomes the body of E_OnClickGameButton.
        SendNotification("E_OnClickGameButton", gameInfoGroupVO);
    }

    /// <summary>
    /// Both values go to the view unchanged, and this mediator keeps no scope state of its own.
    /// </summary>
    public void ChangeScope(int index,bool isProUser)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GamePageMediator::ChangeScope", null);
        }

        GamePageView.ChangeScope(index,isProUser);
    }

    public void ForceUploadNonUploadData()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GamePageMediator::ForceUploadNonUploadData", null);
        }

        // The view does all the uploading work; this mediator adds only the optional log line.
        GamePageView.ForceUploadNonUploadData();
    }

    public void PageActive(GameInfoGroupVO[] gameInfoGroupVOs,bool isProUser)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GamePageMediator::PageActive", null);
        }

        // The array and the pro flag are forwarded as given, with no filtering done here.
        GamePageView.PageActive(gameInfoGroupVOs,isProUser);
    }

    public void UpdateServerGameInfo(ServerGameInfo serverGameInfo)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GamePageMediator::UpdateServerGameInfo", null);
        }

        // Server data reaches the view only through this call, because the mediator has no
        // notification interests.
        GamePageView.UpdateServerGameInfo(serverGameInfo);
    }
}
