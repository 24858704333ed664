/*
 * Holds the single application facade for a PureMVC setup and, while PureMVC builds it, binds each
 * notification name the app uses to the command class that handles it. Code elsewhere sends a
 * string notification through the facade, and PureMVC then creates the mapped command and runs it
 * with that notification. Many names here share one command class, so that class can tell them
 * apart only by the name carried on the notification. The model and view hooks add nothing to the
 * base behaviour. StartApp fires the startup notification once and then drops its mapping.
 */
using UnityEngine;
using PureMVC.Patterns;
using PureMVC.Interfaces;

/// <summary>
/// Derives from the PureMVC Facade so the override hooks below run while the object is being built;
/// the protected constructor means instances are meant to come through Instance.
/// </summary>
public class AppFacade : Facade
{
    /// <summary>
    /// Passing straight to the base constructor lets PureMVC run its initialization hooks,
    /// including InitializeController below, as part of creating the object.
    /// </summary>
    protected AppFacade() : base()
    {

    }
    /// <summary>
    /// Builds an AppFacade rather than a plain Facade. The outer null check skips the lock once an
    /// instance exists; the inner check under m_staticSyncRoot stops two threads that both saw null
    /// from each creating a facade. Because it reads the shared m_instance field, whatever facade
    /// is already stored there is returned as is, whether or not this property created it.
    /// </summary>
    public static IFacade Instance
    {
        get
        {
            if (m_instance == null)
            {
                lock (m_staticSyncRoot)
                {
                    if (m_instance == null)
                        m_instance = new AppFacade();
                }
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Only calls the base setup, so no proxies are registered at construction time; InitializeView
    /// below likewise registers no mediators.
    /// </summary>
    protected override void InitializeModel()
    {
        base.InitializeModel();
    }

    protected override void InitializeView()
    {
        base.InitializeView();
    }

    protected override void InitializeController()
    {
        // The base call comes first because it sets up the controller that each RegisterCommand
        // below writes into.
        base.InitializeController();

        // Each RegisterCommand maps an exact, case-sensitive string to a command type, so a sender
        // whose string differs in any character reaches no command. PureMVC creates a fresh
        // command object for every notification, so a command class keeps no state from one
        // notification to the next.
        RegisterCommand("E_App", typeof(AppCommand));
        RegisterCommand("E_LoadAssetBundle", typeof(LoadAssetBundleCommand));
        RegisterCommand("E_UnloadAssetBundle", typeof(UnloadAssetBundleCommand));
        // E_EnterScene and the two logo-animation names all run EnterSceneCommand, so which of the
        // three was sent is visible to that command only through the notification's name.
        RegisterCommand("E_EnterScene", typeof(EnterSceneCommand));
        RegisterCommand("E_OnLogoAnimationEnd", typeof(EnterSceneCommand));
        RegisterCommand("E_LogoAnimationEndNextAction", typeof(EnterSceneCommand));

        //UI-Login
        RegisterCommand("E_LoginPageLogin", typeof(LoginCommand));
        // Five names share LoginCommand, and E_FacebookRegister is among them rather than with
        // RegisterCommand in the next group.
        RegisterCommand("E_LoginPageLoginFailToInitPage", typeof(LoginCommand));
        RegisterCommand("E_LoginPageFBLogin", typeof(LoginCommand));
        RegisterCommand("E_FacebookRegister", typeof(LoginCommand));
        RegisterCommand("E_LoginFromQR", typeof(LoginCommand));

        RegisterCommand("E_ShowRegisterPage", typeof(RegisterCommand));
        RegisterCommand("E_PhoneRegister", typeof(RegisterCommand));
        RegisterCommand("E_EmailRegister", typeof(RegisterCommand));
        RegisterCommand("E_RegisterVerify", typeof(RegisterCommand));
        RegisterCommand("E_RegisterResend", typeof(RegisterCommand));

        RegisterCommand("E_ShowResetPasswordPage", typeof(ResetPasswordCommand));
        RegisterCommand("E_OnClickConfirmResetPassword", typeof(ResetPasswordCommand));

        RegisterCommand("E_DestroyAll", typeof(DestroyAllCommand));

        // Leaving login and leaving a game both end in MainPageCommand; three game-completion
        // names further down map to the same class.
        RegisterCommand("E_LoginToMainPage", typeof(MainPageCommand));
        RegisterCommand("E_ExitGameToMainPage", typeof(MainPageCommand));

        //UI-Game
        RegisterCommand("E_GoGame", typeof(GoGameCommand));
        // E_GoGame has its own command, while the tab, favourite and game-button clicks share
        // GamePageCommand.
        RegisterCommand("E_OnClickChangeScopeTab", typeof(GamePageCommand));
        RegisterCommand("E_OnClickFavourite", typeof(GamePageCommand));
        RegisterCommand("E_OnClickGameButton", typeof(GamePageCommand));

        //UI-Welcome
        RegisterCommand("E_OnClickWelcome", typeof(WelcomePageCommand));
        RegisterCommand("E_ShowWelcomePage", typeof(WelcomePageCommand));
        // The submit and question-confirm clicks each get a dedicated command class instead of
        // sharing WelcomePageCommand with the two names above.
        RegisterCommand("E_OnClickSubmit", typeof(OnClickSubmitCommand));
        RegisterCommand("E_OnClickConfirmQuestion", typeof(OnClickConfirmQuestionCommand));

        //UI-GameSplash
        RegisterCommand("E_ShowGameSplash", typeof(GameSplashCommand));
        // Showing, closing and the level change all share GameSplashCommand.
        RegisterCommand("E_CloseGameSplash", typeof(GameSplashCommand));
        RegisterCommand("E_OnChangeLevel", typeof(GameSplashCommand));

        //UI-Training
        RegisterCommand("E_GameSplashToTrainingPage", typeof(TrainingPageCommand));
        // These four names share TrainingPageCommand, while E_ShowTrainingGameSplashPage just
        // below has its own class.
        RegisterCommand("E_ReadyTodaySchedule", typeof(TrainingPageCommand));
        RegisterCommand("E_GenNextTrainingProgress", typeof(TrainingPageCommand));
        RegisterCommand("E_UpdateTrainingProgressUI", typeof(TrainingPageCommand));

        RegisterCommand("E_ShowTrainingGameSplashPage", typeof(ShowTrainingGameSplashPageCommand));

        RegisterCommand("E_CompleteGameToMainPage", typeof(MainPageCommand));
        RegisterCommand("E_CompleteGameAndNextTrainingToMainPage", typeof(MainPageCommand));
        RegisterCommand("E_CompleteGameAndCompleteTrainingToMainPage", typeof(MainPageCommand));

        RegisterCommand("E_ShowEndAnimation", typeof(ShowEndAnimationCommand));
        RegisterCommand("E_ShowLevelUpAnimation", typeof(ShowLevelUpAnimationCommand));
        // This name has no E_ prefix, so a sender must use OnEndTrainingAnimationEnd exactly as
        // written here.
        RegisterCommand("OnEndTrainingAnimationEnd", typeof(OnEndTrainingAnimationEndCommand));
        RegisterCommand("E_OnLevelUpAnimationEnd", typeof(OnLevelUpAnimationEndCommand));

        RegisterCommand("E_ShowTrainingReport", typeof(ShowTrainingReportCommand));
        RegisterCommand("E_OnClickTrainingResultBack", typeof(OnClickTrainingResultBackCommand));

        RegisterCommand("E_ShowUserInfo", typeof(ShowUserInfoCommand));
        // Four names reach ShowUserInfoCommand, counting E_UpdateUserInfo registered just after
        // this pair.
        RegisterCommand("E_UpdateSevenDayProgress", typeof(ShowUserInfoCommand));
        RegisterCommand("E_PlayAnimationUserInfo", typeof(ShowUserInfoCommand));

        RegisterCommand("E_UpdateUserInfo", typeof(ShowUserInfoCommand));

        RegisterCommand("E_ShowLeaderBoard", typeof(LeaderBoardPageCommand));

        RegisterCommand("E_UpdateCalendar", typeof(UpdateRecordPageCommand));

        //UI-Camera
        RegisterCommand("E_OnClickOpenTakePhoto", typeof(CameraCommand));
        // Camera names are registered with their spelling as it stands, such as
        // E_OnClickDetelePhoto, and senders must match that spelling.
        RegisterCommand("E_OnClickDetelePhoto", typeof(CameraCommand));
        RegisterCommand("E_OnClickUpdatePhoto", typeof(CameraCommand));

        //UI-PopUp
        RegisterCommand("E_PopUpMessageBoxToNextAction", typeof(PopUpCommand));
        // PopUpCommand handles the twenty-four names of this block, the largest set mapped to one
        // class in this method.
        RegisterCommand("E_PopUpEnterMessageBoxToNextAction", typeof(PopUpCommand));
        RegisterCommand("E_PopUpEditGameSettingToNextAction", typeof(PopUpCommand));
        RegisterCommand("E_PopUpMessageBox", typeof(PopUpCommand));
        RegisterCommand("E_PopUpMessageBoxWithPassword", typeof(PopUpCommand));
        RegisterCommand("E_PopUpPurchaseBox", typeof(PopUpCommand));
        RegisterCommand("E_PopUpPurchaseIntroBox", typeof(PopUpCommand));
        RegisterCommand("E_PopUpMaintenanceBox", typeof(PopUpCommand));
        RegisterCommand("E_PopUpMaintenanceLoadingBox", typeof(PopUpCommand));
        RegisterCommand("E_PopUpMaintenanceWarningBox", typeof(PopUpCommand));
        RegisterCommand("E_CloseAllMaintenancePopUp", typeof(PopUpCommand));
        RegisterCommand("E_PopUpGoToUpdateApp", typeof(PopUpCommand));
        RegisterCommand("E_PopUpPleaseLinkAcount", typeof(PopUpCommand));
        RegisterCommand("E_PopUpProVersionExpired", typeof(PopUpCommand));
        RegisterCommand("E_PopUpPleaseCheckSubscription", typeof(PopUpCommand));
        RegisterCommand("E_PopUpActiveTopBlock", typeof(PopUpCommand));
        RegisterCommand("E_PopUpDisactiveTopBlock", typeof(PopUpCommand));
        RegisterCommand("E_PopUpIAPWarning", typeof(PopUpCommand));
        RegisterCommand("E_RemoveIAPWarning", typeof(PopUpCommand));
        RegisterCommand("E_PopUpOTNewUser", typeof(PopUpCommand));
        RegisterCommand("E_PopUpAgreementBox", typeof(PopUpCommand));
        RegisterCommand("E_PopUpAgreementUpdateBox", typeof(PopUpCommand));
        RegisterCommand("E_PopUpAgreementTermsBox", typeof(PopUpCommand));
        RegisterCommand("E_PopUpAgreementBoxFromFacebookRegister", typeof(PopUpCommand));

        // These names go to PopUpSettingCommand, while E_PopUpEditGameSettingToNextAction in the
        // block above goes to PopUpCommand.
        RegisterCommand("E_PopUpEditGameSetting", typeof(PopUpSettingCommand));
        RegisterCommand("E_PopUpEnterRefNo", typeof(PopUpSettingCommand));
        RegisterCommand("E_PopUpEnterRefNoCanBack", typeof(PopUpSettingCommand));

        // Member-info names are split across two classes: these four go to
        // EditMemberInfoPopUpCommand and the three that follow go to EditMemberInfoCommand.
        RegisterCommand("E_PopUpEditMemberInfo", typeof(EditMemberInfoPopUpCommand));
        RegisterCommand("E_OnConfirmEditMemberInfoInLogin", typeof(EditMemberInfoPopUpCommand));
        RegisterCommand("E_OnCloseEditMemberInfoInLogin", typeof(EditMemberInfoPopUpCommand));
        RegisterCommand("E_CloseEditMemberInfoPopUP", typeof(EditMemberInfoPopUpCommand));

        RegisterCommand("E_OnClickEditNamePage", typeof(EditMemberInfoCommand));
        RegisterCommand("E_EditName", typeof(EditMemberInfoCommand));
        RegisterCommand("E_EditMemberInfo", typeof(EditMemberInfoCommand));

        RegisterCommand("E_OnNotificationClickConfirm", typeof(OnNotificationClickConfirmCommand));
        RegisterCommand("E_OnGameSettingClickConfirm", typeof(OnGameSettingClickConfirmCommand));

        //UI-Setting
        RegisterCommand("E_ShowQRUpgrade", typeof(QRCommand));
        // All four QR names share QRCommand.
        RegisterCommand("E_ShowQRLogin", typeof(QRCommand));
        RegisterCommand("E_OnQRUpgradeScanSuccess", typeof(QRCommand));
        RegisterCommand("E_QRLogin", typeof(QRCommand));

        RegisterCommand("E_SoundButtonSwitch", typeof(SoundSwitchCommand));

        // E_OnClickConfirmPassword has its own class, while E_OnClickEditPassword right after it
        // goes to OtherSettingCommand with the upgrade, website and email names.
        RegisterCommand("E_OnClickConfirmPassword", typeof(OnClickConfirmPasswordCommand));
        RegisterCommand("E_OnClickEditPassword", typeof(OtherSettingCommand));
        RegisterCommand("E_OnClickUpgrade", typeof(OtherSettingCommand));
        RegisterCommand("E_Website", typeof(OtherSettingCommand));
        RegisterCommand("E_Email", typeof(OtherSettingCommand));

        //UI-div
        RegisterCommand("E_PageGroupScrollValueChange", typeof(PageGroupScrollValueChangeCommand));

        RegisterCommand("E_PageActive", typeof(PageActiveCommand));
        // UpdateAcountPageData also has no E_ prefix and shares PageActiveCommand with
        // E_PageActive.
        RegisterCommand("UpdateAcountPageData", typeof(PageActiveCommand));

        RegisterCommand("E_ShowMachineStatus", typeof(ShowMachineStatusCommand));

        RegisterCommand("E_JumpPage", typeof(PageGroupCommand));
        // Jump, forced jump and the two drag toggles share PageGroupCommand, while scroll value
        // changes use the separate class registered above.
        RegisterCommand("E_ForceJumpPage", typeof(PageGroupCommand));
        RegisterCommand("E_EnableDragPage", typeof(PageGroupCommand));
        RegisterCommand("E_DisableDragPage", typeof(PageGroupCommand));

        RegisterCommand("E_Logout", typeof(LogoutCommand));
        // Three logout names share LogoutCommand.
        RegisterCommand("E_ForceLogout", typeof(LogoutCommand));
        RegisterCommand("E_DataResetLogout", typeof(LogoutCommand));

        RegisterCommand("E_ShowLoadingPage", typeof(LoadingPageCommand));
        // Loading, init and login pages each have their own page command, and the old login page
        // uses OldLoginCommand instead of LoginPageCommand.
        RegisterCommand("E_CloseLoadingPage", typeof(LoadingPageCommand));
        RegisterCommand("E_ShowInitPage", typeof(InitPageCommand));
        RegisterCommand("E_ShowLoginPage", typeof(LoginPageCommand));
        RegisterCommand("E_CloseLoginPage", typeof(LoginPageCommand));

        RegisterCommand("E_ShowOldLoginPage", typeof(OldLoginCommand));
        RegisterCommand("E_CloseOldLoginPage", typeof(OldLoginCommand));


        //IAP
        RegisterCommand("E_OnClickPurchase", typeof(PurchaseCommand));
        // OnPurchaseFailed has no E_ prefix; all six purchase names, including the startup one,
        // share PurchaseCommand.
        RegisterCommand("OnPurchaseFailed", typeof(PurchaseCommand));
        RegisterCommand("E_ProcessPurchase", typeof(PurchaseCommand));
        RegisterCommand("E_InitializeIAPWhenStartApp", typeof(PurchaseCommand));
        RegisterCommand("E_AutoRestorePurchase", typeof(PurchaseCommand));
        RegisterCommand("E_OnClickRestorePurchase", typeof(PurchaseCommand));

        //Verfiy
        RegisterCommand("E_OnClickEmailVerfity", typeof(VerfiyCommand));//注册点验证，填写邮箱输入框的地方
        RegisterCommand("E_OnClickPhoneVerfity", typeof(VerfiyCommand));//注册点验证，填写电话的地方

        RegisterCommand("E_EmailVerfityConfirmInAcountPage", typeof(VerfiyCommand));//邮箱验证
        RegisterCommand("E_PhoneVerfityConfirmInAcountPage", typeof(VerfiyCommand));//电话验证
        RegisterCommand("E_VerfityCodeConfirmInAcountPage", typeof(VerfiyCommand));//验证码验证

        RegisterCommand("E_EmailVerfityConfirmInLinkPage", typeof(VerfiyCommand));//邮箱验证
        RegisterCommand("E_PhoneVerfityConfirmInLinkPage", typeof(VerfiyCommand));//电话验证
        RegisterCommand("E_VerfityCodeConfirmInLinkPage", typeof(VerfiyCommand));//验证码验证

        RegisterCommand("E_ResendVerfityInAcountPage", typeof(VerfiyCommand));//重发验证
        RegisterCommand("E_RemoveVerfityInAcountPage", typeof(VerfiyCommand));

        RegisterCommand("E_ResendVerfityInLinkPage", typeof(VerfiyCommand));//重发验证
        RegisterCommand("E_RemoveVerfityInLinkPage", typeof(VerfiyCommand));

        //FBConnect
        RegisterCommand("E_ConnectFacebookInAcountPage", typeof(FBConnectCommand));

        //ForgetPassword
        RegisterCommand("E_ForgetPassword", typeof(ForgetPasswordCommand));
        // Both forget-password names share ForgetPasswordCommand.
        RegisterCommand("E_ShowForgetPassword", typeof(ForgetPasswordCommand));

        RegisterCommand("E_ShowResetOver", typeof(ResetOverCommand));

        //RequestResetVerify
        RegisterCommand("E_ShowRequestResetVerify", typeof(RequestResetVerifyCommand));
        RegisterCommand("E_VerifyRequestResetVerify", typeof(RequestResetVerifyCommand));
        RegisterCommand("E_ResendRequestResetVerify", typeof(RequestResetVerifyCommand));

        //Linking
        RegisterCommand("E_LinkingPage", typeof(LinkPageCommand));
        RegisterCommand("E_ShowLinkEmailPage", typeof(LinkPageCommand));
        RegisterCommand("E_ShowLinkPhonePage", typeof(LinkPageCommand));
        // This link-page name runs FBConnectCommand, the same class as
        // E_ConnectFacebookInAcountPage, not LinkPageCommand.
        RegisterCommand("E_ConnectFBInLinkPage", typeof(FBConnectCommand));
        RegisterCommand("E_OnLinkPageBackToLoginPage", typeof(LinkPageCommand));

        //RegularUpdate
        RegisterCommand("E_RegularUpdate", typeof(RegularUpdateCommand));
        RegisterCommand("E_DailyUpdate", typeof(RegularUpdateCommand));

        RegisterCommand("E_ShowMiniLoading", typeof(MiniLoadingCommand));
        RegisterCommand("E_CloseMiniLoading", typeof(MiniLoadingCommand));

        RegisterCommand("E_ForceShowMenuBar", typeof(MenuBarCommand));
        RegisterCommand("E_ForceHideMenuBar", typeof(MenuBarCommand));

        RegisterCommand("E_ErrorPopUp", typeof(ErrorPopupCommand));
        RegisterCommand("E_TestCommand", typeof(TestCommand));

        RegisterCommand("E_DataVersionReset", typeof(DataVersionResetCommand));

        //OT
        RegisterCommand("E_OnClickChangeRefNo", typeof(OnClickChangeRefNoCommand));
        // Three of these four names share EnterRefNoPageCommand with E_BackEnterRefNoPage, while
        // E_OnClickChangeRefNo has its own class.
        RegisterCommand("E_OnClickOldUserRefNo", typeof(EnterRefNoPageCommand));
        RegisterCommand("E_OnClickNewUserRefNo", typeof(EnterRefNoPageCommand));
        RegisterCommand("E_ShowEnterRefNoPage", typeof(EnterRefNoPageCommand));
        RegisterCommand("E_BackEnterRefNoPage", typeof(EnterRefNoPageCommand));
    }

    /// <summary>
    /// 启动应用
    /// </summary>
    public void StartApp()
    {
        // PureMVC delivers the notification synchronously, so AppCommand has finished before the
        // next line runs.
        SendNotification("E_App");
        // With the mapping removed, a second StartApp or any later E_App notification runs no
        // command.
        RemoveCommand("E_App");
    }
}
