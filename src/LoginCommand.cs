/*
 * Handles password login, FB login, FB registration and QR-code login for the login page. Before a
 * password or FB login, DataProxy.oldGameData is checked: an old save is uploaded with
 * AppUpgradedDataRestore, and it is deleted only if the reply parses with an empty error field.
 * Only after that does login go on. Results pass through DataProxy: success ends in
 * OnLoginPageLoginSuccess, and server error strings are mapped to popups. Each path takes an
 * onFail action that either closes the loading page or removes the login mediator and goes back to
 * the init page.
 */
using PelraVio;
using Pathfinding.Serialization.JsonFx;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
using UnityEngine;

public class LoginCommand : SimpleCommand {
    public LoginCommand() : base() { }
    // ======== ======== APIs ======== ======== //
    public override void Execute(INotification noti) {
        // Both password-login notifications carry a LoginDataVO and differ only in what runs after
        // a failure.
        if (noti.Name == "E_LoginPageLogin") {
            Login((LoginDataVO)(noti.Body), ()=> { CloseLoginPage(); }); 
        }else if (noti.Name == "E_LoginPageLoginFailToInitPage") {
            Login((LoginDataVO)(noti.Body), () => { ToInitPage(); });
        }else if (noti.Name == "E_LoginPageFBLogin") {
            // FB login needs a network connection; when offline, only the network-required popup
            // is shown.
            if (Server.instance.isNetworking) {
                DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
                if (dataProxy.oldGameData != null) {
                    // The reply counts as success only when it is non-empty, parses, and has an
                    // empty error field. Any other reply closes the loading page and shows a
                    // generic error instead of logging in.
                    Server.instance.AppUpgradedDataRestore((s) => {
                        bool pass = false;
                        if (!string.IsNullOrEmpty(s)) {
                            ServerBaseData data = JsonHandler.Deserialize<ServerBaseData>(s);
                            if (data != null && string.IsNullOrEmpty(data.error)) {
                                dataProxy.DeleteOldSave();
                                pass = true;
                                FBPageFBLogin(() => { CloseLoginPage(); });
                            }
                        }
                        if (!pass) {
                            SendNotification("E_CloseLoadingPage");
                            SendNotification("E_ErrorPopUp", ErrorType.null_error);
                        }
                    }, dataProxy.GetUploadServerDatasFromOldSave(dataProxy.oldGameData));
                } else {
                    FBPageFBLogin(() => { CloseLoginPage(); });
                }
            } else {
                SendNotification("E_ErrorPopUp", ErrorType.network_requries);
            }
        }else if(noti.Name == "E_FacebookRegister") {
            if (Server.instance.isNetworking) {
                FBController.FBUserInfo userInfo = FBController.instance.GetFBUserInfo();
                // A session without a profile (the /me request gave nothing) cannot register.
                if (userInfo == null || userInfo.fbLoginUserData == null) {
                    SendNotification("E_ErrorPopUp", ErrorType.facebook_account_error);
                    SendNotification("E_CloseLoadingPage");
                    return;
                }
                // Both flags are set on the fetched profile just before it is sent to
                // CreateMember, whose reply goes to FBCreateMemberCallback.
                userInfo.fbLoginUserData.active = true;
                userInfo.fbLoginUserData.agreed = true;
                Server.instance.CreateMember(userInfo.accessToken.TokenString, "fb", userInfo.accessToken.UserId, userInfo.fbLoginUserData, FBCreateMemberCallback);
            } else {
                SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
            }
        }else if (noti.Name == "E_LoginFromQR") {
            ServerLoginData serverLoginData = (ServerLoginData)noti.Body;
            // A QR scan already gives the server's login reply, so no request is made and there
            // are no old-save upload datas, hence the null first argument.
            CheckServerLoginData(null, serverLoginData, ()=> { CloseLoginPage(); });
        }
    }
    // ---- ---- ---- ---- ---- ---- ---- ---- ---- ---- ---- ---- ---- ---- ---- ---- //
    private void FBPageFBLogin(Action onFail) {
        // Uses the cached FB session if there is one; otherwise runs the FB login flow first and
        // continues in its callback with whatever user info it returns, which may be null.
        FBController.FBUserInfo userInfo = FBController.instance.GetFBUserInfo();
        if (userInfo == null) {
            FBController.instance.Login((u) => { LoginPageFBLogin(u, onFail); });
        } else {
            LoginPageFBLogin(userInfo, onFail);
        }
    }
    private void LoginPageFBLogin(FBController.FBUserInfo userInfo, Action onFail) {
        // Without an access token no request is made: the FB account error popup is shown and
        // onFail is not run.
        if (userInfo != null && userInfo.accessToken != null) {
            DataProxy dataProxy = (DataProxy)(Facade.RetrieveProxy("DataProxy"));
            SendNotification("E_ShowLoadingPage");
            dataProxy.LoginPageFBLogin(
                () => {
                    // On success the FB profile info in DataProxy is updated before the shared
                    // login-success step.
                    dataProxy.UpdateFbInfo();
                    dataProxy.OnLoginPageLoginSuccess();
                },
                (s) => { FBLoginErrorCallBack(s, onFail); },
                userInfo.accessToken.UserId,
                userInfo.accessToken.TokenString
            );
        } else {
            SendNotification("E_ErrorPopUp", ErrorType.facebook_account_error);
        }
    }

