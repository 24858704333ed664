/*
 * Bridges an account and settings screen to the rest of the app through PureMVC notifications.
 * Outbound, the Init methods hand private handlers to AcountView as callbacks. When the view
 * invokes one, the handler logs if Mediator logging is on, then calls SendNotification with a
 * notification name and, where present, the payload it received. Inbound, other code calls the
 * public Set, Open, Close and BackToAcountPage methods, which forward data or commands straight to
 * the view. The mediator subscribes to no notifications, so these direct calls are its only input,
 * and each of them reaches the view through a cast of ViewComponent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class AcountMediator : Mediator, IMediator
{
    /// <summary>
    /// Hides the base NAME with new. The constructor passes it to the base as this mediator's key,
    /// the same string used to retrieve or remove it.
    /// </summary>
    new public const string NAME = "AcountMediator";
    /// <summary>
    /// The prefab name CreateView always passes to the base, whatever argument it is given.
    /// </summary>
    public const string PREFAB_NAME = "SettingPage";

    public AcountMediator () : base (NAME)
    {

    }

    /// <summary>
    /// Casts ViewComponent on every access. If it holds another type, the cast throws
    /// InvalidCastException; if it is null, every forwarding call below throws
    /// NullReferenceException.
    /// </summary>
    private AcountView AcountView => (AcountView)ViewComponent;

    public override void OnRegist ()
    {
        base.OnRegist();
    }

    /// <summary>
    /// The prefabName parameter is ignored and PREFAB_NAME is substituted, so callers cannot swap
    /// the prefab.
    /// </summary>
    public override void CreateView(Transform root, string prefabName = null)
    {
        base.CreateView(root, PREFAB_NAME);
    }

    /// <summary>
    /// Returns a fresh empty list, so no notification names are routed here. A new name must be
    /// added both here and as a case in HandleNotification to take effect.
    /// </summary>
    public override IList<string> ListNotificationInterests ()
    {
        IList<string> list = new List<string> ();

        return list;
    }

    public override void HandleNotification (INotification notification)
    {
        switch (notification.Name)
        {
            default:
                break;
        }
    }

    public override void OnRemove()
    {
        base.OnRemove();
    }

    private void RegisterCallback ()
    {

    }

    /// <summary>
    /// Passes the isOTMode flag and the caller's ScrollStepManager to the view along with two
    /// handlers, then registers three more through RegistEvent. Each handler only turns a view
    /// event into a notification.
    /// </summary>
    public void Init (bool isOTMode, ScrollStepManager scrollStepManager)
    {
        // Logging is checked first, so Debugger.Log runs only when Mediator logs are enabled. Most
        // methods here repeat this guard before their real work.
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::Init",null);
        }

        AcountView.Init(isOTMode, scrollStepManager, OnClickChangeOTUser, OnClickRestorePrchase);
        AcountView.RegistEvent(OnClickTakePhoto, OnEditDisplayName, OnClickOpenPuchase);
    }

    /// <summary>
    /// Like every parameterless click handler here, this sends a notification with no body. The
    /// name string is the only link to the listener, so renaming it breaks that link without any
    /// error.
    /// </summary>
    private void OnClickTakePhoto ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickTakePhoto",null);
        }

        SendNotification("E_OnClickOpenTakePhoto");
    }

    private void OnEditDisplayName ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnEditDisplayName",null);
        }

        SendNotification("E_OnClickEditNamePage");
    }

    private void OnClickOpenPuchase ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickOpenPuchase",null);
        }

        SendNotification("E_PopUpPurchaseBox");
    }

    /// <summary>
    /// Binds seven settings-page controls to handlers. Six of them share the parameterless shape,
    /// so their positions must match the view's parameter order.
    /// </summary>
    public void InitSettingPage (bool isOTMode)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::InitSettingPage",null);
        }

        AcountView.InitSettingPage(isOTMode, OnClickUpgrade, OnClickGiftCard, OnClickEditPassword, OnSoundSwitch, OnClickWebsite, OnClickEmail, OnClickLogout);
    }

    public void InitProfile (bool isOTMode)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::InitProfile",null);
        }

        // Binds the profile page's verification and Facebook-connect buttons. These three handlers
        // are public, unlike most handlers here, so they can also be invoked directly.
        AcountView.InitProfilePage(isOTMode, OnClickEmailVerify, OnClickPhoneVerify, OnClickConnectFB);
    }

    public void InitEditProfilePage ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::InitEditProfilePage",null);
        }

        // OnPopUpError is shared with InitNotification, InitGameSetting, InitUpdatePasssword and
        // InitVerifyView, so an error from any of those pages reaches the same E_PopUpMessageBox
        // notification.
        AcountView.InitEditProfilePage(OnPopUpError, OnClickEditProfileChange);
    }

    public void InitFAQ ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::InitFAQ",null);
        }

        AcountView.InitFAQ();
    }

    public void InitTermsView ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::InitTermsView",null);
        }

        AcountView.InitTermsView();
    }

    public void InitAboutUsView () {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::InitAboutUsView",null);
        }

        AcountView.InitAboutUsView();
    }

    public void InitNotification ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::InitNotification",null);
        }

        AcountView.InitNotification(OnNotificationClickConfirm, OnPopUpError);
    }

    /// <summary>
    /// Inbound counterpart of OnNotificationClickConfirm. Other code pushes a NotificationSetting
    /// here for display, while edits travel back out through E_OnNotificationClickConfirm.
    /// </summary>
    public void SetNotificationSetting (NotificationSetting notificationSetting)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::SetNotificationSetting",null);
        }

        AcountView.SetNotigicationSetting(notificationSetting);
    }

    public void InitGameSetting ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::InitGameSetting",null);
        }

        AcountView.InitGameSetting(OnGameSettingClickConfirm, OnPopUpError);
    }

    /// <summary>
    /// Uses the same inbound and outbound pairing as notification settings, with
    /// OnGameSettingClickConfirm as the outbound side.
    /// </summary>
    public void SetGameSetting (GameSetting gameSetting)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::SetGameSetting",null);
        }

        AcountView.SetGameSetting(gameSetting);
    }

    public void InitUpdatePasssword ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::InitUpdatePasssword",null);
        }

        AcountView.InitUpdatePasssword(OnClickConfirmPassword, OnPopUpError);
    }

    public void InitVerifyView ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::InitVerifyView",null);
        }

        AcountView.InitVerifyView(OnResendVerify, OnRemoveVerify, OnPopUpError, OnConfirmVerify);
    }

    /// <summary>
    /// Passes the view's edited setting object on unchanged as the notification body. Nothing is
    /// stored on the mediator.
    /// </summary>
    private void OnNotificationClickConfirm (NotificationSetting newSetting)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnNotificationClickConfirm",null);
        }

        SendNotification("E_OnNotificationClickConfirm", newSetting);
    }

    private void OnGameSettingClickConfirm (GameSetting newSetting)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnGameSettingClickConfirm",null);
        }

        SendNotification("E_OnGameSettingClickConfirm", newSetting);
    }

    private void OnClickUpgrade ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickUpgrade",null);
        }

        SendNotification("E_OnClickUpgrade");
    }

    private void OnClickGiftCard ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickGiftCard",null);
        }

        // This gift-card handler raises E_ShowQRUpgrade, so listeners must subscribe to that name
        // rather than one matching the method.
        SendNotification("E_ShowQRUpgrade");
    }

    private void OnClickEditPassword ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickEditPassword",null);
        }

        SendNotification("E_OnClickEditPassword");
    }

    /// <summary>
    /// Opens the password editor on the view. Unlike OnClickEditPassword, which only announces the
    /// click, this changes what is shown.
    /// </summary>
    public void OpenEditPassword ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OpenEditPassword",null);
        }

        AcountView.OpenEditPassword();
    }

    private void OnClickWebsite ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickWebsite",null);
        }

        SendNotification("E_Website");
    }

    private void OnClickEmail ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickEmail",null);
        }

        SendNotification("E_Email");
    }

    private void OnClickLogout ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickLogout",null);
        }

        SendNotification("E_Logout");
    }

    private void OnSoundSwitch (bool isTurnOn)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnSoundSwitch",null);
        }

        // The bool is boxed into the notification body, so a listener must unbox it as bool. A
        // value of true means the switch was turned on.
        SendNotification("E_SoundButtonSwitch", isTurnOn);
    }

    public void OnClickConfirmPassword (string password, string confirmPassword)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickConfirmPassword",null);
        }

        // Both strings are packed exactly as entered. No match or emptiness check happens here, so
        // a mismatch reaches the listener as it is.
        PasswordVO result = new PasswordVO();

        result.password = password;
        result.confirmPassword = confirmPassword;

        SendNotification("E_OnClickConfirmPassword", result);
    }

    public void OnClickEmailVerify ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickEmailVerify",null);
        }

        SendNotification("E_OnClickEmailVerfity");
    }

    /// <summary>
    /// Opens the verify view for a given login and verify type. Actions taken there come back
    /// through the handlers bound in InitVerifyView.
    /// </summary>
    public void OpenVerfity (VerifyingLogin verifyingLogin, PublicEnum.VerifyLoginType verifyLoginType)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OpenVerfity",null);
        }

        AcountView.OpenVerify(verifyingLogin, verifyLoginType);
    }

    public void OnClickPhoneVerify ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickPhoneVerify",null);
        }

        SendNotification("E_OnClickPhoneVerfity");
    }

    public void CloseVerifyView ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::CloseVerifyView",null);
        }

        AcountView.CloseVerifyView();
    }

    public void OnClickConnectFB ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickConnectFB",null);
        }

        SendNotification("E_ConnectFacebookInAcountPage");
    }

    public void OnClickEditProfileChange (EditProfileVO editProfileVO)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickEditProfileChange",null);
        }

        SendNotification("E_EditMemberInfo", editProfileVO);
    }

    public void ProfileUpdate (EditProfileVO editProfileVO)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::ProfileUpdate",null);
        }

        AcountView.SetEditProfileVO(editProfileVO);
    }

    public void SetVerifyLogin (VerifyingLogin verifyingLogin, bool isVerified)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::SetVerifyLogin",null);
        }

        AcountView.SetVerifyLogin(verifyingLogin, isVerified);
    }

    public void ResetVerifyLogin (string type)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::ResetVerifyLogin",null);
        }

        AcountView.ResetVerifyLogin(type);
    }

    public void CloseEditProfilePage ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::CloseEditProfilePage",null);
        }

        AcountView.CloseEditProfilePage();
    }

    /// <summary>
    /// The PopUpVO arrives ready-made from whichever page reported the error and is relayed
    /// unchanged as E_PopUpMessageBox.
    /// </summary>
    private void OnPopUpError (PopUpVO popUpVO)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnPopUpError",null);
        }

        SendNotification("E_PopUpMessageBox", popUpVO);
    }

    /// <summary>
    /// Resend and remove both carry the VerifyingLogin the view acted on, so the listener knows
    /// which login is meant.
    /// </summary>
    private void OnResendVerify (VerifyingLogin verifyingLogin)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnResendVerify",null);
        }

        SendNotification("E_ResendVerfityInAcountPage", verifyingLogin);
    }

    private void OnRemoveVerify (VerifyingLogin verifyingLogin)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnRemoveVerify",null);
        }

        SendNotification("E_RemoveVerfityInAcountPage", verifyingLogin);
    }

    /// <summary>
    /// Chooses one of three notifications. With a VerifyingLogin, the input is paired with it as a
    /// verification code. Without one, the input is sent alone: the email type goes to
    /// E_EmailVerfityConfirmInAcountPage, and any other type falls to
    /// E_PhoneVerfityConfirmInAcountPage. For example, a null login with type email sends only the
    /// typed string under the email name.
    /// </summary>
    private void OnConfirmVerify (VerifyingLogin verifyingLogin, string inputValue, PublicEnum.VerifyLoginType verifyLoginType)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnConfirmVerify",null);
        }

        if(verifyingLogin != null)
        {
            // Wraps the login and the typed code into one body, because a notification carries a
            // single object.
            VerifyingLoginAndCode verifyingLoginAndCode = new VerifyingLoginAndCode();

            verifyingLoginAndCode.verifyingLogin = verifyingLogin;
            verifyingLoginAndCode.verifyCode = inputValue;

            SendNotification("E_VerfityCodeConfirmInAcountPage", verifyingLoginAndCode);
        }
        else
        {
            if(verifyLoginType == PublicEnum.VerifyLoginType.email)
            {
                SendNotification("E_EmailVerfityConfirmInAcountPage", inputValue);
            }
            else
            {
                SendNotification("E_PhoneVerfityConfirmInAcountPage", inputValue);
            }
        }
    }

    /// <summary>
    /// The Close methods and BackToAcountPage only forward to the view, and the mediator stays
    /// registered afterwards.
    /// </summary>
    public void CloseNotification ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::CloseNotification",null);
        }

        AcountView.CloseNotification();
    }

    public void CloseGameSetting ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::CloseGameSetting",null);
        }

        AcountView.CloseGameSetting();
    }

    public void CloseUpdatePassword ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::CloseUpdatePassword",null);
        }

        AcountView.CloseUpdatePassword();
    }

    public void BackToAcountPage () {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::BackToAcountPage",null);
        }

        AcountView.BackToAcountPage();
    }

    /// <summary>
    /// Pushes the page's whole data group to the view exactly as given.
    /// </summary>
    public void SetData (SettingPageDataGroup settingPageDataGroup)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::SetData",null);
        }

        AcountView.SetData(settingPageDataGroup);
    }

    /// <summary>
    /// This handler, bound in Init for the OT-user change button, raises E_OnClickChangeRefNo,
    /// which is the name listeners must use.
    /// </summary>
    private void OnClickChangeOTUser ()
    {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickChangeOTUser",null);
        }

        SendNotification("E_OnClickChangeRefNo");
    }

    /// <summary>
    /// The restore-purchase handler, also bound in Init, sends a notification with no body.
    /// </summary>
    private void OnClickRestorePrchase () {
        if(Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator,"AcountMediator::OnClickRestorePrchase",null);
        }

        SendNotification("E_OnClickRestorePurchase");
    }
}
