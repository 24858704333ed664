/*
 * Gathers a member's locally stored, not-yet-uploaded data into a NewSaveUploadServerDatas bundle,
 * writes local saves to disk, and drives the startup, login, purchase-restore and periodic sync
 * exchanges with the server. Startup runs OnEnterScene, then the version check, then TryLogin; the
 * login callbacks pick a nextPageAction and call TryGoToNextPage. Each login or sync request
 * builds its upload bundle first and keeps it in a closure, so the response handler can pass that
 * same bundle to ConvertServerDataToLocalData. SaveAll runs only when that conversion reports a
 * change. Shared state includes gameData, allLocalData, the flow flags, nextPageAction and
 * lastServerAccessTime.
 */
using System;
using System.Collections.Generic;
using PelraVio;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

public partial class DataProxy : Proxy, IProxy
{
    /// <summary>
    /// Builds the bundle for the member whose local id equals refCode. It prefers the active save
    /// in gameData.localData and otherwise takes the first matching entry in allLocalData. If
    /// nothing matches, the bundle holds no member data but can still carry error logs. If
    /// allLocalData is empty and the active save does not match, an empty bundle comes back with no
    /// logs.
    /// </summary>
    private NewSaveUploadServerDatas GetOTUploadServerDatasFromNewSave(string refCode, int syncDataType = 511)
    {
        NewSaveUploadServerDatas newSaveUploadServerDatas = new NewSaveUploadServerDatas();
        // Each link is null-checked before GetLocalId is called, so a missing member at any level
        // just makes this false.
        bool isCurrentOTRequest = gameData != null
        && gameData.localData != null
        && gameData.localData.currentMember != null
        && gameData.localData.currentMember.member != null
        && gameData.localData.currentMember.GetLocalId() == refCode;

        // Log collection happens only inside this branch, so a request with no local saves and no
        // matching active member never reads the log file.
        if ((allLocalData != null && allLocalData.Count > 0) || isCurrentOTRequest)
        {
            if (isCurrentOTRequest)
            {
                GetUploadServerDataFromOneUser(newSaveUploadServerDatas, gameData.localData, syncDataType);
            }
            else if (allLocalData != null && allLocalData.Count > 0)
            {
                for (int i = 0; i < allLocalData.Count; i++)
                {
                    if (allLocalData[i].currentMember != null
                    && allLocalData[i].currentMember.member != null
                    && allLocalData[i].currentMember.GetLocalId() == refCode)
                    {
                        GetUploadServerDataFromOneUser(newSaveUploadServerDatas, allLocalData[i], syncDataType);
                        // Stops at the first match, so if two saves share the same local id, only
                        // the earlier one is uploaded.
                        break;
                    }
                }
            }
            string[] errorLogs = null;
            if (HasLoggingFile())
            {
                // Fills errorLogs and the shared afer50lineLog field through out parameters.
                PelraVio.FS.GetLoggingString(AppConst.LogPath, out errorLogs, out afer50lineLog);

            }
            // errorLogs stays null when there is no logging file, and then any errorLogs already
            // on the bundle are left as they were.
            if (errorLogs != null)
            {
                newSaveUploadServerDatas.errorLogs = errorLogs;
            }
        }
        return newSaveUploadServerDatas;
    }
    /// <summary>
    /// Tests each sync type in dataSyncType with DataSyncTypeChecker and runs only the matching
    /// collectors. Every collector appends to the bundle rather than replacing it, so calling this
    /// once per LocalData builds one combined upload. The login paths in this file pass 511. The
    /// same bundle object is returned, which allows chaining.
    /// </summary>
    public NewSaveUploadServerDatas GetUploadServerDataFromOneUser(NewSaveUploadServerDatas newSaveUploadServerDatas,LocalData localData,int dataSyncType = 511)
    {
        if (DataSyncTypeChecker.IsGameRecord(dataSyncType))
        {
            GetNonUploadTrainingGameRecord(newSaveUploadServerDatas, localData);
        }
        if (DataSyncTypeChecker.IsStat(dataSyncType))
        {
            GetNonUploadQuestionnire(newSaveUploadServerDatas, localData);
        }
        if (DataSyncTypeChecker.IsTutrialProgress(dataSyncType))
        {
            GetNonUploadTutrialProgress(newSaveUploadServerDatas, localData);
        }
        if (DataSyncTypeChecker.IsSetting(dataSyncType))
        {
            GetNonUploadFavouriteGames(newSaveUploadServerDatas, localData);
        }
        if (DataSyncTypeChecker.IsLoginRecord(dataSyncType))
        {
            GetNonUploadLoginRecord(newSaveUploadServerDatas, localData);
        }
        // IAP data also needs a non-null transactionReceipt. Reading iapUpdate.Count requires
        // iapUpdate to be non-null already, so the new list only replaces an empty one.
        if (DataSyncTypeChecker.IsIAP(dataSyncType) && localData.currentMember.transactionReceipt != null)
        {
            if (newSaveUploadServerDatas.iapUpdate.Count == 0)
            {
                newSaveUploadServerDatas.iapUpdate = new List<IAPUpdateData>();
            }
            newSaveUploadServerDatas.iapUpdate.AddRange(localData.currentMember.transactionReceipt);
        }

        if (DataSyncTypeChecker.IsGameLevel(dataSyncType))
        {
            GetNonUploadGameLevels(newSaveUploadServerDatas, localData);
        }

        if (DataSyncTypeChecker.IsMemberInfo(dataSyncType))
        {
            GetNonUploadMember(newSaveUploadServerDatas, localData);
        }
        return newSaveUploadServerDatas;
    }

