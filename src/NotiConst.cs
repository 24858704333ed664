/*
 * Gathers the notification names used with the PureMVC facade as public string constants. Senders
 * pass them to SendNotification, and handlers compare them with INotification.Name, as
 * EditMemberInfoCommand does. Because const values are copied into each caller when it is
 * compiled, changing a value needs every referencing assembly rebuilt. Most values repeat their
 * field name, but some do not: E_DynamicCommand, E_OnEndTrainingAnimationEnd, E_OnPurchaseFailed,
 * E_UpdateAcountPageData and E_ShowLinkPage. Any code matching on literal text must use the value.
 * Two constants at the top carry a V_ prefix rather than E_.
 */
using System;

/// <summary>
/// Only constants are declared, so callers read them through the type name, as in
/// NotiConst.E_EditName. Nothing here checks that a sent name has any listener.
/// </summary>
public class NotiConst
{
    /// <summary>
    /// The V_ prefix changes nothing about delivery. These names are matched by exact string just
    /// like the E_ names below.
    /// </summary>
    public const string V_UserInfoSetOverrideSorting = "V_UserInfoSetOverrideSorting";
    public const string V_UserInformationSetAlpha = "V_UserInformationSetAlpha";

    /// <summary>
    /// Matching is exact and case-sensitive, so each value must differ from every other value here.
    /// Two equal strings would reach the same registered commands and mediators.
    /// </summary>
    public const string E_App = "E_App";
    public const string E_LoadAssetBundle = "E_LoadAssetBundle";
    public const string E_UnloadAssetBundle = "E_UnloadAssetBundle";
    public const string E_EnterScene = "E_EnterScene";
    public const string E_OnLogoAnimationEnd = "E_OnLogoAnimationEnd";
    public const string E_LogoAnimationEndNextAction = "E_LogoAnimationEndNextAction";

    //command
    public const string E_DynamicCommand = "E_E_DynamicCommand";

    // Login
    public const string E_LoginPageLogin = "E_LoginPageLogin";
    /// <summary>
    /// This is a separate string from E_LoginPageLogin, so a listener for one is not reached by the
    /// other despite the shared prefix.
    /// </summary>
    public const string E_LoginPageLoginFailToInitPage = "E_LoginPageLoginFailToInitPage";
    public const string E_LoginPageFBLogin = "E_LoginPageFBLogin";
    public const string E_LoginFromQR = "E_LoginFromQR";
    public const string E_ShowRegisterPage = "E_ShowRegisterPage";
    public const string E_PhoneRegister = "E_PhoneRegister";
    public const string E_EmailRegister = "E_EmailRegister";
    public const string E_RegisterVerify = "E_RegisterVerify";
    public const string E_RegisterResend = "E_RegisterResend";
    public const string E_OnClickConfirmResetPassword = "E_OnClickConfirmResetPassword";
    public const string E_ShowResetPasswordPage = "E_ShowResetPasswordPage";

    // MainPage
    public const string E_DestroyAll = "E_DestroyAll";
    public const string E_CheckAgreement = "E_CheckAgreement";
    /// <summary>
    /// Several names end in ToMainPage. Each is its own string, so a handler for one does not
    /// receive the others.
    /// </summary>
    public const string E_LoginToMainPage = "E_LoginToMainPage";
    public const string E_ExitGameToMainPage = "E_ExitGameToMainPage";
    public const string E_GoGame = "E_GoGame";
    public const string E_OnClickChangeScopeTab = "E_OnClickChangeScopeTab";
    public const string E_OnClickFavourite = "E_OnClickFavourite";
    public const string E_OnClickGameButton = "E_OnClickGameButton";
    public const string E_OnClickWelcome = "E_OnClickWelcome";

    // Welcome Page
    public const string E_ShowWelcomePage = "E_ShowWelcomePage";
    public const string E_OnClickSubmit = "E_OnClickSubmit";
    public const string E_OnClickConfirmQuestion = "E_OnClickConfirmQuestion";

    // Game Page
    public const string E_ShowGameSplash = "E_ShowGameSplash";
    public const string E_CloseGameSplash = "E_CloseGameSplash";

    /// <summary>
    /// E_OnChangeLevel is a value on its own, outside the show and close splash pair above it.
    /// </summary>
    public const string E_OnChangeLevel = "E_OnChangeLevel";

