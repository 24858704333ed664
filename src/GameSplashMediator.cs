/*
 * Drives the splash screen shown before a game starts. Init uses the training name inside the
 * GameSplashVO to find background prefabs and an icon, instantiates a fresh copy of each
 * background, and hands them to the view. It then chooses the view's close callback: when training
 * progress is present, closing returns to the training page; otherwise closing only asks for the
 * menu bar. Starting the game bundles the splash data, backgrounds, icon, tutorial flag and two
 * timestamps into an EnterGameVO and sends it as E_GoGame, taking the server time from DataProxy.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;

public class GameSplashMediator : Mediator, IMediator
{
	public new const string NAME = "GameSplashMediator";
    public new const string PREFAB_NAME = "GameSplashPage";


    public GameSplashMediator() : base(GameSplashMediator.NAME)
    {

    }

    GameSplashView GameSplashView
    {
        get
        {
            return (GameSplashView)ViewComponent;
        }
    }

    
    public override void OnRegist()
    {
        base.OnRegist();
    }

    //----------------------------create&destroy--------------------------------------

    public override void CreateView(Transform root, string prefabName = null)
    {
        base.CreateView(root, GameSplashMediator.PREFAB_NAME);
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

    public void Init(GameSplashVO vo)
    {
         if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GameSplashMediator::GameSplashMediator", null);
        }

        //-----------Intantiate background and icon-----------
        List<GameObject> backgrounds = PrefabTool.GetBackgrounds(
            vo.gameInfoGroupVO.localTrainingInfo.name);
        // The icon and the backgrounds are looked up by the same localTrainingInfo.name, so vo,
        // gameInfoGroupVO and localTrainingInfo must all be non-null here.
        Sprite icon = PrefabTool.GetIcon(vo.gameInfoGroupVO.localTrainingInfo.name);
        List<GameObject> instantiateBackgrounds = new List<GameObject>();
        // Each prefab is instantiated once, in order; three prefabs give three new scene objects.
        // The view only ever receives these instances, never the prefabs, and an empty prefab list
        // gives it an empty list.
        for (int i = 0; i < backgrounds.Count; i++)
        {
            GameObject backgroundInstance = GameObject.Instantiate(backgrounds[i]);
            instantiateBackgrounds.Add(backgroundInstance);
        }

        // The view must be initialised before RegistEvent, which attaches the callbacks.
        GameSplashView.Init(instantiateBackgrounds, icon, vo);
        // Whether trainingProgress is present decides only where closing leads; the go-game and
        // level-change callbacks are the same in both branches.
        if (vo.trainingProgress != null)
        {
            GameSplashView.RegistEvent(
                OnClickGoGame,
                CloseToTrainingPage,
                OnChangeLevel
            );
        }
        else
        {
            // With no training progress, CloseToGameRoom is used, and it sends only the menu bar
            // request.
            GameSplashView.RegistEvent(
                OnClickGoGame,
                CloseToGameRoom, 
                OnChangeLevel
            );
        }
        
    }

    public void Close()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GameSplashMediator::Close", null);
        }

        GameSplashView.Close();
    }

    public void UpdateServerGameInfo(ServerGameInfo serverGameInfo)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GameSplashMediator::UpdateServerGameInfo", null);
        }

        GameSplashView.UpdateServerGameInfo(serverGameInfo);
    }

    
    void OnClickGoGame(GameSplashVO gameSplashVO, List<GameObject> bg, Sprite icon, bool isTutorial)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GameSplashMediator::OnClickGoGame", null);
        }

        // The proxy is fetched by its registered name. If it is missing or of another type, the as
        // cast gives null, and reading lastServerAccessTime below would then throw.
        DataProxy dataProxy = (Facade.RetrieveProxy("DataProxy") as DataProxy);

        // Both times are captured at the moment of the click: the local time comes from
        // TimeTool.CurrentTimeInTraining and the server time is the proxy's last access time.
        SendNotification("E_GoGame", new EnterGameVO() {
            gameSplashVO = gameSplashVO,
            bg = bg,
            icon = icon,
            isTutorial = isTutorial,
            enterGameLocalTime = TimeTool.CurrentTimeInTraining,
            enterGameServerTime = dataProxy.lastServerAccessTime
        });

        
    }

    void CloseToTrainingPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GameSplashMediator::CloseToTrainingPage", null);
        }

        // The training page is requested before the menu bar is forced visible.
        SendNotification("E_GameSplashToTrainingPage");

        SendNotification("E_ForceShowMenuBar");
    }

    void CloseToGameRoom()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GameSplashMediator::CloseToGameRoom", null);
        }

        // No navigation notification is sent here, only the menu bar request.
        SendNotification("E_ForceShowMenuBar");
    }

    void OnChangeLevel(ChangeGameLevelVO changeLevel)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,
                "GameSplashMediator::OnChangeLevel", null);
        }

        // The ChangeGameLevelVO from the view is forwarded unchanged.
        SendNotification("E_OnChangeLevel", changeLevel);
    }
}