    /// <summary>
    /// Appends all pending questionnaire records. It returns true whenever the pending list exists,
    /// even if that list is empty.
    /// </summary>
    private bool GetNonUploadQuestionnire(NewSaveUploadServerDatas newSaveUploadServerDatas, LocalData localData)
    {
        bool returnValue = false;
        if (localData.currentMember.non_upload_questionnaire_records != null)
        {
            if (newSaveUploadServerDatas.questionnaires.Count == 0)
            {
                newSaveUploadServerDatas.questionnaires = new List<ServerUploadQuestionaireRecord>();
            }
            newSaveUploadServerDatas.questionnaires.AddRange(localData.currentMember.non_upload_questionnaire_records);
            returnValue = true;
        }
        return returnValue;
    }
    /// <summary>
    /// Makes one dictionary per member: each game with a pending favourite flag maps its t_name to
    /// 1 or 0, and an "m_id" entry is added. Example: A=true, B=false, C unset gives {A:1, B:0,
    /// m_id:&lt;member id&gt;}. Dictionary.Add throws on a repeated key, so t_name values must be
    /// distinct and must not equal "m_id".
    /// </summary>
    private bool GetNonUploadFavouriteGames(NewSaveUploadServerDatas newSaveUploadServerDatas, LocalData localData)
    {
        ServerGameInfo[] gameInfos = localData.currentMember.game_infos;
        bool returnValue = false;
        if (gameInfos != null)
        {
            Dictionary<string, object> favoriteGmesDic = new Dictionary<string, object>();
            for (int i = 0; i < gameInfos.Length; i++)
            {
                if (gameInfos[i].nonUploadIsFavorite.HasValue)
                {
                    int f = 0;

                    if (gameInfos[i].nonUploadIsFavorite.Value)
                    {
                        f = 1;
                    }
                    favoriteGmesDic.Add(gameInfos[i].t_name, f);
                }
            }
            // A member with no pending flags adds nothing, so the server never gets a dictionary
            // holding only m_id. This list is created when null, while most other lists here are
            // replaced when their Count is zero.
            if (favoriteGmesDic.Count > 0)
            {
                if (newSaveUploadServerDatas.favoriteGames == null)
                {
                    newSaveUploadServerDatas.favoriteGames = new List<Dictionary<string, object>>();
                }
                favoriteGmesDic.Add("m_id", localData.currentMember.member.m_id);
                newSaveUploadServerDatas.favoriteGames.Add(favoriteGmesDic);
                returnValue = true;
            }
        }
        return returnValue;
    }
    /// <summary>
    /// Collects each game's pending GameLevel and writes the member's m_id into that stored object
    /// in place before adding it. The gameLevels list on the bundle must already exist.
    /// </summary>
    private bool GetNonUploadGameLevels(NewSaveUploadServerDatas newSaveUploadServerDatas, LocalData localData)
    {
        ServerGameInfo[] gameInfos = localData.currentMember.game_infos;
        bool returnValue = false;
        if (gameInfos != null)
        {
            List<GameLevel> gameLevels = new List<GameLevel>();
            for (int i = 0; i < gameInfos.Length; i++)
            {
                if (gameInfos[i].nonUploadGameLevel != null)
                {
                    gameInfos[i].nonUploadGameLevel.m_id = localData.currentMember.member.m_id;
                    gameLevels.Add(gameInfos[i].nonUploadGameLevel);
                }
            }
            if (gameLevels.Count > 0)
            {
                newSaveUploadServerDatas.gameLevels.AddRange(gameLevels);
                returnValue = true;
            }
        }
        return returnValue;
    }
    /// <summary>
    /// Only members whose u_type is ot_member contribute a member entry, built by
    /// GetUploadOTMember. Other types add nothing and return false.
    /// </summary>
    private bool GetNonUploadMember(NewSaveUploadServerDatas newSaveUploadServerDatas, LocalData localData)
    {
        bool returnValue = false;
        if (localData.currentMember.member.u_type == PublicEnum.UType.ot_member.ToString())
        {
            newSaveUploadServerDatas.member.Add(localData.currentMember.member.GetUploadOTMember());
            returnValue = true;
        }
        return returnValue;
    }
    /// <summary>
    /// Same shape as the favourites collector, except the values are the pending tutorial progress
    /// objects keyed by t_name. The "m_id" entry is added last, after the emptiness test. It
    /// returns false when game_infos is null.
    /// </summary>
    private bool GetNonUploadTutrialProgress(NewSaveUploadServerDatas newSaveUploadServerDatas, LocalData localData)
    {
        ServerGameInfo[] gameInfos = localData.currentMember.game_infos;
        bool returnValue = false;
        if (gameInfos != null)
        {
            Dictionary<string, object> tutrialProgressDic = new Dictionary<string, object>();
            for (int i = 0; i < gameInfos.Length; i++)
            {
                if (gameInfos[i].nonUploadTutorialProgress != null)
                {
                    tutrialProgressDic.Add(gameInfos[i].t_name, gameInfos[i].nonUploadTutorialProgress);
                }
            }
            if (tutrialProgressDic.Count > 0)
            {
                if (newSaveUploadServerDatas.tutorialProgresses == null)
                {
                    newSaveUploadServerDatas.tutorialProgresses = new List<Dictionary<string, object>>();
                }
                tutrialProgressDic.Add("m_id", localData.currentMember.member.m_id);
                newSaveUploadServerDatas.tutorialProgresses.Add(tutrialProgressDic);
                returnValue = true;
            }
            return returnValue;
        }
        return false;
    }
    /// <summary>
    /// Flattens every per-key list in non_upload_trainings into one gameRecords list and then
    /// appends the pending training targets. It returns true if either source exists.
    /// </summary>
    private bool GetNonUploadTrainingGameRecord(NewSaveUploadServerDatas newSaveUploadServerDatas, LocalData localData)
    {
        bool returnValue = false;
        if (localData.currentMember.non_upload_trainings != null)
        {
            if (newSaveUploadServerDatas.gameRecords.Count == 0)
            {
                newSaveUploadServerDatas.gameRecords = new List<TrainingGameRecord>();
            }
            foreach (KeyValuePair<string, List<TrainingGameRecord>> recordLists in localData.currentMember.non_upload_trainings)
            {
                newSaveUploadServerDatas.gameRecords.AddRange(recordLists.Value);
            }
            returnValue = true;
        }
        if (localData.currentMember.nonUploadTrainingTarget != null)
        {
            if (newSaveUploadServerDatas.trainingTargets.Count == 0)
            {
                newSaveUploadServerDatas.trainingTargets = new List<TrainingTarget>();
            }
            newSaveUploadServerDatas.trainingTargets.AddRange(localData.currentMember.nonUploadTrainingTarget);
            returnValue = true;
        }
        return returnValue;
    }
    /// <summary>
    /// Appends pending login records. It returns true whenever the pending list exists.
    /// </summary>
    private bool GetNonUploadLoginRecord(NewSaveUploadServerDatas newSaveUploadServerDatas, LocalData localData)
    {
        bool returnValue = false;
        if (localData.currentMember.nonUploadloginRecords != null)
        {
            if (newSaveUploadServerDatas.loginRecords.Count == 0)
            {
                newSaveUploadServerDatas.loginRecords = new List<LoginRecord>();
            }
            newSaveUploadServerDatas.loginRecords.AddRange(localData.currentMember.nonUploadloginRecords);
            returnValue = true;
        }
        return returnValue;
    }