    // Training Progress
    public const string E_GameSplashToTrainingPage = "E_GameSplashToTrainingPage";
    public const string E_ReadyTodaySchedule = "E_ReadyTodaySchedule";
    public const string E_GenNextTrainingProgress = "E_GenNextTrainingProgress";
    public const string E_UpdateTrainingProgressUI = "E_UpdateTrainingProgressUI";
    public const string E_ShowTrainingGameSplashPage = "E_ShowTrainingGameSplashPage";
    /// <summary>
    /// These three completion names share a prefix but hold distinct values, so a handler must be
    /// registered for each one it should react to.
    /// </summary>
    public const string E_CompleteGameToMainPage = "E_CompleteGameToMainPage";
    public const string E_CompleteGameAndNextTrainingToMainPage = "E_CompleteGameAndNextTrainingToMainPage";
    public const string E_CompleteGameAndCompleteTrainingToMainPage = "E_CompleteGameAndCompleteTrainingToMainPage";
    public const string E_UpdateTrainingPage = "E_UpdateTrainingPage";
    public const string E_ShowEndAnimation = "E_ShowEndAnimation";
    public const string E_ShowLevelUpAnimation = "E_ShowLevelUpAnimation";
    /// <summary>
    /// The value lacks the E_ prefix the field name has, so literal matching must use
    /// "OnEndTrainingAnimationEnd".
    /// </summary>
    public const string E_OnEndTrainingAnimationEnd = "OnEndTrainingAnimationEnd";
    public const string E_OnLevelUpAnimationEnd = "E_OnLevelUpAnimationEnd";
    public const string E_ShowTrainingReport = "E_ShowTrainingReport";
    public const string E_DeactiveAnimationFrontBlock = "E_DeactiveAnimationFrontBlock";
    public const string E_OnClickTrainingResultBack = "E_OnClickTrainingResultBack";
    public const string E_ActiveAnimationFrontBlock = "E_ActiveAnimationFrontBlock";

    // UserInfo
    public const string E_ShowUserInfo = "E_ShowUserInfo";
    public const string E_UpdateSevenDayProgress = "E_UpdateSevenDayProgress";
    public const string E_PlayAnimationUserInfo = "E_PlayAnimationUserInfo";
    /// <summary>
    /// EditMemberInfoCommand sends E_UpdateUserInfo with no body after a display-name change, so
    /// its handlers cannot rely on a body.
    /// </summary>
    public const string E_UpdateUserInfo = "E_UpdateUserInfo";

    public const string E_ShowLeaderBoard = "E_ShowLeaderBoard";
    public const string E_UpdateCalendar = "E_UpdateCalendar";

    public const string E_OnClickOpenTakePhoto = "E_OnClickOpenTakePhoto";
    public const string E_OnClickDetelePhoto = "E_OnClickDetelePhoto";
    public const string E_OnClickUpdatePhoto = "E_OnClickUpdatePhoto";

    //AllMediator
    //Message Box  
    public const string E_PopUpMessageBox = "E_PopUpMessageBox";
    /// <summary>
    /// The E_PopUpMessageBox constant above is sent by EditMemberInfoCommand with a PopUpVO body
    /// holding a title, a message and an ActionStringPair array. A pair may set only its label
    /// name.
    /// </summary>
    public const string E_PopUpMessageBoxWithPassword = "E_PopUpMessageBoxWithPassword";
    public const string E_PopUpMessageBoxToNextAction = "E_PopUpMessageBoxToNextAction";
    public const string E_PopUpEnterMessageBoxToNextAction = "E_PopUpEnterMessageBoxToNextAction";
    public const string E_PopUpEditGameSettingToNextAction = "E_PopUpEditGameSettingToNextAction";
    public const string E_PopUpPurchaseBox = "E_PopUpPurchaseBox";
    public const string E_PopUpPurchaseIntroBox = "E_PopUpPurchaseIntroBox";
    public const string E_PopUpMaintenanceBox = "E_PopUpMaintenanceBox";
    public const string E_PopUpMaintenanceLoadingBox = "E_PopUpMaintenanceLoadingBox";
    public const string E_PopUpMaintenanceWarningBox = "E_PopUpMaintenanceWarningBox";
    public const string E_PopUpGoToUpdateApp = "E_PopUpGoToUpdateApp";
    public const string E_PopUpPleaseLinkAcount = "E_PopUpPleaseLinkAcount";
    public const string E_PopUpProVersionExpired = "E_PopUpProVersionExpired";
    public const string E_PopUpPleaseCheckSubscription = "E_PopUpPleaseCheckSubscription";

    public const string E_PopUpActiveTopBlock = "E_PopUpActiveTopBlock";
    public const string E_PopUpDisactiveTopBlock = "E_PopUpDisactiveTopBlock";

