/*
 * Handles email and phone verification notifications from the account settings page and the link
 * page. Adding, confirming, resending and removing a contact each go through one server helper.
 * Each helper checks networking, shows the loading page, parses the JSON reply, updates DataProxy,
 * shows a popup and then calls a success callback chosen by Execute. The two pages share the same
 * helpers and differ only in that callback: the settings page updates AcountMediator, and the link
 * page updates LinkVerifyMediator or LinkPageMediator. Server error codes are mapped to the shared
 * popup helpers at the end of the class.
 */
using System;
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using PelraVio;

/// <summary>
/// The class has no fields, so every call fetches the proxies and mediators it needs from the
/// Facade by name.
/// </summary>
public class VerfiyCommand : SimpleCommand
{
    /// <summary>
    /// The type of noti.Body depends on the name: a string for the email and phone confirm events,
    /// VerifyingLoginAndCode for code confirmation, and VerifyingLogin for resend and remove. A
    /// body of another type throws InvalidCastException at the cast. Names that match no branch are
    /// ignored.
    /// </summary>
    public override void Execute(INotification noti)
    {
        if (noti.Name == "E_OnClickEmailVerfity")
        {
            // Opens the verify view with whatever pending verification DataProxy currently stores
            // for email, so a previously requested code can still be entered.
            AcountMediator acountMediator = (AcountMediator)Facade.RetrieveMediator("AcountMediator");
            acountMediator.OpenVerfity(GetVerifyingLogin(PublicEnum.VerifyLoginType.email), PublicEnum.VerifyLoginType.email);
        }
        else if (noti.Name == "E_OnClickPhoneVerfity")
        {
            AcountMediator acountMediator = (AcountMediator)Facade.RetrieveMediator("AcountMediator");
            acountMediator.OpenVerfity(GetVerifyingLogin(PublicEnum.VerifyLoginType.phone), PublicEnum.VerifyLoginType.phone);
        }
        #region 設定頁
        else if (noti.Name == "E_EmailVerfityConfirmInAcountPage")
        {
            string verfityEmail = (string)noti.Body;
            // The settings-page and link-page branches issue the same server request; only the
            // callback passed here decides which page is refreshed on success.
            RequestVerfity(PublicEnum.VerifyLoginType.email, verfityEmail, OnRequestSuccessInAcountPage);
        }
        else if (noti.Name == "E_PhoneVerfityConfirmInAcountPage")
        {
            string verfityPhone = (string)noti.Body;
            RequestVerfity(PublicEnum.VerifyLoginType.phone, verfityPhone, OnRequestSuccessInAcountPage);
        }
        else if (noti.Name == "E_VerfityCodeConfirmInAcountPage")
        {
            VerifyingLoginAndCode verifyingLoginAndCode = (VerifyingLoginAndCode)noti.Body;
            ConfirmVerifyCode(verifyingLoginAndCode, OnVerifySuccessInAcountPage);
        }
        else if (noti.Name == "E_ResendVerfityInAcountPage")
        {
            VerifyingLogin verifyingLogin = (VerifyingLogin)noti.Body;
            ResendVerify(verifyingLogin, OnResendSuccessInAcountPage);
        }
        else if (noti.Name == "E_RemoveVerfityInAcountPage")
        {
            VerifyingLogin verifyingLogin = (VerifyingLogin)noti.Body;
            OnClickRemoveVerify(verifyingLogin, OnRemoveSuccessInAcountPage);
        }
        #endregion

        #region 連結頁
        else if (noti.Name == "E_EmailVerfityConfirmInLinkPage")
        {
            string verfityEmail = (string)noti.Body;
            RequestVerfity(PublicEnum.VerifyLoginType.email, verfityEmail, OnRequestSuccessInLinkPage);
        }
        else if (noti.Name == "E_PhoneVerfityConfirmInLinkPage")
        {
            string verfityPhone = (string)noti.Body;
            RequestVerfity(PublicEnum.VerifyLoginType.phone, verfityPhone, OnRequestSuccessInLinkPage);
        }
        else if (noti.Name == "E_VerfityCodeConfirmInLinkPage")
        {
            VerifyingLoginAndCode verifyingLoginAndCode = (VerifyingLoginAndCode)noti.Body;
            ConfirmVerifyCode(verifyingLoginAndCode, OnVerifySuccessInLinkPage);
        }
        else if (noti.Name == "E_ResendVerfityInLinkPage")
        {
            VerifyingLogin verifyingLogin = (VerifyingLogin)noti.Body;
            ResendVerify(verifyingLogin, OnResendSuccessInLinkPage);
        }
        else if (noti.Name == "E_RemoveVerfityInLinkPage")
        {
            VerifyingLogin verifyingLogin = (VerifyingLogin)noti.Body;
            OnClickRemoveVerify(verifyingLogin, OnRemoveSuccessInLinkPage);
        }
        #endregion
    }