    /// <summary>
    /// Maps a password-login error string to a reaction; for example, "member_not_found" shows the
    /// wrong-account-or-password popup. Empty or unrecognized strings fall back to null_error, and
    /// callers run onFail afterwards.
    /// </summary>
    private void LoginErrorCallBack(string s) {
        if (!string.IsNullOrEmpty(s)) {
            if(s == "member_not_found") {
                SendNotification("E_ErrorPopUp", ErrorType.member_not_found_or_wrong_password);
            }else if(s == "app_version_obsoleted") {
                SendNotification("E_PopUpGoToUpdateApp");
            } else {
                SendNotification("E_ErrorPopUp", ErrorType.null_error);
            }
        } else {
            SendNotification("E_ErrorPopUp", ErrorType.null_error);
        }
    }
    /// <summary>
    /// Uses the same mapping for FB login, except that "member_not_found" opens the FB registration
    /// agreement box and does not run onFail, so the loading page stays as it is on that path.
    /// </summary>
    private void FBLoginErrorCallBack(string s, Action onFail) {
        if (!string.IsNullOrEmpty(s)) {
            if (s == "member_not_found") {
                SendNotification("E_PopUpAgreementBoxFromFacebookRegister");
            } else if (s == "app_version_obsoleted") {
                SendNotification("E_PopUpGoToUpdateApp");
                onFail?.Invoke();
            } else {
                SendNotification("E_ErrorPopUp", ErrorType.null_error);
                onFail?.Invoke();
            }
        } else {
            SendNotification("E_ErrorPopUp", ErrorType.null_error);
            onFail?.Invoke();
        }
    }
    private void CheckServerLoginData(NewSaveUploadServerDatas newSaveUploadServerDatas, ServerLoginData serverLoginData, Action onFail) {
        if (serverLoginData != null) {
            // Only the member and ot_staff roles log in, compared as the enum name text, for
            // example "member". Any other role, including a missing one, is treated as a failed
            // login.
            if (serverLoginData.role == PublicEnum.UType.member.ToString() || serverLoginData.role == PublicEnum.UType.ot_staff.ToString()) {
                DataProxy dataProxy = (DataProxy)(Facade.RetrieveProxy("DataProxy"));
                // The conversion result only decides whether SaveAll runs; when it is false,
                // nothing is saved but login still goes on.
                bool b = dataProxy.ConvertServerDataToLocalData(newSaveUploadServerDatas, serverLoginData);
                if (b) {
                    dataProxy.SaveAll();
                }
                // Stores the member card's local id under LastLoginMID in PlayerPrefs, read after
                // the conversion step.
                PlayerPrefs.SetString("LastLoginMID", dataProxy.GetMemberCard().GetLocalId());
                if (serverLoginData.role == PublicEnum.UType.ot_staff.ToString()) {
                    dataProxy.SaveOTGlobalData(serverLoginData);
                }
                dataProxy.OnLoginPageLoginSuccess();
            } else {
                // A non-empty error runs onFail after its popup; any error text other than the two
                // handled here shows no popup and only runs onFail.
                if (!string.IsNullOrEmpty(serverLoginData.error)) {
                    if (serverLoginData.error == "member_not_found") {
                        SendNotification("E_ErrorPopUp", ErrorType.member_not_found_or_wrong_password);
                    } else if (serverLoginData.error == "app_version_obsoleted") {
                        DataProxy dataProxy = (DataProxy)(Facade.RetrieveProxy("DataProxy"));
                        // For an obsolete app, data that will not be uploaded is removed first,
                        // and SaveAll runs only when RemoveNonUploadData returns true, before the
                        // update prompt appears.
                        if (dataProxy.RemoveNonUploadData(newSaveUploadServerDatas, serverLoginData, false)) {
                            dataProxy.SaveAll();
                        }
                        SendNotification("E_PopUpGoToUpdateApp");
                    }
                    onFail?.Invoke();
                } else {
                    SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                    onFail?.Invoke();
                }
            }
        } else {
            // A null login reply shows unknown_error and runs onFail.
            SendNotification("E_ErrorPopUp", ErrorType.unknown_error);
            onFail?.Invoke();
        }
    }
    /// <summary>
    /// Handles the JSON reply of CreateMember. A non-empty done field re-sends the FB login
    /// notification so the new member logs in, and shows a success box with one confirm button.
    /// "member_exist" only logs in, and every other outcome shows an error and closes the loading
    /// page.
    /// </summary>
    private void FBCreateMemberCallback(string result) {
        if (!string.IsNullOrEmpty(result)) {
            ServerBaseData serverBaseData = JsonHandler.Deserialize<ServerBaseData>(result);
            if (serverBaseData != null) {
                if (!string.IsNullOrEmpty(serverBaseData.done)) {
                    SendNotification("E_LoginPageFBLogin");
                    SendNotification("E_PopUpMessageBox", new PopUpVO() {
                        title = "註冊成功",
                        message = "恭喜你已註冊成功!\n你的Facebook已成功連結智活無限。",
                        buttonCallbacks =new ActionStringPair[] { new ActionStringPair() { name = "確認" } }
                    });
                }else if (!string.IsNullOrEmpty(serverBaseData.error)) {
                    if(serverBaseData.error == "member_exist") {
                        SendNotification("E_LoginPageFBLogin");
                    } else if(serverBaseData.error == "function_disabled") {
                        SendNotification("E_ErrorPopUp", ErrorType.function_disabled);
                        SendNotification("E_CloseLoadingPage");
                    } else {
                        SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                        SendNotification("E_CloseLoadingPage");
                    }
                } else {
                    SendNotification("E_ErrorPopUp", ErrorType.unknown_error);
                    SendNotification("E_CloseLoadingPage");
                }
            } else {
                SendNotification("E_ErrorPopUp", ErrorType.unknown_error);
                SendNotification("E_CloseLoadingPage");
            }
        } else {
            SendNotification("E_ErrorPopUp", ErrorType.null_error);
            SendNotification("E_CloseLoadingPage");
        }
    }