    /// <summary>
    /// Sets the save's version to AppConst.Version before serializing, so the file on disk records
    /// the app version that wrote it. The write goes to the member card's save path through
    /// FS.SaveFileWithThread. Nothing is written when gameData or its localData is null.
    /// </summary>
    public void SaveLocalData()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::SaveLocalData");
        }
        if (gameData != null && gameData.localData != null)
        {
            gameData.localData.version = AppConst.Version;
            FS.SaveFileWithThread(GetMemberCard().GetSavePath(), JsonHandler.Serialize(gameData.localData));
        }
    }
    /// <summary>
    /// Writes each loaded save to its own member's save path. Every entry must have a non-null
    /// currentMember, because GetSavePath is called on it.
    /// </summary>
    public void SaveAllLocalData()
    {
        if (allLocalData != null)
        {
            for (int i = 0; i < allLocalData.Count; i++)
            {
                FS.SaveFileWithThread(allLocalData[i].currentMember.GetSavePath(), JsonHandler.Serialize(allLocalData[i]));
            }
        }
    }

    /// <summary>
    /// Writes the active save first and then every entry of allLocalData.
    /// </summary>
    public void SaveAll()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::SaveAll");
        }
        SaveLocalData();
        SaveAllLocalData();
    }

    /// <summary>
    /// LoadAllLocalData gets CheckOldSaveAndNewSave as its completion callback, but the version
    /// check below starts as soon as LoadAllLocalData returns. Offline, the version callback runs
    /// immediately with null, so TryLogin is reached without a server response.
    /// </summary>
    public void OnEnterScene()
    {
        LoadOldSave();
        LoadAllLocalData(AppConst.SaveFolder, () =>
        {
            CheckOldSaveAndNewSave();
        });

        if (Server.instance.isNetworking)
        {
            Server.instance.CheckVersion(OnVersionCheckCallback);
        }
        else
        {
            OnVersionCheckCallback(null);
        }
    }

    /// <summary>
    /// Stores the raw version response, which is null when offline, and marks the check done before
    /// TryLogin so that TryLogin sees both values.
    /// </summary>
    private void OnVersionCheckCallback(string s)
    {
        isVersionChecked = true;

        serverAppVersionResponse = s;

        TryLogin();
    }

    /// <summary>
    /// Handles a repeated version check and acts only while needToVersionCheck is set. If the
    /// server is out of maintenance, it closes the maintenance pop-ups and resumes login. Otherwise
    /// it schedules another check through NeedToRetryVersionCheck. isVersionChecked is not changed
    /// here.
    /// </summary>
    private void OnRetryVersionCheckCallback(string s)
    {
        serverAppVersionResponse = s;

        if (needToVersionCheck)
        {
            if (!IsMaintenance())
            {
                SendNotification("E_CloseAllMaintenancePopUp");
                TryLogin();
            }
            else
            {
                NeedToRetryVersionCheck();
            }

        }
    }



    /// <summary>
    /// The flag is set before TryGoToNextPage so that the call sees the animation as finished.
    /// </summary>
    public void OnLogoAnimationEnd()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnLogoAnimationEnd");
        }
        isLogoAnimationEnd = true;

        TryGoToNextPage();
    }
    /// <summary>
    /// isSaveChecked is set whatever the response is, so login can go on even when the upload of
    /// the old save failed.
    /// </summary>
    private void OnAppUpgradedDataRestoreCallback(string s)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnAppUpgradedDataRestoreCallback");
        }
        isSaveChecked = true;
        if (!string.IsNullOrEmpty(s))
        {
            ServerBaseData baseData = JsonHandler.Deserialize<ServerBaseData>(s);
            if (baseData != null && string.IsNullOrEmpty(baseData.error))
            {
                // The old account's m_id, password and fbid are copied out before DeleteOldSave
                // runs, so they stay available for logging in after the old save is removed.
                if (oldGameData.currentMember != null)
                {
                    oldSaveLoginData = new LoginDataVO() { name = oldGameData.currentMember.member.m_id, password = oldGameData.currentMember.member.password };
                    oldSaveFBId = oldGameData.currentMember.member.fbid;
                }
                DeleteOldSave();
                isOldSaveUploaded = true;
            }
        }
        TryLogin();
    }

    /// <summary>
    /// Handles the login made with old-save credentials. Only a response whose role is member
    /// counts as success, and it is converted with an empty bundle because this request uploaded
    /// nothing. On success the member's local id is kept under the PlayerPrefs key "LastLoginMID",
    /// and the next page is the auto-login success page. Otherwise the next page is the initial
    /// page.
    /// </summary>
    private void OnOldSaveAutoLoginCallback(string s)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnOldSaveAutoLoginCallback");
        }
        bool success = false;
        if (!string.IsNullOrEmpty(s))
        {
            ServerLoginData serverData = JsonHandler.Deserialize<ServerLoginData>(s);
            if (serverData != null)
            {
                if (serverData.role == PublicEnum.UType.member.ToString())
                {
                    bool saved = ConvertServerDataToLocalData(new NewSaveUploadServerDatas(), serverData);
                    if (saved)
                    {
                        SaveAll();
                    }
                    success = true;
                    PlayerPrefs.SetString("LastLoginMID", GetMemberCard().GetLocalId());
                }
            }
        }

        if (success)
        {
            nextPageAction = new Action(OnAutoLoginSuccess);
        }
        else
        {
            nextPageAction = new Action(ToInitPage);
        }

        TryGoToNextPage();
    }

    /// <summary>
    /// Handles the auto-login made from a new-style save. lastServerAccessTime is cleared whatever
    /// the result. Only member and ot_staff roles update local data. nextPageAction is set to
    /// OnAutoLoginSuccess in every case, including an empty or unparsable response.
    /// </summary>
    private void OnSaveAutoLoginCallback(string s,NewSaveUploadServerDatas uploadServerDatas)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnSaveAutoLoginCallback");
        }
        lastServerAccessTime = null;
        if (!string.IsNullOrEmpty(s))
        {
            ServerLoginData serverData = JsonHandler.Deserialize<ServerLoginData>(s);
            if (serverData != null)
            {
                if (serverData.role == PublicEnum.UType.member.ToString() || serverData.role == PublicEnum.UType.ot_staff.ToString())
                {
                    
                    // cached is true when no statistics version is stored. When a version is
                    // stored, it is saved here and written back after conversion. Example: with
                    // statistics at 5, any value the conversion leaves is overwritten with 5
                    // again.
                    bool cached = GetMemberCard().dataVersions == null || !GetMemberCard().dataVersions.statistics.HasValue;
                    int? tempStatDateVersion = null;
                    if (!cached)
                    {
                        tempStatDateVersion = GetMemberCard().dataVersions.statistics.Value;
                    }
                    bool saved = ConvertServerDataToLocalData(uploadServerDatas, serverData);
                    if (!cached)
                    {
                        GetMemberCard().dataVersions.statistics = tempStatDateVersion;
                    }

                    if (saved)
                    {
                        SaveAll();
                    }
                    // OT members are not stored as the last login, so the next start does not
                    // auto-login into an OT member's save.
                    if (!IsOTMember)
                    {
                        PlayerPrefs.SetString("LastLoginMID", GetMemberCard().GetLocalId());
                    }
                    if (IsOTStaff)
                    {
                        SaveOTGlobalData(serverData);
                    }
                }
            }
        }

        nextPageAction = new Action(OnAutoLoginSuccess);

        TryGoToNextPage();
    }

    /// <summary>
    /// Empties nextLoginSuccessAction when it exists. The list object is kept, not replaced.
    /// </summary>
    public void ResetAllLoginFlowFlag()
    {
        if (nextLoginSuccessAction != null)
        {
            nextLoginSuccessAction.Clear();
        }
    }
    /// <summary>
    /// Sends Facebook details only when the app is online, Facebook user info is available, and
    /// that info has a friends list. Otherwise nothing happens.
    /// </summary>
    public void UpdateFbInfo()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateFbInfo");
        }
        if (Server.instance.isNetworking)
        {
            FBController.FBUserInfo fbInfo = FBController.instance.GetFBUserInfo();
            if (fbInfo != null)
            {
                if (fbInfo.friends != null)
                {
                    Server.instance.UpdateFbInfo(GetMember().m_id, GetMember().fbid, fbInfo.accessToken.TokenString, fbInfo.friends);
                }
            }
        }
    }

    /// <summary>
    /// Restores purchases during login. Only accounts whose u_type is member upload receipts. Each
    /// receipt gets the member's m_id written into the caller's array before the upload starts.
    /// Every branch ends in NextLoginSuccessAction, right away or after the last upload, so the
    /// login chain continues even with nothing to restore.
    /// </summary>
    public void OnAutoRestorePurchase(IAPUpdateData[] iapUpdateDatas)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnAutoRestorePurchase");
        }
        Member member = GetMember();
        if (member.u_type == PublicEnum.UType.member.ToString())
        {
            if (iapUpdateDatas != null)
            {
                IAPUpdateDataGroup iapUpdateDataGroup = new IAPUpdateDataGroup();
                iapUpdateDataGroup.iAPUpdateDatas = iapUpdateDatas;

                for (int i = 0; i < iapUpdateDatas.Length; i++)
                {
                    iapUpdateDatas[i].m_id = member.m_id;
                }
                iapUpdateDataGroup.onUploadComplete = () =>
                {
                    NextLoginSuccessAction();
                };
                TryIAPUpdate(iapUpdateDataGroup);
            }
            else
            {
                NextLoginSuccessAction();
            }
        }
        else
        {
            NextLoginSuccessAction();
        }
    }

    /// <summary>
    /// Handles a restore the user asked for. After all receipts are uploaded, a RegularUpdate
    /// refreshes the data and then shows the Home page. Every other outcome only closes the loading
    /// page. When RegularUpdate returns early, it calls neither callback, and neither notification
    /// is sent from here.
    /// </summary>
    public void OnManualRestorePurchase(IAPUpdateData[] iapUpdateDatas)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnManualRestorePurchase");
        }
        Member member = GetMember();
        if (member.u_type == PublicEnum.UType.member.ToString())
        {
            if (iapUpdateDatas != null)
            {
                IAPUpdateDataGroup iapUpdateDataGroup = new IAPUpdateDataGroup();
                iapUpdateDataGroup.iAPUpdateDatas = iapUpdateDatas;

                for (int i = 0; i < iapUpdateDatas.Length; i++)
                {
                    iapUpdateDatas[i].m_id = member.m_id;
                }
                iapUpdateDataGroup.onUploadComplete = () =>
                {

                    RegularUpdate(() =>
                    {
                        SendNotification("E_PageActive", new DragPageInfo() { currentPageNum= UIPageType.Empty, nextPageNum = UIPageType.Home });
                        SendNotification("E_CloseLoadingPage");
                    }, () =>
                    {
                        SendNotification("E_CloseLoadingPage");
                    });
                };
                TryIAPUpdate(iapUpdateDataGroup);
            }
            else
            {
                SendNotification("E_CloseLoadingPage");
            }
        }
        else
        {
            SendNotification("E_CloseLoadingPage");
        }
    }
    /// <summary>
    /// Uploads the receipts one at a time. tryUploadCount is the index of the next receipt, and
    /// each server callback moves it on whatever the response says. Offline, the index moves on
    /// without sending anything. Example with 3 receipts: indexes 0, 1 and 2 are sent, then the
    /// count reaches 3 and onUploadComplete runs. An empty array completes at once.
    /// </summary>
    public void TryIAPUpdate(IAPUpdateDataGroup iAPUpdateDataGroup)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::TryIAPUpdate");
        }
        if (iAPUpdateDataGroup.tryUploadCount < iAPUpdateDataGroup.iAPUpdateDatas.Length)
        {
            if (Server.instance.isNetworking)
            {
                Server.instance.IapPurchase(iAPUpdateDataGroup.iAPUpdateDatas[iAPUpdateDataGroup.tryUploadCount],
                    (s) => {
                        iAPUpdateDataGroup.tryUploadCount++;
                        TryIAPUpdate(iAPUpdateDataGroup);
                    });
            }
            else
            {
                iAPUpdateDataGroup.tryUploadCount++;
                TryIAPUpdate(iAPUpdateDataGroup);
            }
        }
        else
        {
            if (iAPUpdateDataGroup.onUploadComplete != null)
            {
                iAPUpdateDataGroup.onUploadComplete();
            }
        }
    }
    /// <summary>
    /// Builds the upload bundle before the request and keeps it in the closure, so
    /// CheckServerLoginData can match the response against what was sent. An empty response is
    /// reported to onError with null.
    /// </summary>
    public void LoginPageLogin(Action onSuccess, Action<string> onError, string username, string password)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::LoginPageLogin");
        }
        NewSaveUploadServerDatas uploadServerDatas = GetNewUploadServerDatasFromNewSave(511);
        Server.instance.LoginPageLogin(GetAllRequestDict(null), username, password, uploadServerDatas, (s) =>
        {
            if (!string.IsNullOrEmpty(s))
            {
                ServerLoginData serverData = JsonHandler.Deserialize<ServerLoginData>(s);
                CheckServerLoginData(onSuccess, onError, null, serverData, uploadServerDatas);
            }
            else
            {
                onError(null);
            }
        });
    }
    /// <summary>
    /// Logs in an OT member identified by refCode. The active member's m_id and unit_id are read
    /// first, because gameData.localData is replaced later in this chain. The steps run in nested
    /// callbacks: load the OT save folder, upload the other OT members, build this member's bundle,
    /// send the login request, convert local data to OT form, switch the active save, and then
    /// check the response.
    /// </summary>
    public void OTLogin(Action onSuccess, Action<string> onError, string refCode)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OTLogin");
        }

        string m_id = GetMember().m_id;
        int? unit_id = GetMember().unit_id;

        LoadAllLocalData(AppConst.pSaveFolder, () =>
        {
            UploadOtherOTMember(() =>
            {
                NewSaveUploadServerDatas uploadServerDatas = GetOTNewUploadServerDatasFromNewSave(m_id, refCode, 511);
                Server.instance.OTMemberLogin(GetAllOTRequestDict(null), m_id, unit_id, refCode, uploadServerDatas, (s) =>
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        ServerLoginData serverData = JsonHandler.Deserialize<ServerLoginData>(s);
                        if (serverData != null)
                        {
                            if (String.IsNullOrEmpty(serverData.error))
                            {
                                LocalDataToOTLocalData(() =>
                                {
                                    gameData.localData = GetLocalDataFromAllLocalData(refCode);
                                    // The extra action copies the staff unit_id and m_id onto the
                                    // new member card and reads numbers from the dash-separated
                                    // refCode. Example: "X-12-3" gives dev_id 12 and refCount 3,
                                    // while "X-12" sets only dev_id. int.Parse throws if those
                                    // parts are not numbers.
                                    CheckServerLoginData(onSuccess, onError, () => {
                                        GetMemberCard().unit_id = unit_id;
                                        GetMemberCard().ot_m_id = m_id;
                                        string[] refInfo = refCode.Split('-');
                                        if (refInfo != null)
                                        {
                                            if (refInfo.Length > 2)
                                            {
                                                GetMemberCard().refCount = int.Parse(refInfo[2]);
                                            }
                                            if (refInfo.Length > 1)
                                            {
                                                GetMemberCard().dev_id = int.Parse(refInfo[1]);
                                            }
                                        }
                                    }, serverData, uploadServerDatas);
                                });
                            }
                            else
                            {
                                // A server error string goes to onError unchanged. Empty or
                                // unparsable responses pass null instead.
                                onError(serverData.error);
                            }
                        }
                        else
                        {
                            onError(null);
                        }

                    }
                    else
                    {
                        onError(null);
                    }

                });
            });
        });
    }
    /// <summary>
    /// Same flow as LoginPageLogin, except it logs in with a Facebook id and token instead of a
    /// username and password.
    /// </summary>
    public void LoginPageFBLogin(Action onSuccess, Action<string> onError, string fbid, string fbToken)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::LoginPageFBLogin");
        }
        NewSaveUploadServerDatas uploadServerDatas = GetNewUploadServerDatasFromNewSave(511);
        Server.instance.LoginPageFBLogin(GetAllRequestDict(null), fbid, fbToken, uploadServerDatas, (s) =>
        {
            if (!string.IsNullOrEmpty(s))
            {
                ServerLoginData serverData = JsonHandler.Deserialize<ServerLoginData>(s);
                CheckServerLoginData(onSuccess, onError, null, serverData, uploadServerDatas);
            }
            else
            {
                onError(null);
            }
        });
    }

    /// <summary>
    /// Logs in with credentials taken from the old save. The response is handled by
    /// OnOldSaveAutoLoginCallback.
    /// </summary>
    private void OldSaveLogin(string username, string password)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OldSaveLogin");
        }
        Server.instance.OldSaveLogin(GetAllRequestDict(null), username, password, OnOldSaveAutoLoginCallback);
    }

    /// <summary>
    /// Facebook variant of OldSaveLogin, with the same response handler.
    /// </summary>
    private void OldSaveFBLogin(string fbid)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OldSaveFBLogin");
        }
        Server.instance.OldSaveFBLogin(GetAllRequestDict(null), fbid, OnOldSaveAutoLoginCallback);
    }

    /// <summary>
    /// The login record is added before the bundle is built, so if it lands in the member's pending
    /// login records, it goes up with this request. The bundle is kept in the closure so the
    /// callback can merge the response against it.
    /// </summary>
    private void AutoLogin(string username, string password)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::AutoLogin");
        }
        AddAutoLoginRecord(PublicEnum.LoginRecordType.auto);
        NewSaveUploadServerDatas uploadServerDatas = GetNewUploadServerDatasFromNewSave(511);
        Server.instance.AutoLogin(GetAutoLoginFristRequest(), username, password, uploadServerDatas, GetMemberCard().dataVersions, (s) =>
        {
            OnSaveAutoLoginCallback(s, uploadServerDatas);
        });
    }

    /// <summary>
    /// Facebook variant of AutoLogin. It records the login the same way and sends the same kind of
    /// bundle and data versions.
    /// </summary>
    private void AutoFBLogin(string fbid)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::AutoFBLogin");
        }
        AddAutoLoginRecord(PublicEnum.LoginRecordType.auto);
        NewSaveUploadServerDatas uploadServerDatas = GetNewUploadServerDatasFromNewSave(511);
        Server.instance.AutoFBLogin(GetAutoLoginFristRequest(), fbid, uploadServerDatas, GetMemberCard().dataVersions, (s) =>
        {
            OnSaveAutoLoginCallback(s, uploadServerDatas);
        });
    }

    /// <summary>
    /// Chooses the first request dictionary: the full set from GetAllRequestDict when the member
    /// card has no data versions yet, and GetSetBRequestDict once versions exist. Both use today's
    /// id from GetTodayMttId.
    /// </summary>
    private Dictionary<string,object> GetAutoLoginFristRequest()
    {
        Dictionary<string,object> fristReq=null;
        if (GetMemberCard().dataVersions == null)
        {
            fristReq = GetAllRequestDict(GetTodayMttId());
        }
        else
        {
            fristReq = GetSetBRequestDict(GetTodayMttId());
        }
        return fristReq;
    }

    /// <summary>
    /// Syncs with the server on a regular basis and does nothing while isInGame is set. OT members
    /// go through UploadAllOTData. Other members upload only the data types that are currently
    /// available and merge the response. When it returns early (in game, an OT member with an empty
    /// m_id, or no available types), neither onSuccess nor onFail is called.
    /// </summary>
    public void RegularUpdate(Action onSuccess = null, Action onFail = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::RegularUpdate");
        }
        if (!isInGame)
        {
            if (IsOTMember)
            {
                if (!String.IsNullOrEmpty(GetMember().m_id))
                {
                    UploadAllOTData(() =>
                    {
                        if (onSuccess != null)
                        {
                            onSuccess();
                        }
                    }, (s) => {
                        if (onFail != null)
                        {
                            onFail();
                        }
                    }, (serverdata) => {
                        if (serverdata != null)
                        {
                            if (serverdata.infos.trainingTargets != null)
                            {
                                List<TrainingTarget> trainingTargetList = new List<TrainingTarget>();
                                for (int i = 0; i < serverdata.infos.trainingTargets.Length; i++)
                                {
                                    bool exist = false;
                                    for (int j = 0; j < trainingTargetList.Count; j++)
                                    {
                                        if (trainingTargetList[j].start_date == serverdata.infos.trainingTargets[i].start_date)
                                        {
                                            exist = true;
                                            break;
                                        }
                                    }
                                    if (!exist)
                                    {
                                        trainingTargetList.Add(serverdata.infos.trainingTargets[i]);
                                    }
                                }
                                trainingTargetList.Sort((a, b) =>
                                {
                                    return b.GetStartAndEndTime().CompareTo(a.GetStartAndEndTime());
                                });
                                serverdata.infos.trainingTargets = trainingTargetList.ToArray();
                            }
                            TryAddTodayTrainingTarget(serverdata.infos.trainingTargets);

                        }
                    });
                }
            }
            else
            {
                // A result of 0 means no data type can be uploaded now, and then no request is
                // sent.
                int availableUploadDataTpye = lastNewSaveUploadServerDatas.GetAvailableUploadDataTpye(511);

                if (availableUploadDataTpye != 0)
                {
                    // Only the data types in the available mask are merged and sent. The same mask
                    // is used when the uploaded data is cleared after the response.
                    NewSaveUploadServerDatas uploadServerDatas = MergeNewUploadServerDatasFromNewSave(availableUploadDataTpye);
                    Server.instance.GetBrainasticInfos(GetMember().m_id, GetAllRequestDict(GetTodayMttId(), availableUploadDataTpye), uploadServerDatas, GetMemberCard().dataVersions, (s) =>
                    {
                        bool isSuccess = false;
                        // If a game started while the request was in progress, the response is
                        // ignored, nothing is cleared, and onFail is called.
                        if (!isInGame)
                        {
                            lastServerAccessTime = null;
                            if (!string.IsNullOrEmpty(s))
                            {
                                ServerAllInfoData serverData = JsonHandler.Deserialize<ServerAllInfoData>(s);
                                if (serverData != null && serverData.infos != null)
                                {
                                    // Keeps the first target for each start_date and drops the
                                    // later duplicates, then sorts by GetStartAndEndTime with the
                                    // largest first. Example: targets A1, B, A2, where A1 and A2
                                    // share a start_date, become A1 and B in descending order.
                                    if (serverData.infos.trainingTargets != null)
                                    {
                                        List<TrainingTarget> trainingTargetList = new List<TrainingTarget>();
                                        for (int i = 0; i < serverData.infos.trainingTargets.Length; i++)
                                        {
                                            bool exist = false;
                                            for (int j = 0; j < trainingTargetList.Count; j++)
                                            {
                                                if (trainingTargetList[j].start_date == serverData.infos.trainingTargets[i].start_date)
                                                {
                                                    exist = true;
                                                    break;
                                                }
                                            }
                                            if (!exist)
                                            {
                                                trainingTargetList.Add(serverData.infos.trainingTargets[i]);
                                            }
                                        }
                                        trainingTargetList.Sort((a,b)=> {
                                            return b.GetStartAndEndTime().CompareTo(a.GetStartAndEndTime());
                                        });
                                        serverData.infos.trainingTargets = trainingTargetList.ToArray();
                                    }
                                    // Today's training target is added after the conversion, and
                                    // the save decision depends only on whether the conversion
                                    // changed anything.
                                    bool saved = ConvertServerDataToLocalData(uploadServerDatas, serverData);
                                    TryAddTodayTrainingTarget(serverData.infos.trainingTargets);
                                    if (saved)
                                    {
                                        SaveAll();
                                    }
                                    isSuccess = true;
                                }
                            }
                            // Clears the uploaded types from the bundle even when the response was
                            // empty or did not parse, as long as no game is running.
                            uploadServerDatas.ClearUploadedData(availableUploadDataTpye);
                        }
                        if (isSuccess)
                        {
                            if (onSuccess != null)
                            {
                                onSuccess();
                            }
                        }
                        else
                        {
                            if (onFail != null)
                            {
                                onFail();
                            }
                        }

                    });
                }
            }

        }


    }
    
    /// <summary>
    /// Runs a lighter refresh that uploads nothing and asks for the data set built by
    /// GetSetBPlusRequestDict. It runs only when online and calls no callbacks. When something
    /// changes, only the active save is written.
    /// </summary>
    public void RegularSetBPlusUpdate()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::RegularSetBPlusUpdate");
        }
        if (Server.instance.isNetworking)
        {
            Server.instance.GetBrainasticInfosSetBPlus(GetMember().m_id, GetSetBPlusRequestDict(), GetMemberCard().dataVersions, (s) =>
            {
                if (!string.IsNullOrEmpty(s))
                {
                    ServerAllInfoData serverData = JsonHandler.Deserialize<ServerAllInfoData>(s);
                    if (serverData != null && serverData.infos != null)
                    {
                        bool saved = false;
                        
                        // The bool |= operator does not short-circuit, so all four updates run
                        // even after an earlier one has returned true.
                        saved |= UpdateMemberData(serverData, GetMemberCard(),false,false);
                        saved |= UpdateStatData(serverData, GetMemberCard());
                        saved |= UpdateSettingData(serverData, GetMemberCard());

                        saved |= CheckTodayQuestionnireDate(serverData, GetMemberCard());

                        if (saved)
                        {
                            SaveLocalData();
                        }

                    }
                }
            });
        }
    }
}
