/*
 * Drives the app from startup to the main page: it loads the legacy save and every per-user save,
 * reads the server's version reply, picks an auto-login, offline or init-page route, then runs a
 * queue of post-login pop-ups. Flags join the asynchronous steps: CheckOldSaveAndNewSave acts only
 * after both loaders set their flags, TryLogin only after isSaveChecked and isVersionChecked, and
 * TryGoToNextPage also waits for isLogoAnimationEnd. The chosen route waits in nextPageAction
 * until NextPageAction runs it once. OT staff flows swap gameData.localData with otLocalData, and
 * the last methods flatten saves into upload payloads.
 */
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Patterns;
using PelraVio;
using System;
using PureMVC.Interfaces;
using static PublicEnum;

public partial class DataProxy : Proxy, IProxy
{
    private IAPUpdateData[] iapUpdateDatas {
        get {
            return null;
        }
    }

    #region 單一用戶編輯用
    /// <summary>
    /// True when the legacy save at AppConst.SavePath exists; LoadOldSave uses it to choose between
    /// decrypting that file and skipping straight to the save check.
    /// </summary>
    private bool HasOldSave()
    {
        return FS.HasFile(AppConst.SavePath);
    }

    /// <summary>
    /// Checked before error logs are read in GetUploadServerDatasFromNewSave, so a missing log file
    /// just leaves errorLogs null.
    /// </summary>
    private bool HasLoggingFile()
    {
        return FS.HasFile(AppConst.LogPath);
    }

    private void RemoveLoggingFile()
    {
        FS.DeleteFile(AppConst.LogPath);
    }

    /// <summary>
    /// Writes afer50lineLog, which in this code is filled only by GetUploadServerDatasFromNewSave
    /// reading the logging file.
    /// </summary>
    private void SaveLogFile()
    {
        Singleton<Log2File>.Instance.SaveLog(afer50lineLog);
    }

