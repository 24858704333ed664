/*
 * Builds the main page after login or after a game. It makes sure the page group and menu bar
 * mediators exist, works out the daily reset time and records how the page was reached. It then
 * creates one page mediator per menu button and jumps to the first page to show. Which buttons
 * exist and the default page come from UICreateData, chosen by whether the user is an OT member.
 * Mediators are looked up by name in the facade, so each is registered once and reused on later
 * runs, while the page group view is created on every run.
 */
using UnityEngine;
using System;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class MainPageCommand : SimpleCommand 
{
	/**
	 * @see puremvc.as.interfaces.ICommand#execute()
	 */
	public override void Execute( INotification note )
	{
        // Registered before anything else, so the later RetrieveMediator cast finds it.
        if (!Facade.HasMediator("PageGroupMediator"))
        {
            Facade.RegisterMediator(new PageGroupMediator());
        }

        DataProxy proxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        proxy.hasEnterTrainingPage = false;
        bool isOTMember = proxy.IsOTMember;

        UICreateData uiCreateData = UICreateData.CreateUICreateData(isOTMember);

        MenuBarMediator menuBarMediator;

        // The menu bar is created and given its buttons only the first time; later runs keep the
        // existing bar and just replay its in-animation.
        if (!Facade.HasMediator("MenuBarMediator"))
        {
            menuBarMediator = new MenuBarMediator();
            Facade.RegisterMediator(menuBarMediator);
            menuBarMediator.CreateView(UIRoot.ScreenMid);
            menuBarMediator.Init(uiCreateData.menuBarButtonTypes);
        }else
        {
            menuBarMediator = Facade.RetrieveMediator("MenuBarMediator") as MenuBarMediator;
        }
        menuBarMediator.PlayInAnimation();
        SendNotification("E_ShowMachineStatus");

        PageGroupMediator pageGroupMediator = (PageGroupMediator)Facade.RetrieveMediator("PageGroupMediator");
        pageGroupMediator.CreateView(UIRoot.ScreenDeafult);


        // Stays null when UICreateData has no daily update. Otherwise it is the current training
        // time plus the time left until the midnight after the last access; for example, a last
        // access at 22:30 adds 1 h 30 min. The server access time is used over the local one when
        // present.
        DateTime? todayOutOfQuestionCountStartDateTime = null;
        if (uiCreateData.hasDailyUpdate)
        {
            if (proxy.lastServerAccessTime.HasValue)
            {
                todayOutOfQuestionCountStartDateTime = TimeTool.CurrentTimeInTraining.Add(proxy.lastServerAccessTime.Value.Date.AddDays(1).Subtract(proxy.lastServerAccessTime.Value));
            }
            else
            {
                todayOutOfQuestionCountStartDateTime = TimeTool.CurrentTimeInTraining.Add(proxy.lastLocalAccessTime.Value.Date.AddDays(1).Subtract(proxy.lastLocalAccessTime.Value));
            }
        }
        SendNotification("E_ShowUserInfo");
        // Each entry notification sets enterTrainingPageMode, and only the login path also runs
        // the post-login hook and applies the stored notification setting. A name matching none of
        // these leaves the previous mode in place.
        if (note.Name == "E_LoginToMainPage"){//EnterTrainingPageMode.E_LoginToMainPage
            proxy.OnLoginToMainPageAfterCloseLoadingPage();
            NotificationService.instance.SetNotificationSetting(proxy.GetNotificationSetting());
            proxy.enterTrainingPageMode = PublicEnum.EnterTrainingPageMode.E_LoginToMainPage;
        }
        else if (note.Name == "E_ExitGameToMainPage"){//EnterTrainingPageMode.E_ExitGameToMainPage
            proxy.enterTrainingPageMode = PublicEnum.EnterTrainingPageMode.E_ExitGameToMainPage;
        }
        else if (note.Name == "E_CompleteGameToMainPage"){//EnterTrainingPageMode.E_CompleteGameToMainPage
            proxy.enterTrainingPageMode = PublicEnum.EnterTrainingPageMode.E_CompleteGameToMainPage;
        }
        else if (note.Name == "E_CompleteGameAndNextTrainingToMainPage"){//EnterTrainingPageMode.E_CompleteGameAndNextTrainingToMainPage
            proxy.enterTrainingPageMode = PublicEnum.EnterTrainingPageMode.E_CompleteGameAndNextTrainingToMainPage;
        }
        else if (note.Name == "E_CompleteGameAndCompleteTrainingToMainPage"){//EnterTrainingPageMode.E_CompleteGameAndCompleteTrainingToMainPage
            proxy.enterTrainingPageMode = PublicEnum.EnterTrainingPageMode.E_CompleteGameAndCompleteTrainingToMainPage;
        }
        // The page group is initialised with one page per menu button before InitAllPage puts a
        // page view into each slot.
        pageGroupMediator.Init(uiCreateData.menuBarButtonTypes.Length, todayOutOfQuestionCountStartDateTime);
        InitAllPage(proxy, pageGroupMediator, uiCreateData.menuBarButtonTypes);

        // A game end held in the proxy overrides the default start page: training runs return to
        // the training page, and others return to the game page.
        int jumpToPage = uiCreateData.defultStartPage;
        EndGameDataGroup endGameDataGroup = proxy.GetEndGameDataGroup();
        if (endGameDataGroup.enterGameVO != null){
            if (endGameDataGroup.enterGameVO.isTraining){
                jumpToPage = uiCreateData.GetPageIndex(PublicEnum.MenuBarButtonType.training);
            }else{
                jumpToPage = uiCreateData.GetPageIndex(PublicEnum.MenuBarButtonType.game);
            }
        }
        menuBarMediator.SetStartPageNumber(jumpToPage);
        SendNotification("E_ForceJumpPage", jumpToPage);
        // -1 is passed as the current page, since no page is active before this jump.
        SendNotification("E_PageActive", new DragPageInfo(){currentPageNum = -1, nextPageNum = jumpToPage});
	}

    /// <summary>
    /// Creates the mediator for each menu button type once and puts its view in the scroll slot
    /// with the same index as the button, so page order follows menu order. An already registered
    /// mediator is left untouched, so running the command again does not rebuild pages. A type
    /// without a case here gets no page.
    /// </summary>
    private void InitAllPage(DataProxy proxy, PageGroupMediator pageGroupMediator, PublicEnum.MenuBarButtonType[] menuBarButtonTypes)
    {
        bool isOTMember = proxy.IsOTMember;
        bool isInPremiumExpiry = proxy.IsInPremiumExpiry;

        for (int i = 0; i < menuBarButtonTypes.Length; i++)
        {
            switch(menuBarButtonTypes[i])
            {
                case PublicEnum.MenuBarButtonType.game:
                    if (!Facade.HasMediator("GamePageMediator"))
                    {
                        GamePageMediator gamePageMediator = new GamePageMediator();
                        Facade.RegisterMediator(gamePageMediator);
                        gamePageMediator.CreateView(pageGroupMediator.PageGroupView.scrollStepManager.childs[i]);
                        gamePageMediator.Init(pageGroupMediator.PageGroupView.scrollStepManager);
                    }
                    break;
                case PublicEnum.MenuBarButtonType.record:
                    if (!Facade.HasMediator("RecordPageMediator"))
                    {
                        RecordPageMediator recordPageMediator = new RecordPageMediator();
                        Facade.RegisterMediator(recordPageMediator);
                        recordPageMediator.CreateView(pageGroupMediator.PageGroupView.scrollStepManager.childs[i]);
                        recordPageMediator.Init(pageGroupMediator.PageGroupView.scrollStepManager);
                    }
                    break;
                case PublicEnum.MenuBarButtonType.training:
                    if (!Facade.HasMediator("TrainingPageMediator"))
                    {
                        Facade.RegisterMediator(new TrainingPageMediator());
                        TrainingPageMediator trainingPageMediator = (TrainingPageMediator)Facade.RetrieveMediator("TrainingPageMediator");
                        trainingPageMediator.CreateView(pageGroupMediator.PageGroupView.scrollStepManager.childs[i]);
                        trainingPageMediator.Init(proxy.IsOTMember);
                    }
                    break;
                case PublicEnum.MenuBarButtonType.preformance:
                    if (!Facade.HasMediator("StatPageMediator"))
                    {
                        StatPageMediator statPageMediator = new StatPageMediator();
                        Facade.RegisterMediator(statPageMediator);
                        statPageMediator.CreateView(pageGroupMediator.PageGroupView.scrollStepManager.childs[i]);
                        statPageMediator.Init(pageGroupMediator.PageGroupView.scrollStepManager);
                    }
                    break;
                // The account mediator also builds all its sub-views in one go, including profile,
                // FAQ, terms, notifications, game setting, password and verify, using the OT flag
                // read at the start of this method.
                case PublicEnum.MenuBarButtonType.setting:
                    if (!Facade.HasMediator("AcountMediator"))
                    {
                        Member member = proxy.GetMember();
                        AcountMediator acountMediator = new AcountMediator();
                        Facade.RegisterMediator(acountMediator);
                        acountMediator.CreateView(pageGroupMediator.PageGroupView.scrollStepManager.childs[i]);
                        acountMediator.Init(isOTMember, pageGroupMediator.PageGroupView.scrollStepManager);
                        acountMediator.InitSettingPage(isOTMember);
                        acountMediator.InitProfile(isOTMember);
                        acountMediator.InitEditProfilePage();
                        acountMediator.InitFAQ();
                        acountMediator.InitTermsView();
                        acountMediator.InitAboutUsView();
                        acountMediator.InitNotification();
                        acountMediator.InitGameSetting();
                        acountMediator.InitUpdatePasssword();
                        acountMediator.InitVerifyView();
                    }    
                    break;
            }
        }
    }
}
