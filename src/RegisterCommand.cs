/*
 * Drives account registration by phone or email in two steps: a create request that sends a
 * verification code, then verification of that code, with a resend path in between. Each network
 * action shows the loading page and calls a Server method. Its callback deserialises the JSON
 * reply, maps done and error strings to popups or notifications, and closes the loading page. The
 * RegisterMediator holds the current verifying login: GoStepTwo hands it the first one, and resend
 * and retry-limit replies replace it through SetVerifyLogin. A successful verification removes the
 * mediator and offers to continue into login or go back to the login page.
 */
using UnityEngine;
using PelraVio;
using PureMVC.Interfaces;
using PureMVC.Patterns;

public class RegisterCommand : SimpleCommand {

    public RegisterCommand() { }

    public override void Execute(INotification noti) {
		// The page is built and shown only when no RegisterMediator is registered; a repeated show
		// notification while one exists does nothing.
		if (noti.Name == NotiConst.E_ShowRegisterPage) {
			if (!Facade.HasMediator(RegisterMediator.NAME)) {
				var registerMediator = new RegisterMediator();
				Facade.RegisterMediator(registerMediator);
				registerMediator.CreateView(UIRoot.ScreenDeafult);
				registerMediator.Init();
				registerMediator.Show();
			}
		}
        else if (noti.Name == NotiConst.E_PhoneRegister) {
            if (Server.instance.isNetworking) {
                SendNotification(NotiConst.E_ShowLoadingPage);
                var phone = (string)noti.Body;
                // Phone and email requests differ only in the type string; both replies go to
                // OnCreateUserRequestCallback.
                Server.instance.CreateUserRequest(OnCreateUserRequestCallback, "phone", phone);
            }
            else {
                SendNotification(NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
            }
        }
        else if (noti.Name == NotiConst.E_EmailRegister) {
            if (Server.instance.isNetworking) {
                SendNotification(NotiConst.E_ShowLoadingPage);
                var email = (string)noti.Body;
                Server.instance.CreateUserRequest(OnCreateUserRequestCallback, "email", email);
            }
            else {
                SendNotification(NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
            }
        }
        else if (noti.Name == NotiConst.E_RegisterVerify) {
            if (Server.instance.isNetworking) {
                SendNotification(NotiConst.E_ShowLoadingPage);
                // The body carries the verifying login from step one and the entered code; a
                // verify request is sent only for by values "phone" and "email".
                var serverVerifyLoginAndCode = (VerifyingLoginAndCode)noti.Body;
                if (serverVerifyLoginAndCode.verifyingLogin.by == "phone") {
                    SendVerfiyCreateUserByPhone(serverVerifyLoginAndCode);
                }
                else if (serverVerifyLoginAndCode.verifyingLogin.by == "email") {
                    SendVerfiyCreateUserByEmail(serverVerifyLoginAndCode);
                }
            }
            else {
                SendNotification(NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
            }
        }
        else if (noti.Name == NotiConst.E_RegisterResend) {
            if (Server.instance.isNetworking) {
                SendNotification(NotiConst.E_ShowLoadingPage);
                var verifyLogin = noti.Body as VerifyingLogin;
                // A resend needs only the v_id of the current verifying login; its reply goes to
                // SendCreateVerifCodeCallback.
                Server.instance.ResendCreateVerifCode(verifyLogin.v_id, SendCreateVerifCodeCallback);
            }
            else {
                SendNotification(NotiConst.E_ErrorPopUp, ErrorType.no_network_error);
            }
        }
    }

    /// <summary>
    /// Closes the loading page first, so every reply path below runs with it closed. A done reply
    /// moves the register page to step two with the verifying login built from the reply.
    /// </summary>
    void OnCreateUserRequestCallback(string result)
    {
        SendNotification(NotiConst.E_CloseLoadingPage);
        if (!string.IsNullOrEmpty(result)) {
            var data = JsonHandler.Deserialize<ServerVerifyingLogin>(result);
            if (data != null) {
                if (!string.IsNullOrEmpty(data.done)) {
                    GoStepTwo(data.GetVerifyingLogin());
                }
                else if (!string.IsNullOrEmpty(data.error)) {
                    // exceed_limits skips the field-name popups and sends E_ShowResetOver
                    // instead.
                    if (data.error != "exceed_limits") {
                        var chineseName = "";
                        // The field label comes from data.by; any by other than phone or email
                        // uses the combined label. For example, by "email" with error "in_use"
                        // shows the email label followed by the in-use text.
                        switch (data.by) {
                            case "phone":
                                chineseName = "手機號碼";
                                break;
                            case "email":
                                chineseName = "電郵地址";
                                break;
                            default:
                                chineseName = "手機號碼 / 電郵地址 ";
                                break;
                        }

                        // Only in_use and invalid_input show a popup; other error strings show
                        // nothing.
                        switch (data.error) {
                            case "in_use":
                                InUseError(chineseName);
                                break;
                            case "invalid_input":
                                InValidInputError(chineseName);
                                break;
                        }
                    }
                    else {
                        //超過驗證碼Limit
                        SendNotification(NotiConst.E_ShowResetOver);
                    }
                }
                else {
                    // A reply with neither done nor error shows the normal error, while a body
                    // that fails to deserialise shows the app error.
                    SendNotification(NotiConst.E_ErrorPopUp, ErrorType.normal_error);
                }
            }
            else {
                SendNotification(NotiConst.E_ErrorPopUp, ErrorType.app_error);
            }
        }
        else {
            SendNotification(NotiConst.E_ErrorPopUp, ErrorType.null_error);
        }
    }

    //==== utils ====
    void GoStepTwo(VerifyingLogin verifyLogin) {
        var registerMediator = (RegisterMediator)Facade.RetrieveMediator(RegisterMediator.NAME);
        registerMediator.GoStepTwo(verifyLogin);
    }

    void InUseError(string chineseTypeName) {
        SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
            title = "提交失敗",
            message = chineseTypeName + " 已被使用。",
            buttonCallbacks = new ActionStringPair[] {
                new ActionStringPair() {
                    name = "確認"
                }
            }
        });
    }

    void InValidInputError(string chineseTypeName) {
        SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
            title = "提交失敗",
            message = chineseTypeName + " 格式不正確。",
            buttonCallbacks = new ActionStringPair[] {
                new ActionStringPair() {
                    name = "確認"
                }
            }
        });
    }

    void InValidCodeError() {
        SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
            title = "驗證失敗",
            message = "驗證碼錯誤。",
            buttonCallbacks = new ActionStringPair[] {
                new ActionStringPair() {
                    name = "確認"
                }
            }
        });
    }

    /// <summary>
    /// Sends the entered code with the v_id from step one. A verified reply shows a success popup
    /// that presents verif_code as the login password, then removes the register page. On that path
    /// only the return button closes the loading page. Error replies show a popup and close the
    /// loading page.
    /// </summary>
    void SendVerfiyCreateUserByPhone(VerifyingLoginAndCode serverVerifyLoginAndCode)
    {
        Server.instance.VerifyCreateUser(serverVerifyLoginAndCode.verifyingLogin.v_id, serverVerifyLoginAndCode.verifyCode,
            (string s) => 
            {
                if (!string.IsNullOrEmpty(s))
                {
                    var serverVerifyLogin = JsonHandler.Deserialize<ServerVerifyingLogin>(s);
                    if (serverVerifyLogin != null)
                    {
                        if (serverVerifyLogin.done == "verified")
                        {
                            if (serverVerifyLogin.done == "verified")
                            {
                                cem(NotiConst.E_PopUpMessageBoxToNextAction, new PopUpVO() { title = "註冊成功", message = "<size=45>恭喜你已註冊成功!\n你的驗證碼 <color=#115b74>" + serverVerifyLogin.verif_code + " </color> 已經設定為你的登入密碼。</size>\n<size=35>如你需更改密碼，可到我的帳戶頁更改。</size>", buttonCallbacks = new ActionStringPair[] {
                                        new ActionStringPair() { name = "繼續", clickCallback = (BaseClickContent content) => {
                                            // Continue passes the account name from the reply's to
                                            // field and the code hashed with Sec.GetHashString,
                                            // while the return button below passes the code
                                            // unhashed to the login page.
                                            cem(NotiConst.E_LoginPageLoginFailToInitPage, new LoginDataVO(){ name=serverVerifyLogin.to, password=Sec.GetHashString(serverVerifyLogin.verif_code) });
                                                                                                                                                                               } },
                                        new ActionStringPair() { name = "回到登入頁", clickCallback = (BaseClickContent content) => {
                                            SendNotification(NotiConst.E_CloseLoadingPage);
                                            cem(NotiConst.E_ShowLoginPage, new LoginDataVO(){ name=serverVerifyLogin.to, password=serverVerifyLogin.verif_code });
                                                                                                                                                                               } }
                                }
                                });
                                // Removal happens right after the popup is sent; the button
                                // callbacks use only the captured reply, not the mediator.
                                CloseRegisterPage();
                            }
                        }
                        else if (!string.IsNullOrEmpty(serverVerifyLogin.error))
                        {
                            // invalid_code and any unlisted error both show the wrong-code popup.
                            if (serverVerifyLogin.error == "invalid_code")
                            {
                                InValidCodeError();
                            }
                            else if (serverVerifyLogin.error == "exceed_retry_limit")
                            {
                                // The reply's verifying login replaces the one stored in the
                                // mediator before the retry-limit popup is shown.
                                var registerMediator = Facade.RetrieveMediator(RegisterMediator.NAME) as RegisterMediator;
                                registerMediator.SetVerifyLogin(serverVerifyLogin.GetVerifyingLogin());
                                ExceedRetryLimit(serverVerifyLogin);
                            }
                            else if (serverVerifyLogin.error == "in_use")
                            {
                                InUseError("手機號碼");
                            }
                            else
                            {
                                InValidCodeError();
                               
                            }
                           // Each error branch closes the loading page after its popup.
                           cen(NotiConst.E_CloseLoadingPage);
                        }
                        else
                        {
                            // A reply with neither verified done nor an error, or one that fails
                            // to deserialise, shows the app error; an empty body shows the null
                            // error. All three close the loading page.
                            cem(NotiConst.E_ErrorPopUp, ErrorType.app_error);
                            cen(NotiConst.E_CloseLoadingPage);
                        }
                    }
                    else
                    {
                        cem(NotiConst.E_ErrorPopUp, ErrorType.app_error);
                        cen(NotiConst.E_CloseLoadingPage);
                    }
                }
                else
                {
                    cem(NotiConst.E_ErrorPopUp, ErrorType.null_error);
                    cen(NotiConst.E_CloseLoadingPage);
                }
            }
        );
    }

    /// <summary>
    /// Same flow as SendVerfiyCreateUserByPhone; only the in_use label and the popup notification
    /// name differ.
    /// </summary>
    void SendVerfiyCreateUserByEmail(VerifyingLoginAndCode serverVerifyLoginAndCode)
    {
        Server.instance.VerifyCreateUser(serverVerifyLoginAndCode.verifyingLogin.v_id, serverVerifyLoginAndCode.verifyCode,
            (string s) =>
            {
                if (!string.IsNullOrEmpty(s))
                {
                    var serverVerifyLogin = JsonHandler.Deserialize<ServerVerifyingLogin>(s);
                    if (serverVerifyLogin != null)
                    {
                        if (serverVerifyLogin.done == "verified")
                        {
                            if (serverVerifyLogin.done == "verified")
                            {
                                // Sent as E_PopUpMessageBox, unlike the phone version, which uses
                                // E_PopUpMessageBoxToNextAction.
                                cem(NotiConst.E_PopUpMessageBox, new PopUpVO() {
                                    title = "註冊成功",
                                    message = "<size=45>恭喜你已註冊成功!\n你的驗證碼 <color=#115b74>" + serverVerifyLogin.verif_code + " </color> 已經設定為你的登入密碼。</size>\n<size=35>如你需更改密碼，可到我的帳戶頁更改。</size>",
                                    buttonCallbacks = new ActionStringPair[]
                                    {
                                        new ActionStringPair() {
                                            name = "繼續",
                                            clickCallback = (BaseClickContent content) =>
                                            {
                                                cem(NotiConst.E_LoginPageLoginFailToInitPage, new LoginDataVO(){ name=serverVerifyLogin.to, password=Sec.GetHashString(serverVerifyLogin.verif_code) });
                                            }
                                        },
                                        new ActionStringPair() {
                                            name = "回到登入頁",
                                            clickCallback = (BaseClickContent content) =>
                                            {
                                                SendNotification(NotiConst.E_CloseLoadingPage);
                                                cem(NotiConst.E_ShowLoginPage, new LoginDataVO(){ name=serverVerifyLogin.to, password=serverVerifyLogin.verif_code });
                                            }
                                        }
                                    }
                                });
                                CloseRegisterPage();
                            }
                        }
                        else if (!string.IsNullOrEmpty(serverVerifyLogin.error))
                        {
                            if (serverVerifyLogin.error == "invalid_code")
                            {
                                InValidCodeError();
                            }
                            else if (serverVerifyLogin.error == "exceed_retry_limit")
                            {
                                var registerMediator = Facade.RetrieveMediator(RegisterMediator.NAME) as RegisterMediator;
                                registerMediator.SetVerifyLogin(serverVerifyLogin.GetVerifyingLogin());
                                ExceedRetryLimit(serverVerifyLogin);
                            }
                            else if (serverVerifyLogin.error == "in_use")
                            {
                                InUseError("電郵地址");
                            }
                            else
                            {
                                InValidCodeError();
                            }
                            cen(NotiConst.E_CloseLoadingPage);
                        }
                        else
                        {
                            cem(NotiConst.E_ErrorPopUp, ErrorType.app_error);
                            cen(NotiConst.E_CloseLoadingPage);
                        }
                    }
                    else
                    {
                        cem(NotiConst.E_ErrorPopUp, ErrorType.app_error);
                        cen(NotiConst.E_CloseLoadingPage);
                    }
                }
                else
                {
                    cem(NotiConst.E_ErrorPopUp, ErrorType.null_error);
                    cen(NotiConst.E_CloseLoadingPage);
                }
            }
        );
    }

    /// <summary>
    /// Handles the resend reply after closing the loading page. A done reply stores the new
    /// verifying login in the mediator and confirms the resend. request_denied asks to try later,
    /// exceed_resend_limit sends E_ShowResetOver, in_use names the field from data.by, and any
    /// other error shows the normal error. A reply with neither done nor error shows nothing.
    /// </summary>
    void SendCreateVerifCodeCallback(string result)
    {
        SendNotification(NotiConst.E_CloseLoadingPage);
        if (!string.IsNullOrEmpty(result)) {
            var data = JsonHandler.Deserialize<ServerVerifyingLogin>(result);
            if (data != null) {
                if (!string.IsNullOrEmpty(data.done)) {
                    var registerMediator = (RegisterMediator)Facade.RetrieveMediator(RegisterMediator.NAME);
                    registerMediator.SetVerifyLogin(data.GetVerifyingLogin());
                    SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
                        title = "提交成功",
                        message = "成功重發驗證碼。",
                        buttonCallbacks = new ActionStringPair[] {
                            new ActionStringPair() {
                                name = "確認"
                            }
                        }
                    });
                }
                else if (!string.IsNullOrEmpty(data.error)) {
                    if (data.error == "request_denied") {
                        SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
                            title = "提交失敗",
                            message = "請稍後再嘗試。",
                            buttonCallbacks = new ActionStringPair[] {
                                new ActionStringPair() {
                                    name = "確認"
                                }
                            }
                        });
                    }
                    else if(data.error == "exceed_resend_limit") {
                        SendNotification(NotiConst.E_ShowResetOver);
                    }
                    else if (data.error == "in_use")
                    {
                        if(data.by == "phone")
                        {
                            InUseError("手機號碼");
                        }else if(data.by == "email")
                        {
                            InUseError("電郵地址");
                        }
                        else
                        {
                            InUseError("手機號碼 / 電郵地址");
                        }
                    }else {
                        SendNotification(NotiConst.E_ErrorPopUp, ErrorType.normal_error);
                    }
                }
            }
            else {
                SendNotification(NotiConst.E_ErrorPopUp, ErrorType.app_error);
            }
        }
        else {
            SendNotification(NotiConst.E_ErrorPopUp, ErrorType.null_error);
        }
    }

    /// <summary>
    /// Chooses the message by whether the reply's done equals "done". If it does, the text says a
    /// new code was sent through the channel named by by: phone, email, or both when by is neither.
    /// Otherwise it asks the user to resend a code later.
    /// </summary>
    void ExceedRetryLimit(ServerVerifyingLogin serverVerifyLogin)
    {
        if(serverVerifyLogin.done == "done")
        {
            string via = serverVerifyLogin.by == "phone" ? "手機" : (serverVerifyLogin.by == "email" ? "電郵" : "電郵 / 手機");
            SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
                title = "錯誤",
                message = "超過重試驗證碼上限，你的驗證碼已失效，\n新的驗證碼已發送到你的" + via,
                buttonCallbacks = new ActionStringPair[] {
                    new ActionStringPair() {
                        name = "確認"
                    }
                }
            });
        }
        else
        {
            SendNotification(NotiConst.E_PopUpMessageBox, new PopUpVO() {
                title = "錯誤",
                message = "超過重試驗證碼上限，請稍後重發驗證碼。",
                buttonCallbacks = new ActionStringPair[] {
                    new ActionStringPair() {
                        name = "確認"
                    }
                }
            });
        }
    }

    void CloseRegisterPage() {
        Facade.RemoveMediator(RegisterMediator.NAME);
    }
    /// <summary>
    /// cem and cen only forward to SendNotification, with and without a body.
    /// </summary>
    void cem(string notificationName, object body) {
        SendNotification(notificationName, body);
    }

    void cen(string notificationName) {
        SendNotification(notificationName);
    }
}
