/*
 * Wraps the app's HTTP server calls in one MonoBehaviour that other code reaches through the
 * static instance. Each public API method builds a fresh dictionary of fields and hands it to
 * PostHolaObject, which appends the client, version, device model and current time. PostHolaObject
 * then starts a coroutine chain: WaitForResponse serializes the body to JSON and
 * SubWaitForResponse sends it through Sec, polls until done or timed out, and passes the result
 * string to the caller's handler. The version check uses a separate GET path (Wget), and file
 * downloads use a third path with no timeout. Every callback runs later, on the main thread, after
 * a coroutine finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PelraVio;

/// <summary>
/// All requests run as coroutines started on this component, so deactivating or destroying its
/// GameObject stops any request still in flight, and that request's handler never fires.
/// </summary>
public class Server : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no check for an existing value, so if several Server objects exist, the
    /// last one to wake replaces the earlier ones.
    /// </summary>
    public static Server instance;
    /// <summary>
    /// Handle of the pending delayed version check, so RetryCheckVersion and
    /// TryStopRetryVersionChecking can keep at most one scheduled at a time.
    /// </summary>
    Coroutine coRetryVersionChecking;
    Action<bool> OnNetworkStatChanged; //param= isNetworking;
    /// <summary>
    /// Read on every request rather than cached, so a change to APP_SERVER_URL affects later calls;
    /// the fallback is used only when the variable is unset (null).
    /// </summary>
    string baseUrl
    {
        // Endpoint paths are appended directly (baseUrl + "account/login"), so this value must end
        // with "/" for the paths to join correctly.
        get
        {   
            return Environment.GetEnvironmentVariable("APP_SERVER_URL") ?? "https://api.server.example/v1.10/";
        }
    }
    /// <summary>
    /// Default timeout in seconds for Wget and for most POSTs; a few calls pass their own value,
    /// such as 60 for the upgrade restore and 10 for game records.
    /// </summary>
    float timeOutTime { get { return 30f; } }
    /// <summary>
    /// Only reports whether the device has a network interface reachable; it does not prove the
    /// server answers, so requests can still time out when this is true.
    /// </summary>
    public bool isNetworking { get { return Application.internetReachability != NetworkReachability.NotReachable; } }
    
    /// <summary>
    /// Runs before any API call can be made, so the save and image folders from AppConst are
    /// prepared before other code uses them.
    /// </summary>
    void Awake ()
    {
        instance = this;

        FS.CreateDirectoryIfMissing(AppConst.SaveFolder);
        FS.CreateDirectoryIfMissing(AppConst.pSaveFolder);
        FS.CreateDirectoryIfMissing(AppConst.ImageFolder);
    }

    void Update ()
    {
    }

    // ************************* Server Api *************************
    public void AppUpgradedDataRestore(Action<string> handler, OldSaveUploadServerDatas oldSaveUploadServerDatas)
    {
        // The log check comes first so the message is built only when server logging is switched
        // on; every API method below follows the same pattern.
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::AppUpgradedDataRestore", null); 
        }
        Dictionary<string, object> request = new Dictionary<string, object>();
        // With no old data, the body holds only the common fields PostHolaObject adds;
        // previous_version is sent only alongside datas.
        if(oldSaveUploadServerDatas!=null)
        {
            request.Add("datas", oldSaveUploadServerDatas);
            request.Add("previous_version", "v1.6.0");
        }
        // Uses a 60-second timeout instead of the 30-second default, leaving room for a large
        // restore payload.
        PostHolaObject("brainastic/appUpgradedDataRestore", request, handler, 60f);
    }

    public void OTMemberLogin(Dictionary<string, object> request, string m_id, int? unit_id, string refCode, NewSaveUploadServerDatas datas, Action<string> handler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::OTMemberLogin", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        // The login mode here is fixed, unlike LoginPageLogin, which derives it from the
        // username's format.
        string login_mode = "ot_member_ref_code";
        dict.Add("login_mode", login_mode);
        dict.Add("m_id", m_id);
        // unit_id is nullable and the key is added even when it is null, so the body always
        // carries unit_id and ref_code.
        dict.Add("unit_id", unit_id);
        dict.Add("ref_code", refCode);
        dict.Add("data_request", request);
        // datas is sent only when present; AutoLogin, in contrast, always adds the key even when
        // it is null.
        if(datas != null){
            dict.Add("datas", datas);
        }
        PostHolaObject("account/unitlogin", dict, handler, timeOutTime);
    }

    public void LoginPageLogin(Dictionary<string, object> request, string username, string password, NewSaveUploadServerDatas datas, Action<string> handler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::LoginPageLogin", null);
        }

        Dictionary<string, object> dict = new Dictionary<string, object>();
        string login_mode = null;
        // The checks run in order and the first match wins: an email-shaped value is sent as
        // "email" before any phone or username test, and a value that passes none of the three
        // checks falls back to "m_id".
        if(Validation.isEmail(username))
        {
            login_mode = "email";
        }
        else if(Validation.isPhone(username))
        {
            login_mode = "phone";
        }
        else if(Validation.isUsername(username))
        {
            login_mode = "username";
        }
        else
        {
            login_mode = "m_id";
        }
        dict.Add("login_mode", login_mode);
        // username and password are added only when non-null, so a caller may omit either and the
        // server receives no key for it.
        if(username!=null)
        {
            dict.Add("username", username);
        }
        if(password!=null)
        {
            dict.Add("password", password);
        }
        dict.Add("data_request", request);
        if(datas != null){
            dict.Add("datas", datas);
        }
        // The MAC address from NetworkTool is attached to this request and to the other
        // device-bound logins, but not to the account-edit calls.
        dict.Add("mac_addr", NetworkTool.GetMacAddress());
        PostHolaObject("account/login", dict, handler, timeOutTime);
    }

    /// <summary>
    /// Same login_mode choice as LoginPageLogin against the same endpoint, but it never sends
    /// datas, and it adds username and password even when they are null.
    /// </summary>
    public void OldSaveLogin(Dictionary<string, object> request , string username, string password, Action<string> handler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::OldSaveLogin", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        string login_mode = null;
        if(Validation.isEmail(username))
        {
            login_mode = "email";
        }
        else if(Validation.isPhone(username))
        {
            login_mode = "phone";
        }
        else if(Validation.isUsername(username))
        {
            login_mode = "username";
        }
        else
        {
            login_mode = "m_id";
        }
        dict.Add("login_mode", login_mode);
        dict.Add("username", username);
        dict.Add("password", password);
        dict.Add("data_request", request);
        dict.Add("mac_addr", NetworkTool.GetMacAddress());
        PostHolaObject("account/login", dict, handler, timeOutTime);
    }

    /// <summary>
    /// Always uses login_mode "auto" and sends data_versions together with datas, even when datas
    /// is null, so the server gets both keys on every auto-login.
    /// </summary>
    public void AutoLogin(Dictionary<string, object> request, string username, string password, NewSaveUploadServerDatas datas, DataVersions dataVersions, Action<string> handler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::AutoLogin", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("username", username);
        dict.Add("password", password);
        dict.Add("login_mode", "auto");
        dict.Add("data_request", request);
        dict.Add("data_versions", dataVersions);
        dict.Add ("datas", datas);
        dict.Add("mac_addr", NetworkTool.GetMacAddress());
        PostHolaObject("account/login", dict, handler, timeOutTime);
    }

    /// <summary>
    /// fb logins post to "account/fblogin/", with a trailing slash, rather than "account/login";
    /// this one sends the token and includes datas only when it is non-null.
    /// </summary>
    public void LoginPageFBLogin(Dictionary<string, object> request, string fbid , string fbToken, NewSaveUploadServerDatas datas, Action<string> handler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::LoginPageFBLogin", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("fbid", fbid);
        dict.Add("fb_token", fbToken);
        dict.Add("login_mode", "fb");
        dict.Add("data_request", request);
        if(datas!=null){dict.Add("datas", datas);}
        dict.Add("mac_addr", NetworkTool.GetMacAddress());
        PostHolaObject("account/fblogin/", dict, handler, timeOutTime);
    }
    /// <summary>
    /// Sends only fbid with no token and no datas, against the same endpoint as LoginPageFBLogin.
    /// </summary>
    public void OldSaveFBLogin(Dictionary<string, object> request, string fbid, Action<string> handler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::OldSaveFBLogin", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("login_mode", "fb");
        dict.Add("fbid", fbid);
        dict.Add("data_request", request);
        dict.Add("mac_addr", NetworkTool.GetMacAddress());
        PostHolaObject("account/fblogin/", dict, handler, timeOutTime);
    }

    /// <summary>
    /// Same endpoint as the other fb logins, but login_mode is "auto" and data_versions is
    /// included, with datas always present as a key.
    /// </summary>
    public void AutoFBLogin(Dictionary<string, object> request, string fbid, NewSaveUploadServerDatas datas, DataVersions dataVersions, Action<string> handler) {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::AutoFBLogin", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("fbid", fbid);
        dict.Add("login_mode", "auto");
        dict.Add("data_request", request);
        dict.Add("data_versions", dataVersions);
        dict.Add("datas", datas);
        dict.Add("mac_addr", NetworkTool.GetMacAddress());
        PostHolaObject("account/fblogin/", dict, handler, timeOutTime);
    }

    /// <summary>
    /// Posts with a null handler; the wrapper in WaitForResponse checks before calling it, so the
    /// response is only logged and then dropped.
    /// </summary>
    public void UpdateFbInfo(string m_id, string fbid, string accessToken, Dictionary<string, string> friends)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::UpdateFbInfo", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        dict.Add("fbid", fbid);
        dict.Add("fb_token", accessToken);
        dict.Add("friends", friends);
        PostHolaObject("account/updateMemberFbInfo/", dict, null, timeOutTime);
    }

    /// <summary>
    /// First step of sign-up. verifyCreateUser and resendVerifcode/create take a v_id rather than
    /// the id sent here, and password is included only when it is non-empty.
    /// </summary>
    public void CreateUserRequest( Action<string> ResponseHandler, string create_mode, string id, string password = null)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::CreateUserRequest", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("create_mode", create_mode);
        dict.Add("id", id);
        if(!string.IsNullOrEmpty (password)){
            dict.Add("password", password);
        }
        PostHolaObject("account/createRequest", dict, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// Sends the v_id and the code the user typed, completing the create flow started by
    /// CreateUserRequest.
    /// </summary>
    public void VerifyCreateUser(string v_id, string verif_code, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::VerifyCreateUser", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("v_id", v_id);
        dict.Add("verif_code", verif_code);
        PostHolaObject("account/verifyCreateUser", dict, ResponseHandler, timeOutTime);
    }
    public void ResendCreateVerifCode( string v_id, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::ResendCreateVerifCode", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("v_id", v_id);
        PostHolaObject("account/resendVerifcode/create", dict, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// member must be non-null because GetUploadOTMember is called on it while the body is built.
    /// This endpoint's body uses the key "dataVersions", not the "data_versions" used by the login
    /// and infos calls.
    /// </summary>
    public void CreateUnitMember(Dictionary<string, object> request, string m_id, int? dev_id, string ref_code, int? unit_id, Member member, NewSaveUploadServerDatas datas, DataVersions dataVersions, Action<string> handler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::CreateUnitMember", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("data_request", request);
        dict.Add("m_id", m_id);
        dict.Add("dev_id", dev_id);
        dict.Add("ref_code", ref_code);
        dict.Add("unit_id", unit_id);
        dict.Add("member", member.GetUploadOTMember());
        dict.Add ("datas", datas);
        dict.Add("dataVersions", dataVersions);
        PostHolaObject("unit/createunitmember", dict, handler, timeOutTime);
    }

    /// <summary>
    /// Sends the fb user data under "member" and uses the key "createMode", in camel case, unlike
    /// "create_mode" in CreateUserRequest.
    /// </summary>
    public void CreateMember( string fbToken, string createMode, string username, FBController.FBLoginUserData fbLoginUserData, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::CreateMember", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("member", fbLoginUserData);
        dict.Add("createMode", createMode);
        dict.Add("username", username);
        dict.Add("fb_token", fbToken);

        PostHolaObject("account/createmember", dict, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// All EditMemberInfo overloads post to member/edit/member; fields_to_update lists which
    /// entries of the member dictionary the request names for update.
    /// </summary>
    public void EditMemberInfo(string m_id, Dictionary<string, object> member, List<string> fields_to_update, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::EditMemberInfo", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        dict.Add("member", member);
        dict.Add("fields_to_update", fields_to_update);

        PostHolaObject("member/edit/member", dict, ResponseHandler, timeOutTime);
    }
    /// <summary>
    /// Overload that updates only the agreed flag: it builds a one-entry member dictionary and a
    /// matching one-entry field list.
    /// </summary>
    public void EditMemberInfo(string m_id, bool agreed, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::EditMemberInfo", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        dict.Add("member", new Dictionary<string,object>(){
            {"agreed",agreed}
        });
        dict.Add("fields_to_update", new List<string>(){
            "agreed"
        });
        PostHolaObject("member/edit/member", dict, ResponseHandler, timeOutTime);
    }
    /// <summary>
    /// Overload that updates only name_display, built the same way as the agreed overload.
    /// </summary>
    public void EditMemberInfo(string m_id, string name_display, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::EditMemberInfo", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        dict.Add("member", new Dictionary<string,object>(){
            {"name_display",name_display}
        });
        dict.Add("fields_to_update", new List<string>(){
            "name_display"
        });
        PostHolaObject("member/edit/member", dict, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// Overload that sends an EditProfileVO and always lists the same five profile fields as the
    /// ones to update.
    /// </summary>
    public void EditMemberInfo(string m_id, EditProfileVO member, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::EditMemberInfo", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        dict.Add("member", member);
        dict.Add ("fields_to_update", new List<string>() {
            "gender",
            "birthdate",
            "el_id",
            "firstname",
            "lastname"
        });
        PostHolaObject("member/edit/member", dict, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// favors maps a key to a bool; the map is sent as given with no filtering.
    /// </summary>
    public void EditMemberFavoriteGames(string m_id, Dictionary<string, bool> favors, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::EditMemberFavoriteGames", null);
        }

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id); 
        dict.Add("favors", favors);

        PostHolaObject("member/editFavoriteGames/", dict, ResponseHandler, timeOutTime);
    }

    public void EditMemberPhoto(string m_id, byte[] photo, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::EditMemberPhoto", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        // A null photo still adds the key with a null value, so the body always has "photo";
        // non-null bytes are sent as a Base64 string.
        if(photo != null)
        {
            dict.Add("photo", Convert.ToBase64String(photo));
        }
        else
        {
            dict.Add("photo", null);
        }
        PostHolaObject("member/edit/photo", dict, ResponseHandler, timeOutTime);
    }

    public void EditNotiSetting(string m_id, NotificationSetting notificationSetting, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::EditNotiSetting", null);
        }
        Dictionary<string, object> request = new Dictionary<string, object>();
        request.Add("m_id", m_id);
        request.Add("setting", notificationSetting);
        
        PostHolaObject("notification/editSetting/", request, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// Sends both the current and the new password with no check here; any check of the current
    /// password happens beyond this call.
    /// </summary>
    public void EditMemberPw(string m_id, string currentPw, string newPw, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::EditMemberPw", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        dict.Add("current_password", currentPw);
        dict.Add("new_password", newPw);
        PostHolaObject("member/editpw/", dict, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// IapPurchase and IapUpdate build the same body from IAPUpdateData, with store fixed to
    /// "android", and differ only in the endpoint they post to.
    /// </summary>
    public void IapPurchase(IAPUpdateData transactionReceipt, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::IapPurchase", null);
        }
        Dictionary<string, object> request = new Dictionary<string, object>();
        request.Add("m_id", transactionReceipt.m_id);
        request.Add ("product_id" , transactionReceipt.product_id);
        request.Add ("receipt" , transactionReceipt.receipt);
        request.Add ("store", "android");
        request.Add ("signature" , transactionReceipt.signature);

        PostHolaObject("IAP/purchase",request, ResponseHandler, timeOutTime);
    }
    public void IapUpdate(IAPUpdateData transactionReceipt, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::IapUpdate", null);
        }
        Dictionary<string, object> request = new Dictionary<string, object>();
        request.Add("m_id", transactionReceipt.m_id);
        request.Add ("product_id" , transactionReceipt.product_id);
        request.Add ("receipt" , transactionReceipt.receipt);
        request.Add ("store", "android");
        request.Add ("signature" , transactionReceipt.signature);

        PostHolaObject("IAP/update",request, ResponseHandler, timeOutTime);
    }
    
    /// <summary>
    /// Scan used to log in. confirm is always false, and the body carries the login data_request
    /// and MAC address instead of an m_id.
    /// </summary>
    public void QRScanLogin(string qrcode, Dictionary<string, object> dataRequest, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server, "Server::QRScanLogin", null);
        }
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("data_request", dataRequest);
        dictionary.Add("qrcode", qrcode);
        dictionary.Add("confirm", false);
        dictionary.Add("mac_addr", NetworkTool.GetMacAddress());
        PostHolaObject("qrcode/scan", dictionary, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// Scan made by a member who is already logged in, against the same qrcode/scan endpoint. The
    /// caller chooses confirm, so the same code can be posted once with false and again with true.
    /// </summary>
    public void QRScan(string m_id, string qrcode, bool confirm, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::QRScan", null);
        }
        Dictionary<string, object> request = new Dictionary<string, object>();
        request.Add("m_id", m_id);
        request.Add("qrcode", qrcode);
        request.Add("confirm", confirm);

        PostHolaObject("qrcode/scan", request, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// Posts a single questionnaire record to member/questionnaire/put. The overload taking an m_id
    /// and a list posts to brainastic/infos instead, so the argument types decide which endpoint is
    /// used.
    /// </summary>
    public void UploadQuestionnaire( ServerUploadQuestionaireRecord serverUploadQuestionaireRecord,  Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server, "Server::UploadQuestionnaire", null);
        }

        Dictionary<string, object> request = new Dictionary<string, object>();
        request.Add("questionnaire", serverUploadQuestionaireRecord);

        PostHolaObject("member/questionnaire/put", request, ResponseHandler, timeOutTime);
    }
    /// <summary>
    /// m_id is sent both in the body and in the path. For example, m_id 42 posts to
    /// "member/trainingTarget/42".
    /// </summary>
    public void GetTrainingTarget(long m_id, TrainingTarget localSuggestions, List<int> notBetaGameId,  Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::GetTrainingTarget", null);
        }
        Dictionary<string, object> request = new Dictionary<string, object>();
        request.Add("m_id", m_id);
        // Every training-mode key is always sent with the value 1; the caller cannot change this
        // scope.
        request.Add("scope_training_mode_id", new Dictionary<string,int>()
            {
                 {"a", 1}, {"e", 1}, {"f", 1}, {"l", 1}, {"m", 1}, {"v", 1}
            });
        request.Add ("t_ids", notBetaGameId);
        // localSuggestions is optional and its key is left out when the value is null; t_ids is
        // always sent, even when the list is null.
        if (localSuggestions != null)
        {
            request.Add ("localSuggestions", localSuggestions);
        }
        PostHolaObject("member/trainingTarget/" + m_id, request, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// type is sent as edit_mode and username as id. ResendAddLoginInfoVcode and
    /// VerifyMemberEditLoginInfo take a v_id for this edit flow.
    /// </summary>
    public void MemberAddLoginInfoRequest(string m_id, string type, string username, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::MemberAddLoginInfoRequest", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        dict.Add("edit_mode", type);
        dict.Add("id", username);

        PostHolaObject("account/editLoginInfoRequest",dict , ResponseHandler, timeOutTime);
    }

    public void ResendAddLoginInfoVcode( string v_id, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::ResendAddLoginInfoVcode", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("v_id", v_id);
        PostHolaObject("account/resendVerifcode/edit_login_info", dict, ResponseHandler, timeOutTime);
    }
    
    public void MemberDeleteLoginInfoRequest(string m_id, string type, string username, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::MemberDeleteLoginInfoRequest", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        dict.Add(type, username);
        PostHolaObject("account/memberEditLoginInfoRequest/delete",dict , ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// Links an fb account to an existing member by m_id, sending the id and the token together.
    /// </summary>
    public void MemberConnectFb(string m_id, string fbid, string fb_token, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::MemberConnectFb", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        dict.Add("fbid", fbid);
        dict.Add("fb_token", fb_token);
        PostHolaObject("account/memberConnectFb/",dict , ResponseHandler, timeOutTime);
    }

    public void VerifyMemberEditLoginInfo(string v_id, string verif_code, Action<string> ResponcseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::VerifyMemberEditLoginInfo", null);
        }
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("v_id", v_id);
        dictionary.Add("verif_code", verif_code);
        PostHolaObject("account/verifyEditLoginInfo", dictionary, ResponcseHandler, timeOutTime);
    }

    /// <summary>
    /// Cancels any retry already waiting, then schedules CheckVersion after 5.5 real-time seconds.
    /// Calling it repeatedly therefore keeps only the latest retry and restarts the delay each
    /// time.
    /// </summary>
    public void RetryCheckVersion(Action<string> ResponseHandler)
    {
        TryStopRetryVersionChecking();
        coRetryVersionChecking = StartCoroutine(_Wait(5.5f, 
            () => {
                CheckVersion(ResponseHandler);
                // Cleared after CheckVersion starts, so a later TryStopRetryVersionChecking finds
                // nothing to stop and does not act on a finished coroutine.
                coRetryVersionChecking = null;
            }
        ));
    }

    /// <summary>
    /// Safe to call when no retry is pending; it only stops and clears a handle that is set.
    /// </summary>
    public void TryStopRetryVersionChecking()
    {
        if(coRetryVersionChecking!=null)
        {
            StopCoroutine(coRetryVersionChecking);
            coRetryVersionChecking = null;
        }
    }

    /// <summary>
    /// Goes through the GET path (Wget), which skips the reachability check and reports a timeout
    /// as null, not as "timeout".
    /// </summary>
    public void CheckVersion(Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::CheckVersion", null);
        }
        Wget("MVX/android", ResponseHandler);
    }

    /// <summary>
    /// First step of the password reset. The later steps take a v_id: resend and verify use it with
    /// the code, and MemberResetPw sends it with a token.
    /// </summary>
    public void MemberResetPwRequest(string username, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::MemberResetPwRequest", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("id", username);
        PostHolaObject("account/resetPwRequest", dict, ResponseHandler, timeOutTime);
    }

    public void ResendResetPwVcode( string v_id, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::ResendResetPwVcode", null);
        }

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("v_id", v_id);
        PostHolaObject("account/resendVerifcode/reset_pw", dict, ResponseHandler, timeOutTime);
    }

    public void VerifyMemberPwReset(string v_id, string verif_code, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::VerifyMemberPwReset", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("v_id", v_id);
        dict.Add("verif_code", verif_code);
        PostHolaObject("account/verifyResetPw", dict, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// Last step of the reset: sends the new password together with the v_id and token from the
    /// verification step.
    /// </summary>
    public void MemberResetPw(string m_id, string password, string v_id, string token, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server ,"Server::MemberResetPw", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        dict.Add("password", password);
        dict.Add("v_id", v_id);
        dict.Add("token", token);
        PostHolaObject("account/verifiedResetPw", dict, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// GetBrainasticInfos and the four calls after it all post to brainastic/infos and differ only
    /// in their keys. This one adds datas only when it is non-null, while the Upload* calls always
    /// add the key.
    /// </summary>
    public void GetBrainasticInfos(string m_id, Dictionary<string, object> request, NewSaveUploadServerDatas newSaveUploadServerDatas, DataVersions dataVersions, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::GetBrainasticInfos", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        if(newSaveUploadServerDatas != null)
        {
            dict.Add("datas", newSaveUploadServerDatas);
        }
        dict.Add("data_request", request);
        dict.Add("data_versions", dataVersions);
        dict.Add("m_id", m_id);
        PostHolaObject("brainastic/infos", dict, ResponseHandler, timeOutTime);
    }
    /// <summary>
    /// Sends no datas. todayTrainingTargetId is accepted as a parameter but is not placed in the
    /// body.
    /// </summary>
    public void GetBrainasticInfosSetBPlus(string m_id, Dictionary<string, object> request, DataVersions dataVersions, Action<string> ResponseHandler, long? todayTrainingTargetId = null)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::GetBrainasticInfosSetBPlus", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("data_request", request);
        dict.Add("data_versions", dataVersions);
        dict.Add("m_id", m_id);
        PostHolaObject("brainastic/infos", dict, ResponseHandler, timeOutTime);
    }

    public void UploadSettingData(string m_id, Dictionary<string, object> request, NewSaveUploadServerDatas newSaveUploadServerDatas, DataVersions dataVersions, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::UploadSettingData", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("datas", newSaveUploadServerDatas);
        dict.Add("data_request", request);
        dict.Add("data_versions", dataVersions);
        dict.Add("m_id", m_id);
        PostHolaObject("brainastic/infos", dict, ResponseHandler, timeOutTime);
    }

    public void UploadTutorialProgress(string m_id, Dictionary<string, object> request, NewSaveUploadServerDatas newSaveUploadServerDatas, DataVersions dataVersions, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::UploadTutorialProgress", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("datas", newSaveUploadServerDatas);
        dict.Add("data_request", request);
        dict.Add("data_versions", dataVersions);
        dict.Add("m_id", m_id);
        PostHolaObject("brainastic/infos", dict, ResponseHandler, timeOutTime);
    }

    /// <summary>
    /// Same body as UploadSettingData, but with a 10-second timeout, so a slow server returns
    /// "timeout" to the handler sooner than the 30-second default.
    /// </summary>
    public void UploadGameRecord(string m_id, Dictionary<string, object> request, NewSaveUploadServerDatas newSaveUploadServerDatas, DataVersions dataVersions, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::UploadGameRecord", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("datas", newSaveUploadServerDatas);
        dict.Add("data_request", request);
        dict.Add("data_versions", dataVersions);
        dict.Add("m_id", m_id);
        PostHolaObject("brainastic/infos", dict, ResponseHandler, 10f);
    }

    /// <summary>
    /// Request-only variant with no datas key: it sends data_request and data_versions alongside
    /// m_id.
    /// </summary>
    public void RequestServerStat(string m_id, Dictionary<string, object> request, DataVersions dataVersions, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::RequestServerStat", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("data_request", request);
        dict.Add("data_versions", dataVersions);
        dict.Add("m_id", m_id);
        PostHolaObject("brainastic/infos", dict, ResponseHandler, timeOutTime);
    }

    public void UploadQuestionnaire(string m_id, List<ServerUploadQuestionaireRecord> questionnaires, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::UploadQuestionnaire", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        // The list is nested as datas.questionnaires, and no data_request or data_versions is
        // sent.
        dict.Add("datas", new Dictionary<string, object>() { { "questionnaires", questionnaires } });
        dict.Add("m_id", m_id);
        PostHolaObject("brainastic/infos", dict, ResponseHandler, timeOutTime);
    }

    public void GetMemberLeaderBoard(string m_id, Action<string> ResponseHandler)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::GetMemberLeaderBoard", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        // scopes is always a one-element array; the caller cannot pick other scopes.
        dict.Add("scopes", new string[]{"mvi"});
        PostHolaObject("BPI/memberBPILeaderboard/", dict, ResponseHandler, timeOutTime);
    }

    public void GetMemberLeaderboardPhotos(Action<string> ResponseHandler, string m_id, List<string> m_ids = null)
    {
        if(Debugger.IsShowLog (Debugger.LogType.Server))
        {
            Debugger.Log(Debugger.LogType.Server , "Server::GetMemberLeaderboardPhotos", null);
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("m_id", m_id);
        // Without m_ids the body carries only m_id and the common fields.
        if(m_ids != null){
            dict.Add("m_ids", m_ids);
        }
        
        PostHolaObject("BPI/leaderboardPhotos/", dict, ResponseHandler, timeOutTime);
    }

    
    // ************************* Server Api *************************


    void PostHolaObject(string url, Dictionary<string, object> json, Action<string> handler, float timeOutTime)
    {
        // Adds the common fields to the caller's dictionary in place. The dictionary must not
        // already hold client, version, device_model or now, or Dictionary.Add throws, so each API
        // method builds a new one per call.
        json.Add("client", "brainastic");
        json.Add("version", AppConst.Version);
        json.Add("device_model",SystemInfo.deviceModel);
        json.Add("now", TimeTool.CurrentTimeString);
        // An empty url calls the handler with null at once, without starting a coroutine.
        if (!string.IsNullOrEmpty(url)) {
            StartCoroutine (WaitForResponse (url, json, handler, timeOutTime));
        }else{
            Debug.Log (url+ " IsNullOrEmpty");
            handler (null);
        }
    }

    /// <summary>
    /// GET helper; an empty url does nothing, and the handler is not called at all.
    /// </summary>
    void Wget(string url, Action<string> handler)
    {
        if (!string.IsNullOrEmpty(url)) {
            StartCoroutine (WaitForResponse (url, handler));
        }
    }

    /// <summary>
    /// GET path. It measures time with realtimeSinceStartup, so Time.timeScale does not change the
    /// limit. For example, with a start of 100.0 and a timeout of 30, it gives up on the first
    /// frame after 130.0.
    /// </summary>
    IEnumerator WaitForResponse (string url, Action<string> handler)
    {
        float start_www = Time.realtimeSinceStartup;
        WWW www = new WWW (baseUrl + url);
        Debug.Log (url);
        while(www.progress<1){
            // On timeout the request is disposed and the handler gets null; POSTs report a timeout
            // as "timeout" instead.
            if(Time.realtimeSinceStartup-start_www>timeOutTime){
                Debug.Log(url+": <color=red>timeout</color>");
                www.Dispose();
                if(handler!=null) handler(null);
                yield break;
            }
            yield return null;
        }
        // Yielding the WWW waits until it reports done before text is read.
        yield return www;
        Debug.Log (www.text);
        if(handler!=null) handler (www.text);
        www.Dispose ();
    }

    /// <summary>
    /// Serializes the whole body once with JsonHandler. The handler is wrapped so that every
    /// response is logged before it reaches the caller, and the wrapper tolerates a null handler.
    /// </summary>
    IEnumerator WaitForResponse(string url, object obj, Action<string> handler, float timeOutTime)
    {
        string jsonString = JsonHandler.Serialize (obj);
        Debug.Log (url);
        Action<string> onServerCallBack = (s) => {
            Debug.Log(s);
            if(handler!=null) handler (s);
        };
        // Yielding on the inner coroutine keeps this one alive until the response has been
        // handled.
        yield return StartCoroutine (SubWaitForResponse (url, jsonString, onServerCallBack, timeOutTime));
    }

    /// <summary>
    /// The handler receives one of three kinds of string: the body decoded by Sec.decryptToString,
    /// the raw response text when decoding yields null or empty, or "timeout" when the wait exceeds
    /// timeOutTime or the device reports no reachability.
    /// </summary>
    IEnumerator SubWaitForResponse(string url, string jsonString, Action<string> handler, float timeOutTime)
    {
        if (isNetworking) {
            float start_www = Time.realtimeSinceStartup;
            // The JSON is turned into bytes by Sec.encryptToBytes and sent as the POST body. The
            // response is expected to go back through Sec.decryptToString in the same way.
            byte[] jsonBytes = Sec.encryptToBytes(jsonString);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // The header declares form-urlencoded, but the body is the byte output of
            // Sec.encryptToBytes, not key=value pairs.
            headers["Content-Type"] = "application/x-www-form-urlencoded";
            WWW www = new WWW(baseUrl + url, jsonBytes, headers);
            while(www.progress<1){
                if(Time.realtimeSinceStartup-start_www>timeOutTime){
                    Debug.Log(url+": <color=red>timeout</color>");
                    www.Dispose();
                    if(handler!=null) handler("timeout");
                    yield break;
                }
                yield return null;
            }
            yield return www;
            string s = Sec.decryptToString (www.bytes);
            // A null or empty decode result makes the raw text both the error log entry and the
            // value passed on, so callers may receive undecoded text.
            if (string.IsNullOrEmpty(s)) {
                Debug.LogError (www.text);
                s = www.text;
            }
            // Disposed before the handler runs, so the handler gets a string copy, not the WWW
            // object.
            www.Dispose ();
            if(handler!=null) handler (s);
        }else if(handler!=null) handler ("timeout");
    }

    public void StartDownloadFile(string url, Action<byte[]> handler){
        StartCoroutine(DownloadFile(url, handler));
    }

    /// <summary>
    /// Uses the url as given, without baseUrl, and has no timeout, so a request that never finishes
    /// never calls the handler. Any non-empty error string yields null instead of bytes.
    /// </summary>
    public IEnumerator DownloadFile(string url, Action<byte[]> handler){
        WWW www = new WWW(url);
        while(!www.isDone){
            yield return null;
        }

        if (string.IsNullOrEmpty(www.error))
        {
            if(handler != null){
                handler(www.bytes);
            }
        }
        else
        {
            Debug.Log(www.error);
            if(handler != null){
                handler(null);
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Passes the downloaded bytes through Sec.decryptToString, and passes null on download
    /// failure. The handler is called without a null check, so callers must supply one.
    /// </summary>
    public void DownloadFileWithDecryptToString(string url, Action<string> handler){
        if(Debugger.IsShowLog(Debugger.LogType.Server)) {
            Debugger.Log(Debugger.LogType.Server, "Server::DownloadFileWithDecryptToString", null);
        }
        StartDownloadFile(url, (bytes) => {
            if(bytes != null){
                handler(Sec.decryptToString(bytes));
            }else{
                handler(null);
            }
        });
    }

    /// <summary>
    /// Fire-and-forget delay: the callback runs after time real seconds, and nothing keeps a handle
    /// for cancelling it.
    /// </summary>
    void Wait(float time, Action callback)
    {
        StartCoroutine (_Wait (time, callback));
    }

    IEnumerator _Wait(float time, Action callback)
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the delay holds even while the game is
        // paused by setting timeScale to 0.
        yield return new WaitForSecondsRealtime(time);
        if(callback!=null) callback();
    }

    /// <summary>
    /// Stops every coroutine on this component: pending POSTs, GETs, downloads and a scheduled
    /// version retry. Their handlers are never called.
    /// </summary>
    public void StopSendToServer(){
        StopAllCoroutines();
    }
}