    /// <summary>
    /// VerifyLoginType.ToString yields the enum member name, for example "email", which is also the
    /// key DataProxy uses to store pending verifications.
    /// </summary>
    private VerifyingLogin GetVerifyingLogin(PublicEnum.VerifyLoginType verifyLoginType)
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        return dataProxy.GetVerifyingLogin(verifyLoginType.ToString());
    }

    /// <summary>
    /// Asks the server to attach a new email or phone to the current member and send it a code.
    /// onSuccess runs only when the reply has both done and by set.
    /// </summary>
    private void RequestVerfity(PublicEnum.VerifyLoginType inputType, string inputValue, Action<ServerVerifyingLogin> onSuccess)
    {
        if (Server.instance.isNetworking)
        {
            DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
            string memberId = dataProxy.GetMember().m_id;
            SendNotification("E_ShowLoadingPage");
            // The reply lambda captures dataProxy and inputType, so they are read again when the
            // reply arrives, not when the request is sent.
            Server.instance.MemberAddLoginInfoRequest(memberId, inputType.ToString(), inputValue, (result) =>
            {
                if (!string.IsNullOrEmpty(result))
                {
                    ServerVerifyingLogin serverVerifyingLogin = JsonHandler.Deserialize<ServerVerifyingLogin>(result);
                    if (serverVerifyingLogin != null)
                    {
                        if (!string.IsNullOrEmpty(serverVerifyingLogin.done) && !string.IsNullOrEmpty(serverVerifyingLogin.by))
                        {
                            // Stores the pending verification before onSuccess runs, so the
                            // settings-page callback's SaveLocalData persists this record.
                            dataProxy.UpdateVerifyLogin(serverVerifyingLogin);
                            if (serverVerifyingLogin.by == "phone")
                                SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "新增手機號碼", message = "我們已發送認證碼至你的手機短訊", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
                            else if (serverVerifyingLogin.by == "email")
                                SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "新增電郵", message = "我們已發送認證碼至你的電郵", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });

                            if (onSuccess != null)
                                onSuccess(serverVerifyingLogin);
                        }
                        else if (!string.IsNullOrEmpty(serverVerifyingLogin.error))
                        {
                            // "exceed_edit_limit" and "exceed_limits" both show the same
                            // edit-limit popup.
                            if (serverVerifyingLogin.error == "exceed_edit_limit")
                                ExceedEditLimit();
                            else if (serverVerifyingLogin.error == "exceed_limits")
                                ExceedEditLimit();
                            else if (serverVerifyingLogin.error == "in_use")
                                InUse(inputType.ToString());
                            else
                                SendNotification("E_ErrorPopUp", ErrorType.normal_error);

                        }
                        else
                            SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                    }
                    else
                        SendNotification("E_ErrorPopUp", ErrorType.unknown_error);
                }
                else
                    SendNotification("E_ErrorPopUp", ErrorType.null_error);
                // Runs after every reply branch, closing the loading page opened above; the
                // no-network branch never opened it.
                SendNotification("E_CloseLoadingPage");
            });
        }
        else
        {
            SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
        }
    }
    /// <summary>
    /// Persists the stored record, marks the login as not yet verified (false), and reopens the
    /// verify view. Enum.Parse is case-sensitive and throws ArgumentException if by is not a
    /// VerifyLoginType member name.
    /// </summary>
    private void OnRequestSuccessInAcountPage(ServerVerifyingLogin serverVerifyingLogin)
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        dataProxy.SaveLocalData();
        AcountMediator acountMediator = (AcountMediator)Facade.RetrieveMediator("AcountMediator");
        VerifyingLogin verifyingLogin = serverVerifyingLogin.GetVerifyingLogin();
        acountMediator.SetVerifyLogin(verifyingLogin, false);
        acountMediator.OpenVerfity(verifyingLogin, (PublicEnum.VerifyLoginType)Enum.Parse(typeof(PublicEnum.VerifyLoginType), verifyingLogin.by));
    }
    /// <summary>
    /// On the link page only the verify mediator is refreshed; local data is not saved here.
    /// </summary>
    private void OnRequestSuccessInLinkPage(ServerVerifyingLogin serverVerifyingLogin)
    {
        VerifyingLogin verifyingLogin = serverVerifyingLogin.GetVerifyingLogin();
        LinkVerifyMediator linkVerifyMediator = (LinkVerifyMediator)Facade.RetrieveMediator("LinkVerifyMediator");
        linkVerifyMediator.SetVerifyLogin(verifyingLogin, (PublicEnum.VerifyLoginType)Enum.Parse(typeof(PublicEnum.VerifyLoginType), verifyingLogin.by));
    }
    /// <summary>
    /// Submits the entered code for the pending verification identified by v_id. On success the
    /// reply's to value becomes a confirmed phone or email in DataProxy.
    /// </summary>
    private void ConfirmVerifyCode(VerifyingLoginAndCode verifyingLoginAndCode, Action<ServerVerifyingLogin> onSuccess)
    {
        if (Server.instance.isNetworking)
        {
            SendNotification("E_ShowLoadingPage");
            Server.instance.VerifyMemberEditLoginInfo(verifyingLoginAndCode.verifyingLogin.v_id, verifyingLoginAndCode.verifyCode, (result) =>
            {
                if (!string.IsNullOrEmpty(result))
                {
                    ServerVerifyingLogin serverVerifyingLogin = JsonHandler.Deserialize<ServerVerifyingLogin>(result);
                    if (serverVerifyingLogin != null)
                    {
                        //verified	已認証
                        if (serverVerifyingLogin.done == "verified")
                        {
                            // A verified reply with an empty by does nothing further in this
                            // branch.
                            if (!string.IsNullOrEmpty(serverVerifyingLogin.by))
                            {
                                DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
                                // byText stays empty if by is neither "phone" nor "email"; in that
                                // case no contact is added and the message shows a blank.
                                string byText = string.Empty;
                                //新增資料後移除驗證頁面
                                switch (serverVerifyingLogin.by)
                                {
                                    case "phone":
                                        byText = "手機號碼";
                                        dataProxy.AddPhone(serverVerifyingLogin.to);
                                        break;
                                    case "email":
                                        byText = "電郵地址";
                                        dataProxy.AddEmail(serverVerifyingLogin.to);
                                        break;
                                }
                                // Order matters here: the confirmed contact is added, the pending
                                // record is removed, and data is saved before onSuccess, so
                                // callbacks see the final state.
                                SendNotification("E_PopUpMessageBoxToNextAction", new PopUpVO() { title = "認證成功", message = string.Format("你的{0}已成功連結智活無限。", byText), buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
                                dataProxy.RemoveVerifyLogin(serverVerifyingLogin.by);
                                dataProxy.SaveLocalData();
                                // Called without a null check, unlike the other helpers, so a
                                // callback must always be supplied.
                                onSuccess(serverVerifyingLogin);
                            }
                        }
                        else if (!string.IsNullOrEmpty(serverVerifyingLogin.error))
                        {
                            // Error branches close the loading page themselves. On success the
                            // loading page is left for the callback to close.
                            SendNotification("E_CloseLoadingPage");
                            if (serverVerifyingLogin.error == "invalid_code")
                            {
                                SendNotification("E_PopUpMessageBoxToNextAction", new PopUpVO() { title = "認證失敗", message = string.Format("認證碼錯誤。"), buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
                            }
                            else if (serverVerifyingLogin.error == "exceed_retry_limit")
                            {
                                // Passes the whole reply because the popup depends on its resend
                                // field.
                                ExceedRetryLimit(serverVerifyingLogin);
                            }
                            else if (serverVerifyingLogin.error == "in_use")
                            {
                                InUse(serverVerifyingLogin.by);
                            }
                            else if (serverVerifyingLogin.error == "exceed_edit_limit")
                            {
                                ExceedEditLimit();
                            }
                            else if (serverVerifyingLogin.error == "exceed_limit")
                            {
                                // "exceed_limit" maps to a different popup than
                                // "exceed_edit_limit".
                                ExceedLimit();
                            }
                            else
                            {
                                SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                            }
                        }
                        else
                        {
                            SendNotification("E_CloseLoadingPage");
                            SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                        }
                    }
                    else
                    {
                        SendNotification("E_CloseLoadingPage");
                        SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                    }
                }
                else
                {
                    SendNotification("E_CloseLoadingPage");
                    SendNotification("E_ErrorPopUp", ErrorType.null_error);
                }
            });
        }
        else
        {
            // Nothing was shown yet, so closing the loading page here has no visible effect before
            // the error popup.
            SendNotification("E_CloseLoadingPage");
            SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
        }
    }
    /// <summary>
    /// Marks the login as verified (true) and closes the loading page that ConfirmVerifyCode left
    /// open on success.
    /// </summary>
    private void OnVerifySuccessInAcountPage(ServerVerifyingLogin serverVerifyingLogin)
    {
        AcountMediator acountMediator = (AcountMediator)Facade.RetrieveMediator("AcountMediator");
        acountMediator.SetVerifyLogin(serverVerifyingLogin.GetVerifyingLogin(), true);
        SendNotification("E_CloseLoadingPage");
    }
    /// <summary>
    /// On the link page a successful verification completes login: DataProxy continues the login
    /// flow, then both link-page mediators are removed.
    /// </summary>
    private void OnVerifySuccessInLinkPage(ServerVerifyingLogin serverVerifyingLogin)
    {
        DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
        dataProxy.OnLoginPageLoginSuccess();
        Facade.RemoveMediator("LinkVerifyMediator");
        Facade.RemoveMediator("LinkPageMediator");
    }

    /// <summary>
    /// Asks the server to send a new code for the pending verification v_id.
    /// </summary>
    private void ResendVerify(VerifyingLogin verifyingLogin, Action<ServerVerifyingLogin> onSuccess)
    {
        if (Server.instance.isNetworking)
        {
            SendNotification("E_ShowLoadingPage");
            Server.instance.ResendAddLoginInfoVcode(verifyingLogin.v_id, (result) =>
            {
                // Unlike the other helpers, the loading page is closed as soon as any reply
                // arrives, before parsing.
                SendNotification("E_CloseLoadingPage");
                if (!string.IsNullOrEmpty(result))
                {
                    ServerVerifyingLogin serverVerifyingLogin = JsonHandler.Deserialize<ServerVerifyingLogin>(result);
                    if (serverVerifyingLogin != null)
                    {
                        // Success here also needs by and to set; if done is set but either is
                        // empty, no popup or callback follows.
                        if (!string.IsNullOrEmpty(serverVerifyingLogin.done))
                        {
                            if (!string.IsNullOrEmpty(serverVerifyingLogin.by) && !string.IsNullOrEmpty(serverVerifyingLogin.to))
                            {
                                if (serverVerifyingLogin.by == "phone")
                                    SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "新增手機", message = "我們已重發認證碼至你的手機短訊", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
                                else if (serverVerifyingLogin.by == "email")
                                    SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "新增電郵", message = "我們已重發認證碼至你的電郵。", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });

                                if (onSuccess != null)
                                    onSuccess(serverVerifyingLogin);
                            }
                        }
                        else if (!string.IsNullOrEmpty(serverVerifyingLogin.error))
                        {
                            // "request_denied" and "exceed_resend_limits" show separate popups,
                            // one for too many requests and one for the resend cap.
                            if (serverVerifyingLogin.error == "request_denied")
                                SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "認證失敗", message = "重新發送要求次數過多。", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
                            else if (serverVerifyingLogin.error == "exceed_resend_limits")
                                SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "認證失敗", message = "重新發送認證碼次數 超過上限", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
                            else if (serverVerifyingLogin.error == "in_use")
                                InUse(serverVerifyingLogin.by);
                            else
                                SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                        }
                        else if (!string.IsNullOrEmpty(serverVerifyingLogin.error_verifsend))
                        {
                            // error_verifsend is checked only when both done and error are empty;
                            // it means the code could not be delivered to the given contact.
                            SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "認證失敗", message = "無法發送認證電郵或短信，請確定你輸入的資料無誤", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
                        }
                        else
                            SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                    }
                    else
                        SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                }
                else
                    SendNotification("E_ErrorPopUp", ErrorType.null_error);
            });
        }
        else
        {
            SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
        }
    }
    /// <summary>
    /// Saves the refreshed pending record locally and refreshes the settings view as still
    /// unverified.
    /// </summary>
    private void OnResendSuccessInAcountPage(ServerVerifyingLogin serverVerifyingLogin)
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        dataProxy.UpdateVerifyLogin(serverVerifyingLogin);
        dataProxy.SaveLocalData();
        AcountMediator acountMediator = (AcountMediator)Facade.RetrieveMediator("AcountMediator");
        VerifyingLogin verifyingLogin = serverVerifyingLogin.GetVerifyingLogin();
        acountMediator.SetVerifyLogin(serverVerifyingLogin.GetVerifyingLogin(), false);
    }
    /// <summary>
    /// Refreshes only in-memory data and the link verify view; nothing is saved locally here.
    /// </summary>
    private void OnResendSuccessInLinkPage(ServerVerifyingLogin serverVerifyingLogin)
    {
        DataProxy dataProxy = (DataProxy)Facade.RetrieveProxy("DataProxy");
        dataProxy.UpdateVerifyLogin(serverVerifyingLogin);
        LinkVerifyMediator linkVerifyMediator = (LinkVerifyMediator)Facade.RetrieveMediator("LinkVerifyMediator");
        linkVerifyMediator.SetVerifyLogin(serverVerifyingLogin.GetVerifyingLogin(), (PublicEnum.VerifyLoginType)Enum.Parse(typeof(PublicEnum.VerifyLoginType), serverVerifyingLogin.by));
    }

    /// <summary>
    /// Shows a confirmation dialog. Only the first button is wired to OnComfirmRemoveVerify; the
    /// second closes the dialog without a callback. The contact value is embedded in Unity
    /// rich-text colour tags.
    /// </summary>
    private void OnClickRemoveVerify(VerifyingLogin verifyingLogin, Action<string> onSuccess)
    {
        SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "取消認證", message = "你確定要取消認證<color=#115b74> " + verifyingLogin.to + " </color>嗎？", buttonCallbacks = new ActionStringPair[] {
            new ActionStringPair() { name = "是", clickCallback = (content) =>OnComfirmRemoveVerify(verifyingLogin, onSuccess) },
            new ActionStringPair() { name = "否" }
        } });
    }
    /// <summary>
    /// Deletes a contact from the member by type and value. The reply is parsed as ServerBaseData
    /// because only its done and error fields are read.
    /// </summary>
    private void OnComfirmRemoveVerify(VerifyingLogin verifyingLogin, Action<string> onSuccess)
    {
        if (Server.instance.isNetworking)
        {
            SendNotification("E_ShowLoadingPage");
            DataProxy dataProxy = Facade.RetrieveProxy("DataProxy") as DataProxy;
            Member member = dataProxy.GetMember();
            Server.instance.MemberDeleteLoginInfoRequest(member.m_id, verifyingLogin.by, verifyingLogin.to, (s) =>
            {
                SendNotification("E_CloseLoadingPage");
                if (!string.IsNullOrEmpty(s))
                {
                    ServerBaseData data = JsonHandler.Deserialize<ServerBaseData>(s);
                    if (data != null)
                    {
                        if (!string.IsNullOrEmpty(data.done))
                        {
                            SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "更改成功", message = "你已成功取消認證。", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
                            // Removes the pending record from memory only; SaveLocalData is not
                            // called on this path.
                            dataProxy.RemoveVerifyLogin(verifyingLogin.by);
                            // Passes by so the page callback knows which contact row to reset.
                            if (onSuccess != null)
                                onSuccess(verifyingLogin.by);
                        }
                        else if (!string.IsNullOrEmpty(data.error))
                        {
                            if (data.error == "info_not_found")
                            {//info_not_found	找不到該聯絡方法
                                SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "更改失敗", message = "找不到相關資料。", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
                            }
                            else if (data.error == "permission_denied")
                            {//permission_denied	被拒
                                SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "更改失敗", message = "修改要求被拒。", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
                            }
                            else if (data.error == "member_not_found")
                            {
                                SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "更改失敗", message = "找不到此帳戶。", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
                            }
                            else
                                SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                        }
                    }
                    else
                        SendNotification("E_ErrorPopUp", ErrorType.normal_error);
                }
                else
                    SendNotification("E_ErrorPopUp", ErrorType.null_error);
            });
        }
        else
        {
            SendNotification("E_ErrorPopUp", ErrorType.no_network_error);
        }
    }
    /// <summary>
    /// Closes the verify view first, then clears the settings row for that contact type.
    /// </summary>
    private void OnRemoveSuccessInAcountPage(string by)
    {
        AcountMediator acountMediator = Facade.RetrieveMediator("AcountMediator") as AcountMediator;
        acountMediator.CloseVerifyView();
        acountMediator.ResetVerifyLogin(by);
    }
    /// <summary>
    /// Drops the verify mediator, resets the link page row, then sends E_LinkingPage.
    /// </summary>
    private void OnRemoveSuccessInLinkPage(string by)
    {
        Facade.RemoveMediator("LinkVerifyMediator");
        LinkPageMediator linkPageMediator = (LinkPageMediator)Facade.RetrieveMediator("LinkPageMediator");
        linkPageMediator.ResetVerifyLogin(by);
        SendNotification("E_LinkingPage");
    }

    /// <summary>
    /// Example: by "phone" names the phone number in the message; null or any other value names
    /// both phone and email.
    /// </summary>
    private void InUse(string by)
    {
        string inUseText = null;
        if (by == "phone")
        {
            inUseText = "手機號碼";
        }
        else if (by == "email")
        {
            inUseText = "電郵地址";
        }
        else
        {
            inUseText = "手機號碼 / 電郵地址";
        }
        SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "認證失敗", message = string.Format("{0} 已被使用。", inUseText), buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
    }
    /// <summary>
    /// Used both for edit-limit errors from adding a contact and for edit-limit errors from
    /// confirming a code.
    /// </summary>
    private void ExceedEditLimit()
    {
        SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "認證失敗", message = "重新輸入次數超過上限", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
    }
    /// <summary>
    /// Shown only for "exceed_limit" during code confirmation; the message includes contact details
    /// for support.
    /// </summary>
    private void ExceedLimit()
    {
        SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "認證失敗", message = "已超過重試及重發上限，如有需要請聯絡我們。\nWhatsapp：<color=#115b74>5550 0100</color>\nWeChat：<color=#115b74>5550 0100</color>\n電話：<color=#115b74>5550 0101</color>\n", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
    }
    /// <summary>
    /// resend "done" means the server has already voided the old code and sent a new one, so the
    /// popup names where it went. Example: by "email" produces the email wording. Any other resend
    /// value tells the user to request a new code later.
    /// </summary>
    private void ExceedRetryLimit(ServerVerifyingLogin serverVerifyingLogin)
    {
        if (serverVerifyingLogin.resend == "done")
        {
            string byText = null;
            if (serverVerifyingLogin.by == "phone")
            {
                byText = "手機";
            }
            else if (serverVerifyingLogin.by == "email")
            {
                byText = "電郵";
            }
            else
            {
                byText = "手機 / 電郵";
            }

            SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "認證失敗", message = string.Format("超過重試驗證碼上限，您的驗證碼已失效，\n新的驗證碼已發到你的{0}", byText), buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確定" } } });
        }
        else
            SendNotification("E_PopUpMessageBox", new PopUpVO() { title = "錯誤", message = "超過重試驗證碼上限，請稍後重發驗證碼。", buttonCallbacks = new ActionStringPair[] { new ActionStringPair() { name = "確認" } } });
    }
}