    public const string E_PopUpIAPWarning = "E_PopUpIAPWarning";
    public const string E_RemoveIAPWarning = "E_RemoveIAPWarning";
    public const string E_PopUpOTNewUser = "E_PopUpOTNewUser";
    public const string E_CloseAllMaintenancePopUp = "E_CloseAllMaintenancePopUp";
    public const string E_PopUpAgreementBoxFromFacebookRegister = "E_PopUpAgreementBoxFromFacebookRegister";
    public const string E_PopUpAgreementBox = "E_PopUpAgreementBox";
    public const string E_PopUpAgreementUpdateBox = "E_PopUpAgreementUpdateBox";
    public const string E_PopUpAgreementTermsBox = "E_PopUpAgreementTermsBox";
    /// <summary>
    /// E_PopUpEditMemberInfo and E_EditMemberInfo are different strings. EditMemberInfoCommand
    /// branches only on the latter.
    /// </summary>
    public const string E_PopUpEditMemberInfo = "E_PopUpEditMemberInfo";
    public const string E_PopUpEditGameSetting = "E_PopUpEditGameSetting";
    public const string E_PopUpEnterRefNo = "E_PopUpEnterRefNo";
    public const string E_PopUpEnterRefNoCanBack = "E_PopUpEnterRefNoCanBack";

    public const string E_OnConfirmEditMemberInfoInLogin = "E_OnConfirmEditMemberInfoInLogin";
    public const string E_OnCloseEditMemberInfoInLogin = "E_OnCloseEditMemberInfoInLogin";
    public const string E_CloseEditMemberInfoPopUP = "E_CloseEditMemberInfoPopUP";
    /// <summary>
    /// The names E_OnClickEditNamePage, E_EditName and E_EditMemberInfo are the three that
    /// EditMemberInfoCommand.Execute branches on. E_EditName carries the new display name as a
    /// string, and E_EditMemberInfo carries an EditProfileVO.
    /// </summary>
    public const string E_OnClickEditNamePage = "E_OnClickEditNamePage";
    public const string E_EditName = "E_EditName";
    public const string E_EditMemberInfo = "E_EditMemberInfo";

    public const string E_OnClickPurchase = "E_OnClickPurchase";
    public const string E_ProcessPurchase = "E_ProcessPurchase";
    /// <summary>
    /// The value lacks the E_ prefix, so literal matching must use "OnPurchaseFailed".
    /// </summary>
    public const string E_OnPurchaseFailed = "OnPurchaseFailed";
    public const string E_InitializeIAPWhenStartApp = "E_InitializeIAPWhenStartApp";
    public const string E_AutoRestorePurchase = "E_AutoRestorePurchase";
    public const string E_OnClickRestorePurchase = "E_OnClickRestorePurchase";

    public const string E_OnNotificationClickConfirm = "E_OnNotificationClickConfirm";

    public const string E_OnGameSettingClickConfirm = "E_OnGameSettingClickConfirm";

    public const string E_ShowQRUpgrade = "E_ShowQRUpgrade";
    public const string E_ShowQRLogin = "E_ShowQRLogin";
    public const string E_OnQRUpgradeScanSuccess = "E_OnQRUpgradeScanSuccess";
    public const string E_QRLogin = "E_QRLogin";
    public const string E_OnQRLoginScanSuccess = "E_OnQRLoginScanSuccess";
    public const string E_SoundButtonSwitch = "E_SoundButtonSwitch";

    public const string E_OnClickConfirmPassword = "E_OnClickConfirmPassword";
    public const string E_OnClickEditPassword = "E_OnClickEditPassword";
    public const string E_OnClickUpgrade = "E_OnClickUpgrade";
    public const string E_Website = "E_Website";
    public const string E_Email = "E_Email";
    public const string E_Logout = "E_Logout";
    public const string E_ForceLogout = "E_ForceLogout";
    public const string E_DataResetLogout = "E_DataResetLogout";
    public const string E_PageGroupScrollValueChange = "E_PageGroupScrollValueChange";
    public const string E_InitAllPage = "E_InitAllPage";
    /// <summary>
    /// EditMemberInfoCommand sends this with a DragPageInfo body, setting currentPageNum to -1 and
    /// nextPageNum to 4.
    /// </summary>
    public const string E_PageActive = "E_PageActive";
    /// <summary>
    /// The value drops the E_ prefix, so literal matching must use "UpdateAcountPageData".
    /// </summary>
    public const string E_UpdateAcountPageData = "UpdateAcountPageData";
    public const string E_ShowMachineStatus = "E_ShowMachineStatus";
    public const string E_JumpPage = "E_JumpPage";
    public const string E_ForceJumpPage = "E_ForceJumpPage";

    public const string E_EnableDragPage = "E_EnableDragPage";
    public const string E_DisableDragPage = "E_DisableDragPage";

    /// <summary>
    /// In EditMemberInfoCommand, each send of E_ShowLoadingPage is matched by an E_CloseLoadingPage
    /// in every callback handed to the server or upload.
    /// </summary>
    public const string E_ShowLoadingPage = "E_ShowLoadingPage";
    public const string E_CloseLoadingPage = "E_CloseLoadingPage";
    public const string E_ShowLoginPage = "E_ShowLoginPage";
    public const string E_CloseLoginPage = "E_CloseLoginPage";

