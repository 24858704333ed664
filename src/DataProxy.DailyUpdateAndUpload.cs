/*
 * Keeps the player's local save and the server in step: it uploads pending data and merges the
 * server's replies back into local state. Each upload method first fills the shared
 * lastNewSaveUploadServerDatas from local data, sends it, and in its reply callback converts or
 * removes what the server accepted before clearing that batch. A batch still waiting on a reply
 * blocks a new upload of the same kind. Members flagged by IsOTMember use UploadAllOTData instead.
 * That call first creates or refreshes the current member, then walks allLocalData one member at a
 * time. Server training targets are de-duplicated and sorted before TryAddTodayTrainingTarget
 * picks today's target.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
using System.Collections.Generic;
using UnityEngine;
public partial class DataProxy : Proxy, IProxy {

    #region Daily Update
    /// <summary>
    /// Does nothing while isInGame is set. The callback is invoked only after a server reply, and
    /// only on success for OT members. An OT member with an empty m_id, or a non-OT member whose
    /// GetAvailableUploadDataTpye call returns 0, never gets the callback.
    /// </summary>
    public void DailyUpdate(System.Action callback) {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::DailyUpdate");
        if (!isInGame) {
            if (IsOTMember) {
                if (!string.IsNullOrEmpty(GetMember().m_id)) {
                    // The error delegate is empty, so a failed OT upload ends silently and the
                    // callback is skipped.
                    UploadAllOTData(() => {
                        if (callback != null) callback();
                    },
                    (s) => {

                    },
                    (serverdata) => {
                        // The incoming reply is changed in place, so anything that later reads
                        // serverdata.infos.trainingTargets sees the de-duplicated, sorted array.
                        if (serverdata != null) {
                            if (serverdata.infos.trainingTargets != null) {
                                // Keeps the first target for each start_date and drops later ones
                                // with the same date. For example, targets dated A, B, A keep the
                                // first A and B. The nested scan costs O(n²), which is fine for
                                // the short lists requested.
                                List<TrainingTarget> nonDuplicateTrainingTarget = new List<TrainingTarget>();
                                for (int i = 0; i < serverdata.infos.trainingTargets.Length; i++) {
                                    bool lidAdd = false;
                                    for (int j = 0; j < nonDuplicateTrainingTarget.Count; j++) {
                                        if (nonDuplicateTrainingTarget[j].start_date == serverdata.infos.trainingTargets[i].start_date) {
                                            lidAdd = true;
                                            break;
                                        }
                                    }
                                    if (!lidAdd)
                                        nonDuplicateTrainingTarget.Add(serverdata.infos.trainingTargets[i]);
                                }
                                // Comparing b to a sorts the list in descending order of
                                // GetStartAndEndTime, so the newest target comes first at index 0.
                                // TryAddTodayTrainingTarget depends on this, since it starts from
                                // element 0.
                                nonDuplicateTrainingTarget.Sort((a, b) => b.GetStartAndEndTime().CompareTo(a.GetStartAndEndTime()));
                                serverdata.infos.trainingTargets = nonDuplicateTrainingTarget.ToArray();
                            }
                            TryAddTodayTrainingTarget(serverdata.infos.trainingTargets);
                        }
                    });
                }
            }
            else {
                // A return of 0 means there is nothing to sync, so no request is sent.
                int dataType = lastNewSaveUploadServerDatas.GetAvailableUploadDataTpye(511);
                if (dataType != 0) {
                    // Collects the pending local data for the chosen type into a fresh batch. That
                    // batch is later used to reconcile the reply and is cleared by
                    // ClearUploadedData.
                    NewSaveUploadServerDatas uploadServerDatas = MergeNewUploadServerDatasFromNewSave(dataType);
                    Server.instance.GetBrainasticInfos(GetMember().m_id, GetAllRequestDict(GetTodayMttId(), 511), uploadServerDatas, GetMemberCard().dataVersions, (s) => {
                        bool haveChange = false;
                        // The game may have started while the request was in flight. In that case
                        // the reply is ignored, but the batch is still cleared and the callback
                        // still runs.
                        if (!isInGame) {
                            // The access time is reset before parsing, so a failed or empty reply
                            // leaves it null rather than stale.
                            lastServerAccessTime = null;
                            if (!string.IsNullOrEmpty(s)) {
                                // Uses the same de-duplicate-then-sort-descending pass as the OT
                                // path above, so both paths hand TryAddTodayTrainingTarget a list
                                // with the newest target first.
                                ServerAllInfoData serverAllInfoData = PelraVio.JsonHandler.Deserialize<ServerAllInfoData>(s);
                                if (serverAllInfoData != null && serverAllInfoData.infos != null) {
                                    if (serverAllInfoData.infos.trainingTargets != null) {
                                        List<TrainingTarget> nonDuplicateTrainingTarget = new List<TrainingTarget>();
                                        for (int i = 0; i < serverAllInfoData.infos.trainingTargets.Length; i++) {
                                            bool lidAdd = false;
                                            for (int j = 0; j < nonDuplicateTrainingTarget.Count; j++) {
                                                if (nonDuplicateTrainingTarget[j].start_date == serverAllInfoData.infos.trainingTargets[i].start_date) {
                                                    lidAdd = true;
                                                    break;
                                                }
                                            }
                                            if (!lidAdd)
                                                nonDuplicateTrainingTarget.Add(serverAllInfoData.infos.trainingTargets[i]);
                                        }
                                        nonDuplicateTrainingTarget.Sort((a, b) => b.GetStartAndEndTime().CompareTo(a.GetStartAndEndTime()));
                                        serverAllInfoData.infos.trainingTargets = nonDuplicateTrainingTarget.ToArray();
                                    }
                                    // Returns whether local data changed. That result alone
                                    // decides whether SaveAll runs below.
                                    haveChange = ConvertServerDataToLocalData(uploadServerDatas, serverAllInfoData);
                                }
                                // This runs only when the reply parsed and holds infos.
                                if (serverAllInfoData != null && serverAllInfoData.infos != null)
                                    TryAddTodayTrainingTarget(serverAllInfoData.infos.trainingTargets);
                            }
                        }
                        // Clearing happens whatever the reply was, which lets the next DailyUpdate
                        // build a new batch. Unacknowledged items stay in local data and are
                        // gathered again next time.
                        uploadServerDatas.ClearUploadedData(dataType);
                        if (haveChange) {
                            SaveAll();
                        }
                        if (callback != null) callback();
                    });
                }
            }
        }
    }

    /// <summary>
    /// Chooses today's training target from the server list or from local generation, then stores
    /// it in gameData.todayTrainingTarget. If the choice changed, it also drops a questionnaire
    /// that no longer matches and pushes total_progress to the UI. Callers pass the de-duplicated
    /// list that is sorted newest first.
    /// </summary>
    void TryAddTodayTrainingTarget(TrainingTarget[] serverTrainingTarget) {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::TryAddTodayTrainingTarget");
        bool haveChange = false;
        TrainingTarget localTrainingTarget = GetTodayTrainingTarget();
        TrainingTarget useServerTrainingTarget = null;
        DateTime useServerTrainingTargetDate;
        bool fromServerExist = false;
        if (serverTrainingTarget != null) {
            // Server data is only used when the first entry has exactly 4 progresses. An empty
            // array, or a first entry with any other count, sets fromServerExist instead.
            if (serverTrainingTarget.Length > 0 && serverTrainingTarget[0].progresses != null && serverTrainingTarget[0].progresses.Count == 4) {
                // If element 0's date fails to parse, TryParse leaves useServerTrainingTargetDate
                // at DateTime.MinValue. Later entries are then compared against that value.
                if (DateTime.TryParse(serverTrainingTarget[0].start_date, out useServerTrainingTargetDate)) {
                    useServerTrainingTarget = serverTrainingTarget[0];
                }
                // Walks the remaining entries and switches to an entry whenever TimeTool.DayOneNew
                // returns true for its date against the current pick. The pick's date moves with
                // it, so each entry is compared with the best so far.
                for (int i = 1; i < serverTrainingTarget.Length; i++) {
                    DateTime dt;
                    if (DateTime.TryParse(serverTrainingTarget[i].start_date, out dt)) {
                        if (TimeTool.DayOneNew(dt, useServerTrainingTargetDate)) {
                            useServerTrainingTarget = serverTrainingTarget[i];
                            useServerTrainingTargetDate = dt;
                        }
                    }
                }
            }
            else {
                fromServerExist = true;
            }
        }
        // This branch runs when server data was present but unusable. A target is generated
        // locally only if none exists yet. If the server array had entries, slot 0 is overwritten
        // with the generated target, and a copy of the array is stored on the member card. If a
        // local target already exists, nothing changes.
        if (fromServerExist) {
            if (localTrainingTarget == null) {
                GenTodayNonUploadTrainingTarget();
                haveChange = true;
                useServerTrainingTarget = GetTodayTrainingTarget();
                if (serverTrainingTarget.Length > 0) {
                    serverTrainingTarget[0] = useServerTrainingTarget;
                    GetMemberCard().serverTrainingTarget = new List<TrainingTarget>(serverTrainingTarget);
                }
            }
        }
        else if (localTrainingTarget != null) {
            if (serverTrainingTarget != null && serverTrainingTarget.Length > 0) {
                haveChange = localTrainingTarget.start_date != useServerTrainingTarget.start_date;
                gameData.todayTrainingTarget = useServerTrainingTarget;
            }
        }
        else {
            // There is no local target, so any server pick is adopted and always counts as a
            // change.
            if (serverTrainingTarget != null && serverTrainingTarget.Length > 0) {
                haveChange = true;
                gameData.todayTrainingTarget = useServerTrainingTarget;
            }
        }
        if (haveChange) {
            // Only the first questionnaire is checked. If its creation date, formatted by
            // TimeTool.TargetdayString, does not equal the new target's start_date, the whole
            // questionnaire list is dropped.
            if (GetMemberCard().todayQuestionnaire != null && GetMemberCard().todayQuestionnaire.Count > 0) {
                if (TimeTool.TargetdayString(GetMemberCard().todayQuestionnaire[0].oncreate_datetime.Value.Date) != useServerTrainingTarget.start_date) {
                    GetMemberCard().todayQuestionnaire = null;
                }
            }
            // A whole value such as 42 prints as "42", parses, and is used directly. A fractional
            // value such as 42.5 fails int.TryParse and is floored to 42.
            if (useServerTrainingTarget.total_progress.HasValue) {
                string tmp = useServerTrainingTarget.total_progress.Value.ToString();
                int testResult;
                if (int.TryParse(tmp, out testResult))
                    SetUIProgress(testResult);
                else
                    SetUIProgress(Mathf.FloorToInt(useServerTrainingTarget.total_progress.Value));
            }
        }
    }
    #endregion

    #region Upload
    /// <summary>
    /// An OT member without an m_id is skipped. Other members proceed without an m_id check.
    /// </summary>
    void UploadSettingData() {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UploadSettingData");
        if (IsOTMember) {
            if (string.IsNullOrEmpty(GetMember().m_id)) {
                return;
            }
        }
        if (!Server.instance.isNetworking) return;
        // A non-empty favoriteGames list means an earlier settings upload has not yet been
        // answered. Its callback clears the list, so the request is dropped here and not queued.
        if (lastNewSaveUploadServerDatas.favoriteGames != null && lastNewSaveUploadServerDatas.favoriteGames.Count > 0) {
            Debug.Log("upload data stacking");
            return;
        }
        // Fills lastNewSaveUploadServerDatas from local data and returns whether there is anything
        // to send. When it returns false, no request is made.
        bool haveData = GetNonUploadFavouriteGames(lastNewSaveUploadServerDatas, gameData.localData);
        if (haveData) {
            Server.instance.UploadSettingData(GetMember().m_id, GetSettingRequestDict(), lastNewSaveUploadServerDatas, GetMemberCard().dataVersions, (s) => {
                // Reset first, so lastServerAccessTime is non-null afterwards only if a reply
                // without error carried infos.
                lastServerAccessTime = null;
                if (!string.IsNullOrEmpty(s)) {
                    ServerAllInfoData serverAllInfoData = PelraVio.JsonHandler.Deserialize<ServerAllInfoData>(s);
                    if (serverAllInfoData != null) {
                        if (string.IsNullOrEmpty(serverAllInfoData.error)) {
                            bool haveChange = false;
                            if (serverAllInfoData.infos != null) {
                                lastServerAccessTime = serverAllInfoData.now;
                                // Using |= runs both steps even when the first one reports a
                                // change, so acknowledged items are still removed from the
                                // non-uploaded set.
                                haveChange |= UpdateSettingData(serverAllInfoData, GetMemberCard());
                                haveChange |= RemoveNonUploadData(lastNewSaveUploadServerDatas, serverAllInfoData);
                            }
                            if (haveChange) {
                                SaveLocalData();
                            }
                        }
                    }
                }
                // Always clears this upload's share of the batch, success or not, which reopens
                // the gate checked above.
                lastNewSaveUploadServerDatas.ClearUploadedData(8);
            });
        }
    }
    /// <summary>
    /// OT members return before anything is stored. For others, the progress is written to the
    /// game's nonUploadTutorialProgress and saved locally before the network check. This keeps
    /// offline progress so a later call can send it.
    /// </summary>
    public void UploadTutorialProgress(string gameName, List<int> tutorialProgress) {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UploadTutorialProgress");
        if (IsOTMember) return;
        GetServerGameInfoByName(gameName).nonUploadTutorialProgress = tutorialProgress.ToArray();
        SaveLocalData();
        if (!Server.instance.isNetworking) return;
        // Same gate as the other uploads: an unanswered tutorial batch blocks this send. The
        // stored progress is picked up by GetNonUploadTutrialProgress next time.
        if (lastNewSaveUploadServerDatas.tutorialProgresses != null && lastNewSaveUploadServerDatas.tutorialProgresses.Count > 0) {
            Debug.Log("upload data stacking");
            return;
        }
        if (GetNonUploadTutrialProgress(lastNewSaveUploadServerDatas, gameData.localData)) {
            Server.instance.UploadTutorialProgress(GetMember().m_id, GetTutorialProgressRequestDict(), lastNewSaveUploadServerDatas, GetMemberCard().dataVersions, (s) => {
                lastServerAccessTime = null;
                if (!string.IsNullOrEmpty(s)) {
                    ServerAllInfoData serverAllInfoData = PelraVio.JsonHandler.Deserialize<ServerAllInfoData>(s);
                    if (serverAllInfoData != null) {
                        if (string.IsNullOrEmpty(serverAllInfoData.error)) {
                            bool haveChange = false;
                            if (serverAllInfoData.infos != null) {
                                lastServerAccessTime = serverAllInfoData.now;
                                haveChange |= UpdateTutrialProgressData(serverAllInfoData, GetMemberCard());
                                haveChange |= RemoveNonUploadData(lastNewSaveUploadServerDatas, serverAllInfoData);
                            }
                            if (haveChange) {
                                SaveLocalData();
                            }
                        }
                    }
                }
                // Cleared whatever the reply was. Items the server did not acknowledge remain in
                // local non-uploaded data.
                lastNewSaveUploadServerDatas.ClearUploadedData(16);
            });
        }
    }
    /// <summary>
    /// There is no OT check here, so this is the upload path for members that use game records
    /// directly. OT members go through UploadOTGameRecord.
    /// </summary>
    public void UploadGameRecord() {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UploadGameRecord");
        if (!Server.instance.isNetworking) {
            return;
        }
        if (lastNewSaveUploadServerDatas.gameRecords != null && lastNewSaveUploadServerDatas.gameRecords.Count > 0) {
            Debug.Log("upload data stacking");
            return;
        }
        if (GetNonUploadTrainingGameRecord(lastNewSaveUploadServerDatas, gameData.localData)) {

            // These flags are set only when a request is actually sent. If there is no network, a
            // batch is still pending, or there are no records, OnUploadGameRecordComplete is not
            // called and any waiting onRecordReadyUploadComplete stays registered.
            isRecordReadyUploading = true;
            hadGameRecordUpload = false;
            Server.instance.UploadGameRecord(GetMember().m_id, GetGameRecordRequestDict(GetTodayMttId()), lastNewSaveUploadServerDatas, GetMemberCard().dataVersions, (s) => {
                // Becomes true only for a reply that parses and carries infos. It is then copied
                // into hadGameRecordUpload for whoever waits on completion.
                bool haveServerResult = false;
                if (!string.IsNullOrEmpty(s)) {
                    ServerAllInfoData serverAllInfoData = PelraVio.JsonHandler.Deserialize<ServerAllInfoData>(s);
                    if (serverAllInfoData != null) {
                        if (serverAllInfoData.infos != null) {
                            Debug.Log(lastServerAccessTime);
                            lastServerAccessTime = serverAllInfoData.now;
                            bool haveChange = false;
                            haveChange = (!lastServerAccessTime.HasValue || (serverAllInfoData.now.HasValue && serverAllInfoData.now.Value.Date != lastServerAccessTime.Value.Date));
                            // Every update is chained with |= rather than ||, so each step runs on
                            // every reply. None of them is skipped because an earlier one already
                            // reported a change.
                            haveChange |= UpdateGameRecordData(lastNewSaveUploadServerDatas, serverAllInfoData, GetMemberCard());
                            haveChange |= UpdateStatData(serverAllInfoData, GetMemberCard());
                            haveChange |= UpdateTrainingTarget(serverAllInfoData, GetMemberCard());
                            haveChange |= UpdatePlayerLevel(serverAllInfoData, GetMemberCard());
                            haveChange |= UpdateGameLevel(serverAllInfoData, GetMemberCard());
                            haveChange |= RemoveNonUploadData(lastNewSaveUploadServerDatas, serverAllInfoData);
                            haveChange |= CheckTodayQuestionnireDate(serverAllInfoData, GetMemberCard());
                            if (haveChange) {
                                SaveLocalData();
                            }
                            haveServerResult = true;
                        }
                    }
                }
                // The batch is cleared before the completion handler runs. Any upload triggered
                // from the waiting callback therefore sees an empty batch and is not blocked.
                lastNewSaveUploadServerDatas.ClearUploadedData(2);
                hadGameRecordUpload = haveServerResult;
                OnUploadGameRecordComplete();
            });
        }
    }

    /// <summary>
    /// The OT counterpart of UploadGameRecord. It reports through the same flags and completion
    /// handler, but it sends everything through UploadAllOTData.
    /// </summary>
    void UploadOTGameRecord() {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UploadOTGameRecord");
        if (!Server.instance.isNetworking) {
            return;
        }
        isRecordReadyUploading = true;
        hadGameRecordUpload = false;
        UploadAllOTData(() => {
            // Success is reported only after UploadAllOTData finishes, including the chain over
            // other local members. That chain calls onSuccess even when it stops early on a member
            // that failed.
            hadGameRecordUpload = true;
            OnUploadGameRecordComplete();
        },
        (s) => {
            hadGameRecordUpload = false;
            OnUploadGameRecordComplete();
        });
    }

    /// <summary>
    /// Ends an upload cycle for both game-record paths. The waiter in onRecordReadyUploadComplete
    /// is one-shot: it is invoked once, then removed. hadGameRecordUpload is reset only when a
    /// waiter consumed it; otherwise the value stays for a later reader.
    /// </summary>
    void OnUploadGameRecordComplete() {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnUploadGameRecordComplete");
        isRecordReadyUploading = false;
        if (onRecordReadyUploadComplete != null) {
            SendNotification("E_CloseMiniLoading");
            // Invoking the waiter before it is nulled allows it to register a new waiter. That new
            // waiter would then be wiped by the next line.
            onRecordReadyUploadComplete(isGameDailyUpdateToApp);
            onRecordReadyUploadComplete = null;
            hadGameRecordUpload = false;
        }
    }

    void UploadQuestionnaire() {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UploadQuestionnaire");
        if (IsOTMember) {
            if (string.IsNullOrEmpty(GetMember().m_id)) {
                return;
            }
        }
        if (!Server.instance.isNetworking) return;
        // A questionnaire upload still waiting on a reply blocks new ones. The callback clears
        // the pending questionnaires whatever the reply was; the local non-uploaded copy is what
        // gets sent next time.
        if (lastNewSaveUploadServerDatas.questionnaires != null && lastNewSaveUploadServerDatas.questionnaires.Count > 0) {
            return;
        }
        bool haveData = GetNonUploadQuestionnire(lastNewSaveUploadServerDatas, gameData.localData);
        if (haveData) {
            // Unlike the other uploads, only the questionnaire list is sent. There is no request
            // dictionary or data versions.
            Server.instance.UploadQuestionnaire(GetMember().m_id, lastNewSaveUploadServerDatas.questionnaires, (s) => {
                lastServerAccessTime = null;
                if (!string.IsNullOrEmpty(s)) {
                    ServerAllInfoData serverAllInfoData = PelraVio.JsonHandler.Deserialize<ServerAllInfoData>(s);
                    if (serverAllInfoData != null) {
                        // The reply's error field is not checked, so now is taken as sent, even if
                        // null.
                        lastServerAccessTime = serverAllInfoData.now;
                        bool haveChange = false;
                        haveChange |= RemoveNonUploadData(lastNewSaveUploadServerDatas, serverAllInfoData);
                        if (haveChange) {
                            SaveLocalData();
                        }
                    }
                }
                lastNewSaveUploadServerDatas.ClearUploadedData(4);
            });
        }
    }
    /// <summary>
    /// The request is wrapped in an action so it can be postponed. While isRequestingPhotos is set,
    /// the action is parked in onRequestingPhotosCallback, and a second call in that window
    /// replaces the first. onSuccess and onError are called without null checks, so callers pass
    /// both.
    /// </summary>
    public void UploadPhoto(byte[] data, System.Action onSuccess, System.Action<string> onError) {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UploadPhoto");
        System.Action act = () => {
            // The member is read when the action runs, not when UploadPhoto is called, so a
            // deferred upload goes to whoever is the member at that time.
            Member member = GetMember();
            Server.instance.EditMemberPhoto(member.m_id, data, (json) => {
                if (!string.IsNullOrEmpty(json)) {
                    ServerEditMemberPhotoData serverEditMemberPhotoData = PelraVio.JsonHandler.Deserialize<ServerEditMemberPhotoData>(json);
                    if (serverEditMemberPhotoData != null) {
                        // Success needs the server's done field to echo this member's m_id. A hash
                        // means the photo is stored locally with that hash. A success without a
                        // hash removes the local photo.
                        if (!string.IsNullOrEmpty(serverEditMemberPhotoData.done) && serverEditMemberPhotoData.done == member.m_id) {
                            if (!string.IsNullOrEmpty(serverEditMemberPhotoData.hash)) {
                                AddPhoto(member.m_id, data, serverEditMemberPhotoData.hash);
                            }
                            else {
                                RemovePhoto(member.m_id);
                            }
                            SaveLocalData();
                            onSuccess();
                        }
                        else {
                            // Covers both a done field that names a different member and a missing
                            // done field, passing along the server's error text.
                            onError(serverEditMemberPhotoData.error);
                        }
                    }
                    else {
                        onError(null);
                    }
                }
                else {
                    onError(null);
                }
            });
        };
        if (isRequestingPhotos)
            onRequestingPhotosCallback = act;
        else
            act();
    }
    #endregion

    /// <summary>
    /// Accepts the login only for the roles member, ot_staff and ot_member. The order is: convert
    /// server data, run onPreSave, persist, then onSuccess. onPreSave therefore sees the converted
    /// local data before anything is written.
    /// </summary>
    void CheckServerLoginData(System.Action onSuccess, System.Action<string> onError, System.Action onPreSave, ServerLoginData serverLoginData, NewSaveUploadServerDatas uploadServerDatas) {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::CheckServerLoginData");
        if (serverLoginData != null) {
            if (serverLoginData.role == PublicEnum.UType.member.ToString()
                || serverLoginData.role == PublicEnum.UType.ot_staff.ToString()
                || serverLoginData.role == PublicEnum.UType.ot_member.ToString()) {
                bool haveChange = ConvertServerDataToLocalData(uploadServerDatas, serverLoginData);
                if (onPreSave != null) {
                    onPreSave();
                }
                SaveLoginData(serverLoginData, haveChange);
                onSuccess();
            }
            else {
                // For the app_version_obsoleted error, data the server acknowledged is removed
                // from the pending batch and saved, so it is not resent after the app is updated.
                // The error is still reported.
                if (!string.IsNullOrEmpty(serverLoginData.error) && serverLoginData.error == "app_version_obsoleted") {
                    if (RemoveNonUploadData(uploadServerDatas, serverLoginData)) {
                        SaveAll();
                    }
                }
                onError(serverLoginData.error);
            }
        }
        else {
            onError(null);
        }
    }
    /// <summary>
    /// A full save happens only when conversion reported a change. Non-OT members also record their
    /// local id under LastLoginMID, and OT staff store the counters from the login reply.
    /// </summary>
    void SaveLoginData(ServerLoginData serverLoginData, bool haveChange) {
        if (haveChange) {
            SaveAll();
        }
        if (!IsOTMember) {
            PlayerPrefs.SetString("LastLoginMID", GetMemberCard().GetLocalId());
        }
        if (IsOTStaff) {
            SaveOTGlobalData(serverLoginData);
        }
    }

    /// <summary>
    /// Uploads the current OT member, then every member in allLocalData in turn. onSuccess runs
    /// once at the end. onError runs for a missing network or a bad reply about the current member.
    /// onPreConvertToLocalData gets the raw reply before conversion, but only on the
    /// member-creation path.
    /// </summary>
    public void UploadAllOTData(System.Action onSuccess, System.Action<string> onError
        , System.Action<ServerLoginData> onPreConvertToLocalData = null
        ) {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UploadAllOTData");
        if (!Server.instance.isNetworking) {
            if (onError != null)
                onError(null);
            return;
        }
        // An empty m_id means the member does not yet exist on the server. It is created from the
        // new-save data and the reference code, and the reply is read as login data.
        if (string.IsNullOrEmpty(GetMember().m_id)) {
            NewSaveUploadServerDatas newSaveUploadServerDatas = GetOTNewUploadServerDatasFromNewSave(GetMember().m_id, GetRefCode(), 511);
            Server.instance.CreateUnitMember(GetAllOTRequestDict(GetTodayMttId()),
                GetMemberCard().ot_m_id, GetMemberCard().dev_id, GetRefCode(), GetMemberCard().unit_id,
                GetMember()
                , newSaveUploadServerDatas, GetMemberCard().dataVersions
                , (s) => {
                    lastServerAccessTime = null;
                    if (!string.IsNullOrEmpty(s)) {
                        ServerLoginData serverLoginData = PelraVio.JsonHandler.Deserialize<ServerLoginData>(s);
                        if (serverLoginData != null) {
                            if (string.IsNullOrEmpty(serverLoginData.error)) {
                                // Runs before ConvertServerDataToLocalData, so the hook can change
                                // the reply that gets converted.
                                if (onPreConvertToLocalData != null) {
                                    onPreConvertToLocalData(serverLoginData);
                                }
                                bool haveChange = ConvertServerDataToLocalData(newSaveUploadServerDatas, serverLoginData);
                                if (haveChange) {
                                    SaveLocalData();
                                }
                                // Other locally stored members are uploaded only after the current
                                // member's reply has been handled and saved.
                                if (allLocalData != null && allLocalData.Count > 0) {
                                    UploadOtherOTMember(onSuccess);
                                }
                                else {
                                    if (onSuccess != null)
                                        onSuccess();
                                }
                            }
                            else {
                                if (onError != null)
                                    onError(serverLoginData.error);
                            }
                            return;
                        }
                        else {
                            if (onError != null)
                                onError(null);
                        }
                    }
                    else {
                        if (onError != null)
                            onError(null);
                    }
                }
            );
        }
        else {
            // The member already exists, so only this user's pending data from gameData.localData
            // is sent. The reply is read as an info update, not a login.
            NewSaveUploadServerDatas newSaveUploadServerDatas = new NewSaveUploadServerDatas();
            newSaveUploadServerDatas = GetUploadServerDataFromOneUser(newSaveUploadServerDatas, gameData.localData, 511);
            Server.instance.GetBrainasticInfos(GetMember().m_id, GetAllOTRequestDict(GetTodayMttId()), newSaveUploadServerDatas, GetMemberCard().dataVersions, (s) => {
                lastServerAccessTime = null;
                if (!string.IsNullOrEmpty(s)) {
                    ServerAllInfoData serverAllInfoData = PelraVio.JsonHandler.Deserialize<ServerAllInfoData>(s);
                    if (serverAllInfoData != null && serverAllInfoData.infos != null) {
                        if (serverAllInfoData.infos.trainingTargets != null) {
                            // Same de-duplicate and newest-first sort as in DailyUpdate, which
                            // TryAddTodayTrainingTarget depends on.
                            List<TrainingTarget> nonDuplicateTrainingTarget = new List<TrainingTarget>();
                            for (int i = 0; i < serverAllInfoData.infos.trainingTargets.Length; i++) {
                                bool lidAdd = false;
                                for (int j = 0; j < nonDuplicateTrainingTarget.Count; j++) {
                                    if (nonDuplicateTrainingTarget[j].start_date == serverAllInfoData.infos.trainingTargets[i].start_date) {
                                        lidAdd = true;
                                        break;
                                    }
                                }
                                if (!lidAdd)
                                    nonDuplicateTrainingTarget.Add(serverAllInfoData.infos.trainingTargets[i]);
                            }
                            nonDuplicateTrainingTarget.Sort((a, b) => b.GetStartAndEndTime().CompareTo(a.GetStartAndEndTime()));
                            serverAllInfoData.infos.trainingTargets = nonDuplicateTrainingTarget.ToArray();
                        }
                        bool haveChange = ConvertServerDataToLocalData(newSaveUploadServerDatas, serverAllInfoData);
                        // Runs after conversion, so today's target is chosen against the freshly
                        // converted local state. SaveLocalData below then persists both.
                        TryAddTodayTrainingTarget(serverAllInfoData.infos.trainingTargets);
                        if (haveChange) {
                            SaveLocalData();
                        }
                        if (allLocalData != null && allLocalData.Count > 0) {
                            UploadOtherOTMember(onSuccess);
                        }
                        else {
                            if (onSuccess != null)
                                onSuccess();
                        }
                    }
                    else {
                        if (onError != null)
                            onError(null);
                    }
                }
                else {
                    if (onError != null)
                        onError(null);
                }
            });

        }
    }

    /// <summary>
    /// Snapshots allLocalData into the group, so members removed from allLocalData during the chain
    /// do not shift the index i. For example, with three members, index 1 still names the second
    /// member after the first is removed.
    /// </summary>
    void UploadOtherOTMember(System.Action onUploadComplete) {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UploadOtherOTMember");
        OTUploadDataGroup otUploadDataGroup = new OTUploadDataGroup();
        otUploadDataGroup.otUploadMemberDatas = new List<LocalData>();
        otUploadDataGroup.otUploadMemberDatas.AddRange(allLocalData);
        otUploadDataGroup.i = 0;
        otUploadDataGroup.onUploadComplete = onUploadComplete;
        // The chain moves forward through this delegate from each reply callback, one request at a
        // time.
        otUploadDataGroup.uploadNextMember = (o) => UploadOtherOTMemberData(o);
        UploadOtherOTMemberData(otUploadDataGroup);
    }

    void UploadOtherOTMemberData(OTUploadDataGroup otUploadDataGroup) {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UploadOtherOTMemberData");
        // Losing the network ends the chain with the completion callback. Members not yet sent
        // stay in allLocalData for the next run.
        if (!Server.instance.isNetworking) {
            if (otUploadDataGroup.onUploadComplete != null)
                otUploadDataGroup.onUploadComplete();
            return;
        }
        LocalData localData = otUploadDataGroup.GetLocalData();
        // A null entry from GetLocalData is the normal end of the chain.
        if (localData == null) {
            if (otUploadDataGroup.onUploadComplete != null)
                otUploadDataGroup.onUploadComplete();
            return;
        }
        NewSaveUploadServerDatas newSaveUploadServerDatas = GetOTNewUploadServerDatasFromNewSave(localData.currentMember.member.m_id, localData.currentMember.GetRefCode(), 511);
        if (string.IsNullOrEmpty(localData.currentMember.member.m_id)) {
            // Secondary members are sent without a request dictionary or data versions, so their
            // replies are only checked for an error.
            Server.instance.CreateUnitMember(null,
                localData.currentMember.ot_m_id, localData.currentMember.dev_id, localData.currentMember.GetRefCode(), localData.currentMember.unit_id,
                localData.currentMember.member, newSaveUploadServerDatas, null
                , (s) => {
                    bool needRemove = false;
                    if (!string.IsNullOrEmpty(s)) {
                        ServerBaseData serverBaseData = PelraVio.JsonHandler.Deserialize<ServerBaseData>(s);
                        if (serverBaseData != null) {
                            // The error ref_code exist is treated as success, since the member
                            // already exists under that code. Its local copy can be dropped like
                            // an accepted upload.
                            if (string.IsNullOrEmpty(serverBaseData.error) || serverBaseData.error == "ref_code exist") {
                                needRemove = true;
                            }
                        }
                    }
                    if (needRemove) {
                        // An accepted member is removed from allLocalData and its save file
                        // deleted, so it is never uploaded twice. Then the next member is sent.
                        allLocalData.Remove(localData);
                        PelraVio.FS.DeleteFile(AppConst.pSaveFolder + "/" + localData.currentMember.GetLocalId());
                        otUploadDataGroup.i++;
                        otUploadDataGroup.uploadNextMember(otUploadDataGroup);
                    }
                    else {
                        // The first rejected member stops the whole chain. It still calls the
                        // completion callback, which UploadAllOTData passed as onSuccess, and that
                        // member stays stored locally.
                        if (otUploadDataGroup.onUploadComplete != null)
                            otUploadDataGroup.onUploadComplete();
                    }
                }
            );
        }
        else {
            Server.instance.GetBrainasticInfos(localData.currentMember.member.m_id, null, newSaveUploadServerDatas, null, (s) => {
                bool needRemove = false;
                if (!string.IsNullOrEmpty(s)) {
                    ServerBaseData serverBaseData = PelraVio.JsonHandler.Deserialize<ServerBaseData>(s);
                    if (serverBaseData != null) {
                        // Same acceptance rule as the creation path: no error, or ref_code exist.
                        if (string.IsNullOrEmpty(serverBaseData.error) || serverBaseData.error == "ref_code exist") {
                            needRemove = true;
                        }
                    }
                }
                if (needRemove) {
                    allLocalData.Remove(localData);
                    PelraVio.FS.DeleteFile(AppConst.pSaveFolder + "/" + localData.currentMember.GetLocalId());
                    otUploadDataGroup.i++;
                    otUploadDataGroup.uploadNextMember(otUploadDataGroup);
                }
                else {
                    if (otUploadDataGroup.onUploadComplete != null)
                        otUploadDataGroup.onUploadComplete();
                }
            });
        }
    }

    public void SaveOTGlobalData(ServerLoginData serverLoginData) {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy)) Debugger.Log(Debugger.LogType.Proxy, "DataProxy::SaveOTGlobalData");
        // The stored value only ever rises. With 5 stored, a server value of 3 leaves 5, and a
        // value of 8 stores 8. A missing key reads as 0. The key uses dev_id.Value, so a reply
        // with last_ref_id also needs dev_id.
        if (serverLoginData.last_ref_id.HasValue) {
            string key = serverLoginData.GetMember().m_id + "_" + serverLoginData.dev_id.Value;
            int localLastRefId = PlayerPrefs.GetInt(key, 0);
            if (localLastRefId < serverLoginData.last_ref_id.Value) {
                PlayerPrefs.SetInt(key, serverLoginData.last_ref_id.Value);
            }
        }
        if (serverLoginData.dev_id.HasValue) {
            PlayerPrefs.SetInt("dev_id", serverLoginData.dev_id.Value);
        }
    }

    /// <summary>
    /// Merges the request dictionaries of each kind that the DataSyncTypeChecker predicates select
    /// from dataSyncType. Dictionary.Add throws on a repeated key, so the merged sub-dictionaries
    /// must not share keys.
    /// </summary>
    public Dictionary<string, object> GetAllRequestDict(long? mtt_id = null, int dataSyncType = 511) {
        Dictionary<string, object> request = new Dictionary<string, object>();
        Dictionary<string, object> tmp = null;
        if (DataSyncTypeChecker.IsGameRecord(dataSyncType)) {
            tmp = GetGameRecordRequestDict(mtt_id);
            foreach (KeyValuePair<string, object> i in tmp) {
                request.Add(i.Key, i.Value);
            }
        }
        if (DataSyncTypeChecker.IsStat(dataSyncType)) {
            tmp = GetStatRequestDict();
            foreach (KeyValuePair<string, object> i in tmp) {
                request.Add(i.Key, i.Value);
            }
        }
        if (DataSyncTypeChecker.IsMemberInfo(dataSyncType)) {
            tmp = GetMemberRequestDict();
            foreach (KeyValuePair<string, object> i in tmp) {
                request.Add(i.Key, i.Value);
            }
        }
        if (DataSyncTypeChecker.IsSetting(dataSyncType)) {
            tmp = GetSettingRequestDict();
            foreach (KeyValuePair<string, object> i in tmp) {
                request.Add(i.Key, i.Value);
            }
        }
        if (DataSyncTypeChecker.IsTutrialProgress(dataSyncType)) {
            tmp = GetTutorialProgressRequestDict();
            foreach (KeyValuePair<string, object> i in tmp) {
                request.Add(i.Key, i.Value);
            }
        }

        return request;
    }

    /// <summary>
    /// Builds a fixed request keyed by BrainasticInfosRequestType names. A null value requests an
    /// item with no parameters. trainingTargets asks for 7 entries tied to mtt_id, which may be
    /// null.
    /// </summary>
    Dictionary<string, object> GetSetBRequestDict(long? mtt_id = null) {
        Dictionary<string, object> request = new Dictionary<string, object>();
        request.Add(BrainasticInfosRequestType.tutorialProgress.ToString(), null);
        request.Add(BrainasticInfosRequestType.lastTrainingsOfGames.ToString(), new Dictionary<string, object>() { { "count", 10 } });
        request.Add(BrainasticInfosRequestType.topScoresOfGames.ToString(), null);
        request.Add(BrainasticInfosRequestType.leaderboard.ToString(), new Dictionary<string, object>() { { "scope", "mvi" } });
        request.Add(BrainasticInfosRequestType.todayQuestionnaire.ToString(), null);
        request.Add(BrainasticInfosRequestType.playerLevels.ToString(), null);
        request.Add(BrainasticInfosRequestType.member.ToString(), null);
        request.Add(BrainasticInfosRequestType.trainingTargets.ToString(), new Dictionary<string, object>() { { "count", 7 }, { "mtt_id", mtt_id } });
        request.Add(BrainasticInfosRequestType.memberEditLoginInfoRequest.ToString(), null);
        return request;
    }

    /// <summary>
    /// Every item here is requested with no parameters, so each value is null.
    /// </summary>
    Dictionary<string, object> GetSetBPlusRequestDict() {
        Dictionary<string, object> request = new Dictionary<string, object>();
        request.Add(BrainasticInfosRequestType.trainingSuggestionFinishesInLifeTime.ToString(), null);
        request.Add(BrainasticInfosRequestType.notiSetting.ToString(), null);
        request.Add(BrainasticInfosRequestType.bpisInDateRange.ToString(), null);
        request.Add(BrainasticInfosRequestType.trainingsCounts.ToString(), null);
        request.Add(BrainasticInfosRequestType.favoriteGames.ToString(), null);
        request.Add(BrainasticInfosRequestType.memberBPIRanks.ToString(), null);
        request.Add(BrainasticInfosRequestType.globalAvgScopeBpiInAgeRange.ToString(), null);
        request.Add(BrainasticInfosRequestType.sleepMoodCounts.ToString(), null);
        return request;
    }
}