    /// <summary>
    /// Password login. The loading page is shown only after the network check, so the offline
    /// branch shows its popup and runs onFail without opening it.
    /// </summary>
    private void Login(LoginDataVO loginDataVO, Action onFail) {
        if(Server.instance.isNetworking) {
            DataProxy dataProxy = (DataProxy)(Facade.RetrieveProxy("DataProxy"));
            SendNotification("E_ShowLoadingPage");
            if(dataProxy.oldGameData != null) {
                Server.instance.AppUpgradedDataRestore((s) => {
                    bool pass = false;
                    if (!string.IsNullOrEmpty(s)) {
                        ServerBaseData data = JsonHandler.Deserialize<ServerBaseData>(s);
                        if (data != null && string.IsNullOrEmpty(data.error)) {
                            dataProxy.DeleteOldSave();
                            // In this branch a login failure shows the error and runs onFail.
                            dataProxy.LoginPageLogin(
                                () => { dataProxy.OnLoginPageLoginSuccess(); },
                                (e) => {
                                    LoginErrorCallBack(e);
                                    onFail?.Invoke();
                                },
                                loginDataVO.name,
                                loginDataVO.password);
                            // pass only records that the restore succeeded and login started;
                            // login errors go to the error callback above, not to the null_error
                            // branch below.
                            pass = true;
                        }
                    }
                    // A failed restore stops the login: the loading page closes, a generic error
                    // is shown and onFail runs.
                    if (!pass) {
                        SendNotification("E_CloseLoadingPage");
                        SendNotification("E_ErrorPopUp", ErrorType.null_error);
                        onFail?.Invoke();
                    }
                }, dataProxy.GetUploadServerDatasFromOldSave(dataProxy.oldGameData));
            } else {
                dataProxy.LoginPageLogin(
                    () => { dataProxy.OnLoginPageLoginSuccess(); },
                    (s) => {
                        LoginErrorCallBack(s);
                        onFail?.Invoke();
                    },
                    loginDataVO.name,
                    loginDataVO.password);
            }
        } else { 
            SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
            onFail?.Invoke();
        }
    }
    /// <summary>
    /// Failure action for the normal login page: only the loading page is closed, and the login
    /// page stays in place.
    /// </summary>
    private void CloseLoginPage() {
        SendNotification("E_CloseLoadingPage");
    }
    /// <summary>
    /// Failure action that leaves the login page. Its mediator is removed, and E_ShowInitPage is
    /// passed as the close body, so it is sent when the loading page closes, or at once if none is
    /// registered.
    /// </summary>
    private void ToInitPage() {
        Facade.RemoveMediator("LoginMediator");
        SendNotification("E_CloseLoadingPage", new Notification("E_ShowInitPage"));
    }
}