    public const string E_ShowInitPage = "E_ShowInitPage";

    public const string E_ShowOldLoginPage = "E_ShowOldLoginPage";
    public const string E_CloseOldLoginPage = "E_CloseOldLoginPage";

    public const string E_OnClickEmailVerfity = "E_OnClickEmailVerfity";
    public const string E_OnClickPhoneVerfity = "E_OnClickPhoneVerfity";
    /// <summary>
    /// The account-page and link-page verification names form parallel sets that differ only in
    /// their InAcountPage or InLinkPage suffix. Since the values differ, each page's listeners
    /// receive only their own set.
    /// </summary>
    public const string E_EmailVerfityConfirmInAcountPage = "E_EmailVerfityConfirmInAcountPage";
    public const string E_PhoneVerfityConfirmInAcountPage = "E_PhoneVerfityConfirmInAcountPage";
    public const string E_VerfityCodeConfirmInAcountPage = "E_VerfityCodeConfirmInAcountPage";
    public const string E_ResendVerfityInAcountPage = "E_ResendVerfityInAcountPage";
    public const string E_RemoveVerfityInAcountPage = "E_RemoveVerfityInAcountPage";
    public const string E_EmailVerfityConfirmInLinkPage = "E_EmailVerfityConfirmInLinkPage";
    public const string E_PhoneVerfityConfirmInLinkPage = "E_PhoneVerfityConfirmInLinkPage";
    public const string E_VerfityCodeConfirmInLinkPage = "E_VerfityCodeConfirmInLinkPage";
    public const string E_ResendVerfityInLinkPage = "E_ResendVerfityInLinkPage";
    public const string E_RemoveVerfityInLinkPage = "E_RemoveVerfityInLinkPage";
    public const string E_OnLinkPageBackToLoginPage = "E_OnLinkPageBackToLoginPage";
    public const string E_ConnectFacebookInAcountPage = "E_ConnectFacebookInAcountPage";
    public const string E_ForgetPassword = "E_ForgetPassword";
    public const string E_ShowForgetPassword = "E_ShowForgetPassword";
    public const string E_ShowResetOver = "E_ShowResetOver";
    public const string E_ShowRequestResetVerify = "E_ShowRequestResetVerify";
    public const string E_ResendRequestResetVerify = "E_ResendRequestResetVerify";
    public const string E_VerifyRequestResetVerify = "E_VerifyRequestResetVerify";
    public const string E_FacebookRegister = "E_FacebookRegister";

    /// <summary>
    /// The value "E_LinkingPage" does not match the field name, so literal matching must use the
    /// value.
    /// </summary>
    public const string E_ShowLinkPage = "E_LinkingPage";
    public const string E_ShowLinkEmailPage = "E_ShowLinkEmailPage";
    public const string E_ShowLinkPhonePage = "E_ShowLinkPhonePage";
    public const string E_ConnectFBInLinkPage = "E_ConnectFBInLinkPage";
    public const string E_RegularUpdate = "E_RegularUpdate";
    public const string E_DailyUpdate = "E_DailyUpdate";

    /// <summary>
    /// These mini-loading names are separate strings from the loading-page pair above, so a handler
    /// for one pair is not triggered by the other.
    /// </summary>
    public const string E_ShowMiniLoading = "E_ShowMiniLoading";
    public const string E_CloseMiniLoading = "E_CloseMiniLoading";
    public const string E_ForceShowMenuBar = "E_ForceShowMenuBar";
    public const string E_ForceHideMenuBar = "E_ForceHideMenuBar";

    /// <summary>
    /// EditMemberInfoCommand sends E_ErrorPopUp with an ErrorType body, using normal_error,
    /// no_network_error, unknown_error and null_error.
    /// </summary>
    public const string E_ErrorPopUp = "E_ErrorPopUp";
    public const string E_TestCommand = "E_TestCommand";
    public const string E_DataVersionReset = "E_DataVersionReset";

    /// <summary>
    /// The reference-number names share the RefNo wording but are distinct values, so each needs
    /// its own handler registration to be acted on.
    /// </summary>
    public const string E_OnClickChangeRefNo = "E_OnClickChangeRefNo";
    public const string E_OnClickOldUserRefNo = "E_OnClickOldUserRefNo";
    public const string E_OnClickNewUserRefNo = "E_OnClickNewUserRefNo";
    public const string E_ShowEnterRefNoPage = "E_ShowEnterRefNoPage";
    public const string E_BackEnterRefNoPage = "E_BackEnterRefNoPage";
}