    /// <summary>
    /// Decrypts the file at the resolved path and hands its text to callback; LoadAllLocalData
    /// counts these callbacks to know when every save has arrived.
    /// </summary>
    private void LoadLocalData(string fileName, Action<string> callback)
    {
        Server.instance.DownloadFileWithDecryptToString(PathUtility.GetFilePath(fileName), callback);
    }
    #endregion
    #region 換頁方法 & 處理
    /// <summary>
    /// Route taken when no stored login applies: the logo mediator is dropped and the view is asked
    /// to show the init page.
    /// </summary>
    public void ToInitPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::ToInitPage");
        Facade.RemoveMediator("LogoMediator");
        SendNotification("E_ShowInitPage");
    }

    /// <summary>
    /// 設定登入成功後接下來要做的動作(Enqueue)
    /// </summary>
    private void OnAutoLoginSuccess()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnAutoLoginSuccess");
        // For users who are not OT staff, leaderboard photos are prefetched with an empty
        // callback, and RegularSetBPlusUpdate is scheduled to run once, in the queue's final step
        // just before the loading page closes.
        if (!IsOTStaff)
        {
            RequestLeaderBoardPhoto(delegate (DownloadImageGroupVO imageGroup) { });
            onLoginToMainPageBeforeCloseLoadingPage = delegate ()
            {
                RegularSetBPlusUpdate();
            };
        }
        // The queue is built first and then started; NextLoginSuccessAction runs only its first
        // entry, or goes straight to the main page when the queue is empty.
        ReadyLoginSuccessNextAction();
        NextLoginSuccessAction();
    }

    /// <summary>
    /// 設定登入成功後接下來要做的動作(Enqueue)
    /// </summary>
    public void OnLoginPageLoginSuccess()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnLoginPageLoginSuccess");
        // Same as the auto-login path but without scheduling RegularSetBPlusUpdate, so whatever is
        // already in onLoginToMainPageBeforeCloseLoadingPage still runs at the end.
        if (!IsOTStaff)
        {
            RequestLeaderBoardPhoto(delegate (DownloadImageGroupVO imageGroup) { });
        }
        ReadyLoginSuccessNextAction();
        NextLoginSuccessAction();
    }

    private void ReadyLoginSuccessNextAction()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::ReadyLoginSuccessNextAction");
        // Always starts from a fresh list, discarding leftovers from an earlier login. The order
        // of the Add calls is the order the pop-ups appear: agreement, missing member info, pro
        // expiry, account linking.
        nextLoginSuccessAction = new List<Action>();
        Member m = GetMember();
        // OT members and demo users get none of these pop-ups, OT staff get only the
        // reference-number page, and everyone else gets whichever of the four apply.
        if (!IsOTStaff && !IsOTMember && !IsDemo) // otstaff & demo 不用跳一般的popup
        {
            if (!m.agreed)
            {
                // A member who agreed to an earlier version sees the update box; one who never
                // agreed sees the full agreement.
                if (m.agreed_previous)
                {
                    nextLoginSuccessAction.Add(delegate ()
                    {
                        SendNotification("E_PopUpAgreementUpdateBox");
                    });
                }
                else
                {
                    nextLoginSuccessAction.Add(delegate ()
                    {
                        SendNotification("E_PopUpAgreementBox");
                    });
                }
            }
            //沒檢查過會員資料不完整
            if (gameData.localData.lastHasNotEditMemberInfoDateTime == null || TimeTool.TimeOneEarlyAndEqual(gameData.localData.lastHasNotEditMemberInfoDateTime.Value, TimeTool.CurrentTimeInTraining.AddDays(-1d)))
            {
                // Reached only when lastHasNotEditMemberInfoDateTime is null or passes
                // TimeOneEarlyAndEqual against one day before now; the pop-up is then queued if
                // birthdate, el_id, first name, last name or gender is missing. Example: no stored
                // timestamp and an empty lastname queues the edit pop-up.
                if (m.birthdate == null || m.el_id == null || string.IsNullOrEmpty(m.firstname) || string.IsNullOrEmpty(m.lastname) || string.IsNullOrEmpty(m.gender))
                {
                    nextLoginSuccessAction.Add(delegate ()
                    {
                        PopUpEditMemberInfo();
                    });
                }
            }

            // Former pro users get the expiry notice until HaveReadProExpriedPopUp reports it as
            // read.
            if (HaveBeenProUser() && !HaveReadProExpriedPopUp())
            {
                nextLoginSuccessAction.Add(delegate ()
                {
                    SendNotification("E_PopUpProVersionExpired");
                });
            }
            // The link-account reminder uses the same one-day comparison as the member-info check,
            // against lastHasNotReadPleaseLinkAccountDateTime, and only for unlinked accounts.
            if (!HaveLinkedAccont())
            {
                if (gameData.localData.lastHasNotReadPleaseLinkAccountDateTime == null || TimeTool.TimeOneEarlyAndEqual(gameData.localData.lastHasNotReadPleaseLinkAccountDateTime.Value, TimeTool.CurrentTimeInTraining.AddDays(-1d)) && !IsDemo)
                {
                    nextLoginSuccessAction.Add(delegate ()
                    {
                        SendNotification("E_PopUpPleaseLinkAcount");
                    });
                }
            }
        }
        else if (IsOTStaff)
        {
            // OT staff skip the member pop-ups; their single queued step opens the
            // reference-number entry page.
            nextLoginSuccessAction.Add(delegate ()
            {
                //OT登入
                ShowEnterRefNoPage();
            });
        }
        // The loading page stays up behind the pop-ups; NextLoginSuccessAction closes it once the
        // queue drains.
        if (nextLoginSuccessAction.Count > 0)
        {
            SendNotification("E_ShowLoadingPage");
        }
    }

    /// <summary>
    /// The loading page is closed first so the reference-number page is not covered.
    /// </summary>
    public void ShowEnterRefNoPage()
    {
        SendNotification("E_CloseLoadingPage");
        SendNotification("E_ShowEnterRefNoPage");
    }

    /// <summary>
    /// Staff chose to create a new user from the reference-number page. The staff session is
    /// stashed and saves reloaded before GenNewUser runs, since GenNewUser reads otLocalData; the
    /// OT new-user pop-up is deferred until the loading page closes on the main page.
    /// </summary>
    public void OnEnterRefNoClickNewUser()
    {
        //點擊輸入ref no，new user
        LocalDataToOTLocalData(delegate ()
        {
            onLoginToMainPageAfterCloseLoadingPage = delegate ()
            {
                SendNotification("E_PopUpOTNewUser");
            };
            GenNewUser();
            OnChangeRefNo();
        });
    }
    /// <summary>
    /// Keeps the staff's LocalData in otLocalData so OnCloseGameSettingPopUp can restore it, runs
    /// OnRestartApp, then reloads every save under pSaveFolder and calls onComplete when that load
    /// finishes.
    /// </summary>
    private void LocalDataToOTLocalData(Action onComplete)
    {
        //暫存OT帳號資料 (OT staff登入 => Retry screen => load user資料 => 跑完寫入流程 =>重新開啟OT staff登入)
        gameData.otLocalData = gameData.localData;
        OnRestartApp();
        LoadAllLocalData(AppConst.pSaveFolder, onComplete);
    }

    /// <summary>
    /// Replaces gameData.localData with a blank OT-member card tied to the staff account in
    /// otLocalData, so otLocalData must already be set. lastServerAccessTime and unit_id are copied
    /// from the staff data, and the user is numbered with a per-device counter.
    /// </summary>
    public void GenNewUser()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::GenNewUser");
        gameData.localData = new LocalData();
        gameData.localData.currentMember = new MemberCard();
        gameData.localData.currentMember.dataVersions = new DataVersions();
        gameData.localData.lastServerAccessTime = gameData.otLocalData.lastServerAccessTime;
        GetMemberCard().CreateReadyServerGameInfo(true);

        gameData.localData.currentMember.member = new Member
        {
            u_type = PublicEnum.UType.ot_member.ToString(),
        };
        gameData.localData.currentMember.ot_m_id = gameData.otLocalData.currentMember.member.m_id;
        // dev_id reads as 0 if never stored. The counter key is the staff m_id, "_" and dev_id:
        // for staff id "42" on device 7 the key is "42_7", the first user made gets refCount 1 and
        // the next 2, persisting across runs through PlayerPrefs.
        int dev_id = PlayerPrefs.GetInt("dev_id");
        string key = gameData.localData.currentMember.ot_m_id + "_" + dev_id;
        int refCount = PlayerPrefs.GetInt(key, 0);
        refCount++;
        PlayerPrefs.SetInt(key, refCount);
        gameData.localData.currentMember.dev_id = dev_id;
        gameData.localData.currentMember.refCount = refCount;
        gameData.localData.currentMember.unit_id = gameData.otLocalData.currentMember.member.unit_id;
        gameData.localData.currentMember.member.name_display = "用戶";
    }

    /// <summary>
    /// Restarts the login queue with only member-info editing followed by game settings, and clears
    /// the before-close hook so nothing scheduled by an earlier login runs at the end.
    /// </summary>
    public void OnChangeRefNo()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnChangeRefNo");
        onLoginToMainPageBeforeCloseLoadingPage = null;
        nextLoginSuccessAction = new List<Action>();
        nextLoginSuccessAction.Add(PopUpEditMemberInfo);
        nextLoginSuccessAction.Add(PopUpEditGameSetting);
        NextLoginSuccessAction();
    }
    private void PopUpEditGameSetting()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::PopUpEditGameSetting");
        // The confirm and close handlers travel, in that order, as the notification body; the
        // receiving view decides which one to call.
        SendNotification("E_PopUpEditGameSetting", new Action<BaseClickContent>[] { OnEditGameSettingClickConfirm, OnCloseGameSettingPopUp });
    }

    private void PopUpEditMemberInfo()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::PopUpEditMemberInfo");
        // Sends the profile view object built by GetEditProfileVO as the notification body.
        SendNotification("E_PopUpEditMemberInfo", GetEditProfileVO());
    }

    private void OnEditGameSettingClickConfirm(BaseClickContent baseClickContent)
    {
        // The click content must be a GameSettingContent or this cast throws. After the settings
        // are applied, online mode uploads the OT data and advances the queue whether the upload
        // succeeds or fails; offline it advances at once.
        UpdateGameSetting(((GameSettingContent)baseClickContent).gameSetting, false);
        //關閉all，locale data進login流程。
        SendNotification("E_ShowLoadingPage");
        if (Server.instance.isNetworking)
        {
            UploadAllOTData(delegate ()
            {
                NextLoginSuccessAction();
            }, delegate (string s)
            {
                NextLoginSuccessAction();
            }, null);
        }
        else
        {
            NextLoginSuccessAction();
        }
    }

    private void OnCloseGameSettingPopUp(BaseClickContent baseClickContent)
    {
        // Cancelling the settings pop-up abandons the new user: the staff LocalData comes back and
        // the pending OT new-user pop-up is dropped. The queue is not advanced here.
        gameData.localData = gameData.otLocalData;
        onLoginToMainPageAfterCloseLoadingPage = null;
    }

    public void NextLoginSuccessAction()
    {
        // Runs the head of the queue, then removes it; each queued step shows something whose
        // completion must call this method again. Because removal follows the call, a step that
        // re-entered this method synchronously would find itself still at the head.
        if (nextLoginSuccessAction != null && nextLoginSuccessAction.Count > 0)
        {
            nextLoginSuccessAction[0].Invoke();
            nextLoginSuccessAction.RemoveAt(0);
        }
        else
        {
            // Queue empty: the before-close hook runs once, then the loading page is asked to
            // close and follow up with E_LoginToMainPage, and the startup mediators are removed.
            if (onLoginToMainPageBeforeCloseLoadingPage != null)
            {
                onLoginToMainPageBeforeCloseLoadingPage.Invoke();
                onLoginToMainPageBeforeCloseLoadingPage = null;
            }
            TrainingTarget ttt = GetTodayTrainingTargetFromRawData();
            // A null target leaves the previously loaded todayTrainingTarget in place.
            if (ttt != null)
            {
                gameData.todayTrainingTarget = ttt;
            }
            SendNotification("E_CloseLoadingPage", new Notification("E_LoginToMainPage"));
            Facade.RemoveMediator("LogoMediator");
            Facade.RemoveMediator("LoginMediator");
            Facade.RemoveMediator("OldLoginMediator");
            Facade.RemoveMediator("EnterRefNoPageMediator");
        }
    }

    public void OnLoginToMainPageAfterCloseLoadingPage()
    {
        // Runs the after-close hook at most once; it is cleared even when null.
        if (onLoginToMainPageAfterCloseLoadingPage != null)
        {
            onLoginToMainPageAfterCloseLoadingPage.Invoke();
        }
        onLoginToMainPageAfterCloseLoadingPage = null;
    }
    #endregion

    #region 版本檢查
    public bool IsMaintenance()
    {
        // The server replies with the literal "maintenance" in place of a version list during
        // downtime.
        return serverAppVersionResponse == "maintenance";
    }

    private bool IsLastestVersion()
    {
        // Only the first '|'-separated entry is compared; for "v2.1.0|v2.0.5" the local version is
        // checked against "v2.1.0".
        string[] dataStrs = serverAppVersionResponse.Split('|');//找多個符合的版本
        if (dataStrs.Length > 0)
        {
            return IsLastestVersion(AppConst.Version, dataStrs[0]);
        }
        return true;
    }

    //版本比較大小
    private bool IsLastestVersion(string version, string serverVersion)
    {
        // Returns false only when the local version is found older. Both strings lose every "v"
        // and split on '.', and segments at the same index are compared left to right, as integers
        // when both parse and otherwise with string.Compare; the first unequal segment decides.
        // Example: "v1.2.10" against "1.2.9" gives 1=1, 2=2, 10>9, so true. Segments past the
        // shorter list are ignored, so "1.2" against "1.2.1" is true, and an empty side also gives
        // true.
        bool result = true;
        if (!string.IsNullOrEmpty(serverVersion) && !string.IsNullOrEmpty(version))
        {
            string newServerVersion = serverVersion.Replace("v", string.Empty);
            string newVersion = version.Replace("v", string.Empty);
            string[] serverVersions = newServerVersion.Split('.');
            string[] versions = newVersion.Split('.');
            for (int i = 0; i < versions.Length; i++)
            {
                if (serverVersions.Length > i)
                {
                    int newVI, newServerVI;
                    if (int.TryParse(versions[i], out newVI) && int.TryParse(serverVersions[i], out newServerVI))
                    {
                        if (newVI < newServerVI)
                        {
                            result = false;
                            break;
                        }
                        else if (newVI > newServerVI)
                        {
                            result = true;
                            break;
                        }
                    }
                    else if (string.Compare(versions[i], serverVersions[i]) < 0)
                    {
                        result = false;
                        break;
                    }
                    else if (string.Compare(versions[i], serverVersions[i]) > 0)
                    {
                        result = true;
                        break;
                    }
                }
            }
        }
        return result;
    }
    #endregion

    #region save 讀取 & 轉換
    public void LoadOldSave()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::LoadOldSave");
        // With a legacy file, isOldSaveLoaded is set only after the asynchronous decrypt and
        // parse; without one it is set at once. Either way CheckOldSaveAndNewSave is tried, and it
        // also waits for LoadAllLocalData.
        if (HasOldSave())
        {
            Server.instance.DownloadFileWithDecryptToString(PathUtility.GetFilePath(AppConst.SavePath), (string s) =>
            {
                isOldSaveLoaded = true;
                oldGameData = JsonHandler.Deserialize<OldGameData>(s);
                CheckOldSaveAndNewSave();
            });
        }
        else
        {
            isOldSaveLoaded = true;
            CheckOldSaveAndNewSave();
        }
    }
    private void CheckOldSaveAndNewSave()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::CheckOldSaveAndNewSave");
        // Join point for the two loaders, so whichever finishes second does the work. Online with
        // a legacy save, the old data goes to the server through AppUpgradedDataRestore and login
        // is not started here; offline, the old data is dropped from memory only and the file
        // stays.
        if (isOldSaveLoaded && isAllLocalDataLoaded)
        {
            bool isToLogin = true;
            if (oldGameData != null)
            {
                if (Server.instance.isNetworking)
                {
                    OldSaveUploadServerDatas oldSaveUploadServerDatas = GetUploadServerDatasFromOldSave(oldGameData);
                    Server.instance.AppUpgradedDataRestore(OnAppUpgradedDataRestoreCallback, oldSaveUploadServerDatas);
                    isToLogin = false;
                }
                else
                {
                    oldGameData = null;
                }
            }
            if (isToLogin)
            {
                // The last logged-in user's save is moved into gameData before saves are marked
                // checked, since TryLogin reads gameData.
                if (allLocalData != null && allLocalData.Count > 0)
                {
                    AddGameDataFromAllLocalData();
                }
                isSaveChecked = true;
                TryLogin();
            }
        }

    }

    public void DeleteOldSave()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::DeleteOldSave");
        // Clears both the in-memory copy and the file, so a later start finds no legacy save.
        oldGameData = null;
        FS.DeleteFile(AppConst.SavePath);
    }

    public void LoadAllLocalData(string path, Action onComplete, string[] filtersFileName = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::LoadAllLocalData");
        // Paths equal to path + "\\" + a filter name are skipped and reduce saveCount, and
        // completion fires when the finished-callback count reaches it. Empty or unparsable files
        // still count but add nothing. Example: 3 files with 1 filtered gives saveCount 2, so the
        // second callback completes the load; no files at all completes immediately.
        string[] saveFilePaths = FS.GetSaveFilesPath(path);
        int saveLoadedCount = 0;
        // allLocalData is replaced, not appended to, so results of an earlier load are discarded.
        allLocalData = new List<LocalData>();
        if (saveFilePaths != null && saveFilePaths.Length > 0)
        {
            saveCount = saveFilePaths.Length;
            for (int i = 0; i < saveFilePaths.Length; i++)
            {
                bool isNoUseFile = false;
                if (filtersFileName != null)
                {
                    for (int j = 0; j < filtersFileName.Length; j++)
                    {
                        if (saveFilePaths[i] == path + "\\" + filtersFileName[j])
                        {
                            isNoUseFile = true;
                            saveCount--;
                            break;
                        }
                    }
                }
                if (!isNoUseFile)
                {
                    LoadLocalData(saveFilePaths[i], (string json) =>
                    {
                        if (!string.IsNullOrEmpty(json))
                        {
                            LocalData ld = null;
                            // A deserialization failure is swallowed, leaving ld null so the file
                            // contributes nothing.
                            try
                            {
                                ld = JsonHandler.Deserialize<LocalData>(json);
                            }
                            catch
                            {
                            }
                            if (ld != null)
                            {
                                // lastServerAccessTime is never taken from disk.
                                ld.lastServerAccessTime = null;
                                Dictionary<string, object> jsons2;
                                // The same JSON is walked again as plain dictionaries so that each
                                // training record can be deserialized into a concrete type chosen
                                // from its map key.
                                jsons2 = JsonHandler.Deserialize<Dictionary<string, object>>(json);
                                object values;
                                if (jsons2.TryGetValue("currentMember", out values))
                                {
                                    Dictionary<string, object> jsons3 = JsonHandler.Deserialize<Dictionary<string, object>>(values.ToString());
                                    if (jsons3.TryGetValue("last_trainings", out values))
                                    {
                                        if (values != null)
                                        {
                                            Dictionary<string, object> jsons4 = JsonHandler.Deserialize<Dictionary<string, object>>(values.ToString());
                                            Dictionary<string, List<TrainingGameRecord>> d4 = new Dictionary<string, List<TrainingGameRecord>>();
                                            foreach (KeyValuePair<string, object> kvp4 in jsons4)
                                            {
                                                string key4 = kvp4.Key;
                                                object value4 = kvp4.Value;
                                                List<TrainingGameRecord> gameRecords = new List<TrainingGameRecord>();
                                                List<object> jsons5 = JsonHandler.Deserialize<List<object>>(value4.ToString());
                                                for (int k = 0; k < jsons5.Count; k++)
                                                {
                                                    // The map key names the record type: key "k"
                                                    // resolves "k.GameRecord" through Type.GetType,
                                                    // which without an assembly qualifier only searches
                                                    // the calling assembly and mscorlib; records of a
                                                    // type that does not resolve are dropped.
                                                    Type type = Type.GetType(key4 + ".GameRecord");
                                                    if (type != null)
                                                    {
                                                        object gameRecord = JsonHandler.Deserialize(jsons5[k].ToString(), type);
                                                        if (gameRecord != null)
                                                        {
                                                            gameRecords.Add((TrainingGameRecord)gameRecord);
                                                        }
                                                    }
                                                }
                                                d4.Add(key4, gameRecords);
                                            }

                                            foreach (KeyValuePair<string, List<TrainingGameRecord>> dd in d4)
                                            {
                                                // Assigned through the indexer, so each key's list
                                                // from the first deserialization is replaced by the
                                                // typed list.
                                                ld.currentMember.last_trainings[dd.Key] = dd.Value;
                                            }
                                        }
                                    }
                                    // Same rebuild as last_trainings, applied to the records not
                                    // yet uploaded.
                                    if (jsons3.TryGetValue("non_upload_trainings", out values))
                                    {
                                        if (values != null)
                                        {
                                            Dictionary<string, object> jsons4 = JsonHandler.Deserialize<Dictionary<string, object>>(values.ToString());
                                            Dictionary<string, List<TrainingGameRecord>> d4 = new Dictionary<string, List<TrainingGameRecord>>();
                                            foreach (KeyValuePair<string, object> kvp4 in jsons4)
                                            {
                                                string key4 = kvp4.Key;
                                                object value4 = kvp4.Value;
                                                List<TrainingGameRecord> gameRecords = new List<TrainingGameRecord>();
                                                List<object> jsons5 = JsonHandler.Deserialize<List<object>>(value4.ToString());
                                                for (int k = 0; k < jsons5.Count; k++)
                                                {
                                                    Type type = Type.GetType(key4 + ".GameRecord");
                                                    if (type != null)
                                                    {
                                                        object gameRecord = JsonHandler.Deserialize(jsons5[k].ToString(), type);
                                                        if (gameRecord != null)
                                                        {
                                                            gameRecords.Add((TrainingGameRecord)gameRecord);
                                                        }
                                                    }
                                                }
                                                d4.Add(key4, gameRecords);
                                            }

                                            foreach (KeyValuePair<string, List<TrainingGameRecord>> dd in d4)
                                            {
                                                ld.currentMember.non_upload_trainings[dd.Key] = dd.Value;
                                            }
                                        }
                                    }
                                }
                                allLocalData.Add(ld);
                            }
                        }

                        // Counted whether or not the file yielded data, so one bad file cannot
                        // stall completion.
                        saveLoadedCount++;
                        // saveCount is the number of paths left after filtering, since filtered
                        // files never call back.
                        if (saveLoadedCount == saveCount)
                        {
                            saveCount = 0;
                            isAllLocalDataLoaded = true;
                            if (onComplete != null)
                            {
                                onComplete.Invoke();
                            }
                        }
                    });
                }
            }
            // Covers the case where every path was filtered out: no callback runs, saveCount has
            // fallen to 0, and completion fires here.
            if (saveLoadedCount == saveCount)
            {
                saveCount = 0;
                isAllLocalDataLoaded = true;
                if (onComplete != null)
                {
                    onComplete.Invoke();
                }
            }
        }
        else
        {
            isAllLocalDataLoaded = true;
            if (onComplete != null)
            {
                onComplete.Invoke();
            }
        }
    }

    private void AddGameDataFromAllLocalData()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::AddGameDataFromAllLocalData");
        // Moves the save whose member m_id equals the PlayerPrefs "LastLoginMID" into gameData,
        // creating gameData if needed, and removes it so allLocalData keeps only the other users.
        // Only the first match is used; with no match gameData is left as it was.
        if (allLocalData.Count > 0)
        {
            string lastLoginMID = PlayerPrefs.GetString("LastLoginMID");
            for (int i = 0; i < allLocalData.Count; i++)
            {

                if (lastLoginMID == allLocalData[i].currentMember.member.m_id)
                {
                    if (gameData == null)
                    {
                        gameData = new GameData();
                    }
                    gameData.localData = allLocalData[i];
                    gameData.todayTrainingTarget = GetTodayTrainingTargetFromRawData();
                    allLocalData.RemoveAt(i);
                    break;
                }
            }
        }
    }

    public void TryLogin()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::TryLogin");
        // Both the save check and the version check must be done. An empty version reply or an
        // up-to-date version leads to login; a maintenance reply schedules a pop-up and keeps
        // retrying the version check; an outdated version schedules the update prompt.
        if (isSaveChecked && isVersionChecked)
        {
            bool toTryGoToNextPage = true;
            if (string.IsNullOrEmpty(serverAppVersionResponse) || IsLastestVersion())
            {
                if (Server.instance.isNetworking)
                {
                    // After an old-save upload, a legacy password login takes priority over a
                    // legacy Facebook id; with neither, the legacy fields are cleared and the init
                    // page is chosen.
                    if (isOldSaveUploaded)
                    {
                        //檢查舊存檔有沒有登入資料，有的話改用舊存檔登入
                        if (oldSaveLoginData != null && !string.IsNullOrEmpty(oldSaveLoginData.password))
                        {
                            toTryGoToNextPage = false;
                            // The sound-effect volume is read, defaulting to 0.35, before each
                            // login attempt and before the offline and maintenance routes.
                            soundSFXVolume = PlayerPrefs.GetFloat("soundSFX", 0.35f);
                            OldSaveLogin(oldSaveLoginData.name, oldSaveLoginData.password);
                        }
                        else if (!string.IsNullOrEmpty(oldSaveFBId))
                        {
                            toTryGoToNextPage = false;
                            soundSFXVolume = PlayerPrefs.GetFloat("soundSFX", 0.35f);
                            OldSaveFBLogin(oldSaveFBId);
                        }
                        else
                        {
                            oldSaveLoginData = null;
                            oldSaveFBId = null;
                            nextPageAction = ToInitPage;
                        }
                    }
                    else if (gameData != null)
                    {
                        Member m = GetMemberCard().member;
                        // A Facebook id wins over a password; a member with neither is discarded
                        // and sent to the init page.
                        if (!string.IsNullOrEmpty(m.fbid))
                        {
                            toTryGoToNextPage = false;
                            soundSFXVolume = PlayerPrefs.GetFloat("soundSFX", 0.35f);
                            AutoFBLogin(m.fbid);
                        }
                        else if (!string.IsNullOrEmpty(m.password))
                        {
                            toTryGoToNextPage = false;
                            soundSFXVolume = PlayerPrefs.GetFloat("soundSFX", 0.35f);
                            AutoLogin(m.m_id, m.password);
                        }
                        else
                        {
                            gameData = null;
                            nextPageAction = ToInitPage;
                        }
                    }
                    else
                    {
                        nextPageAction = ToInitPage;
                    }
                }
                else if (gameData != null)
                {
                    soundSFXVolume = PlayerPrefs.GetFloat("soundSFX", 0.35f);
                    // Offline auto-login is recorded locally as a pending login record for later
                    // upload.
                    AddAutoLoginRecord(PublicEnum.LoginRecordType.auto);
                    nextPageAction = OnAutoLoginSuccess;
                }
                else
                {
                    nextPageAction = ToInitPage;
                }

                // Login was decided, so any periodic version retry is stopped.
                NoNeedToVersionCheck();
            }
            else if (IsMaintenance())
            {
                // With a save the user sees the maintenance loading box; without one, the plain
                // maintenance box.
                if (gameData != null)
                {
                    nextPageAction = delegate ()
                    {
                        SendNotification("E_PopUpMaintenanceLoadingBox");
                    };
                    soundSFXVolume = PlayerPrefs.GetFloat("soundSFX", 0.35f);
                }
                else
                {
                    nextPageAction = Maintenance;
                }
                NeedToRetryVersionCheck();
            }
            else if (!IsLastestVersion())
            {
                nextPageAction = delegate ()
                {
                    SendNotification("E_PopUpGoToUpdateApp");
                };
                NoNeedToVersionCheck();
            }
            // Only routes that did not start an asynchronous login move the page on from here.
            if (toTryGoToNextPage)
            {
                TryGoToNextPage();
            }
        }
    }

    private void AddAutoLoginRecord(PublicEnum.LoginRecordType loginRecordType)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::AddAutoLoginRecord");
        // The pending-records list is created on first use, then one record is appended, stamped
        // with the training-time clock and the enum's integer as login_mode.
        MemberCard memberCard = GetMemberCard();
        if (memberCard.nonUploadloginRecords == null)
        {
            memberCard.nonUploadloginRecords = new List<LoginRecord>();
        }
        memberCard.nonUploadloginRecords.Add(new LoginRecord()
        {
            m_id = memberCard.member.m_id,
            client = "brainastic",
            version = AppConst.Version,
            datetime = TimeTool.CurrentTimeInTraining,
            login_mode = ((int)loginRecordType)

        });
    }

    private void NoNeedToVersionCheck()
    {
        // Paired with NeedToRetryVersionCheck: the flag and the server's retry loop are switched
        // together.
        needToVersionCheck = false;
        Server.instance.TryStopRetryVersionChecking();
    }

    private void NeedToRetryVersionCheck()
    {
        needToVersionCheck = true;
        // OnRetryVersionCheckCallback receives each retried version check while maintenance lasts.
        Server.instance.RetryCheckVersion(OnRetryVersionCheckCallback);
    }

    private void TryGoToNextPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::TryGoToNextPage");
        // Does nothing until the logo animation ends. When checks are done and a route is set, the
        // loading page closes with E_LogoAnimationEndNextAction as its follow-up; otherwise the
        // loading page is shown to wait.
        if (isLogoAnimationEnd)
        {
            if (isSaveChecked && isVersionChecked && nextPageAction != null)
            {
                SendNotification("E_CloseLoadingPage", new Notification("E_LogoAnimationEndNextAction"));
            }
            else
            {
                SendNotification("E_ShowLoadingPage");
            }
        }
    }

    public void NextPageAction()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::NextPageAction");
        // nextPageAction must be set before this is called; it runs once and is then cleared.
        nextPageAction();
        nextPageAction = null;
    }

    private void Maintenance()
    {
        SendNotification("E_PopUpMaintenanceBox");
    }

    public void OfflineMode()
    {
        // Offline play reuses the auto-login success path, queue and pop-ups included.
        OnAutoLoginSuccess();
    }
    #endregion

    #region 舊存檔轉資料並上傳
    public OldSaveUploadServerDatas GetUploadServerDatasFromOldSave(OldGameData oldGameData)
    {
        // Flattens every non-null per-game record list of the legacy save into one gameRecords
        // list in a fixed game order, then adds the training target, tutorial progress and
        // questionnaires when present.
        OldSaveUploadServerDatas oldSaveUploadServerDatas = new OldSaveUploadServerDatas();
        oldSaveUploadServerDatas.gameRecords = new List<object>();

        if (oldGameData.a003_conveyorbelt != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.a003_conveyorbelt);
        }
        if (oldGameData.a009_insect != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.a009_insect);
        }
        if (oldGameData.a013_dropcard != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.a013_dropcard);
        }
        if (oldGameData.a016_quickeye != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.a016_quickeye);
        }
        if (oldGameData.e002_ice != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.e002_ice);
        }
        if (oldGameData.e008_fromsmalltobig != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.e008_fromsmalltobig);
        }
        if (oldGameData.e012_otherhalf != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.e012_otherhalf);
        }
        if (oldGameData.f003_pietmondrianmansion != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.f003_pietmondrianmansion);
        }
        if (oldGameData.f008_colorshape != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.f008_colorshape);
        }
        if (oldGameData.f009_darumaotoshi != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.f009_darumaotoshi);
        }
        if (oldGameData.l002_antonym != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.l002_antonym);
        }
        if (oldGameData.l003_sailboat != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.l003_sailboat);
        }
        if (oldGameData.m006_memorycard != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.m006_memorycard);
        }
        if (oldGameData.m010_hiking != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.m010_hiking);
        }
        if (oldGameData.m013_clickbyorder != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.m013_clickbyorder);
        }
        if (oldGameData.m014_sushimi != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.m014_sushimi);
        }
        if (oldGameData.m015_correctcolor != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.m015_correctcolor);
        }
        if (oldGameData.m017_embroidery != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.m017_embroidery);
        }
        if (oldGameData.v001_pairing != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.v001_pairing);
        }
        if (oldGameData.v006_set != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.v006_set);
        }
        if (oldGameData.v009_cantseeme != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.v009_cantseeme);
        }
        if (oldGameData.v011_mostcolor != null)
        {
            oldSaveUploadServerDatas.gameRecords.AddRange(oldGameData.v011_mostcolor);
        }


        if (oldGameData.currentMember != null)
        {
            if (oldGameData.currentMember.trainingTarget != null)
            {
                List<OldTrainingProgress> validProgresses = null;
                if (oldGameData.currentMember.trainingTarget.progresses != null)
                {
                    validProgresses = new List<OldTrainingProgress>();
                    OldTrainingTarget oldTrainingTarget = oldGameData.currentMember.trainingTarget;
                    // start_date and end_date must parse or DateTime.Parse throws. A progress is
                    // kept only if its date parses and lies within the range, both ends included:
                    // for a range from the 1st to the 30th, an entry on the 30th is kept and one
                    // on the 31st dropped.
                    DateTime sDate = DateTime.Parse(oldTrainingTarget.start_date);
                    DateTime eDate = DateTime.Parse(oldTrainingTarget.end_date);
                    for (int i = 0; i < oldGameData.currentMember.trainingTarget.progresses.Count; i++)
                    {
                        DateTime date;
                        if (DateTime.TryParse(oldTrainingTarget.progresses[i].date, out date) && TimeTool.TimeOneEarlyAndEqual(sDate, date) && TimeTool.TimeOneEarlyAndEqual(date, eDate))
                        {

                            validProgresses.Add(oldTrainingTarget.progresses[i]);
                        }
                    }
                }
                // The passed oldGameData is altered here; a null progresses list stays null rather
                // than becoming empty.
                oldGameData.currentMember.trainingTarget.progresses = validProgresses;
                oldSaveUploadServerDatas.trainingTarget = oldGameData.currentMember.trainingTarget;
            }
            if (oldGameData.currentMember.tutorialProgress != null)
            {
                oldSaveUploadServerDatas.tutorialProgress = oldGameData.currentMember.tutorialProgress;
            }
        }

        if (oldGameData.Questionnaires != null)
        {
            oldSaveUploadServerDatas.questionnaires = oldGameData.Questionnaires;
        }
        return oldSaveUploadServerDatas;
    }

    private NewSaveUploadServerDatas MergeNewUploadServerDatasFromNewSave(int syncDataType = 511)
    {
        // Folds a fresh snapshot into lastNewSaveUploadServerDatas instead of replacing it, so
        // that field must already hold a snapshot from one of the Get methods.
        lastNewSaveUploadServerDatas.Merge(GetUploadServerDatasFromNewSave(syncDataType));
        return lastNewSaveUploadServerDatas;
    }

    public NewSaveUploadServerDatas GetNewUploadServerDatasFromNewSave(int syncDataType = 511)
    {
        // Replaces lastNewSaveUploadServerDatas with a fresh snapshot; syncDataType is passed
        // through unchanged.
        lastNewSaveUploadServerDatas = GetUploadServerDatasFromNewSave(syncDataType);
        return lastNewSaveUploadServerDatas;
    }

    public NewSaveUploadServerDatas GetOTNewUploadServerDatasFromNewSave(string mid, string refCode, int syncDataType = 511)
    {

        // The OT payload is built for refCode first, and mid is applied to it afterwards through
        // UpdateMID.
        lastNewSaveUploadServerDatas = GetOTUploadServerDatasFromNewSave(refCode, syncDataType);
        lastNewSaveUploadServerDatas.UpdateMID(mid);
        return lastNewSaveUploadServerDatas;
    }

    private NewSaveUploadServerDatas GetUploadServerDatasFromNewSave(int syncDataType = 511)
    {
        NewSaveUploadServerDatas newSaveUploadServerDatas = new NewSaveUploadServerDatas();
        // The current user is collected first, then every other loaded user, into one payload.
        // Error log lines are attached only when a log file exists, and the same read refreshes
        // afer50lineLog for SaveLogFile; with no users at all, an empty payload is returned and
        // the log is not read.
        if (allLocalData != null && allLocalData.Count > 0 || gameData!=null && gameData.localData!=null)
        {
            if (gameData != null && gameData.localData != null)
            {
                GetUploadServerDataFromOneUser(newSaveUploadServerDatas, gameData.localData, syncDataType);
            }
            if (allLocalData != null && allLocalData.Count > 0)
            {
                for (int i = 0; i < allLocalData.Count; i++)
                {
                    GetUploadServerDataFromOneUser(newSaveUploadServerDatas, allLocalData[i], syncDataType);
                }
            }
            string[] errorLogs = null;
            if (HasLoggingFile())
            {
                FS.GetLoggingString(AppConst.LogPath, out errorLogs, out afer50lineLog);
            }
            if (errorLogs != null)
            {
                newSaveUploadServerDatas.errorLogs = errorLogs;
            }
        }
        return newSaveUploadServerDatas;
    }
    #endregion
}
