/*
 * Reads and updates the member's settings, photos and training data held in the member card and
 * gameData, and turns each finished game record into today's training progress. Settings getters
 * fall back to defaults when fields are null, and UpdateGameSetting saves local data only when the
 * level or language really changes. Photo loading merges image files on disk with hashes from the
 * server: RequestLeaderBoardPhoto loads local files, asks GetPhotoMIDs which ids need downloading,
 * and requests only those. isRequestingPhotos and onRequestingPhotosCallback let one waiting
 * caller share a request already in flight. A finished game flows through OnRecordReady into
 * SetLastGameEndObjectVO, then a save, then an upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PureMVC.Patterns;
using Newtonsoft.Json;
using PelraVio;
using UnityEngine.Purchasing;

public partial class DataProxy : Proxy
{
    /// <summary>計算上週區間的時間所有玩過的數量，包括不上傳的</summary>
    public WeekTraingingProgressTotalTimeVO GetPreviusWeekRecord(DateTime startTime, DateTime endTime)
    {
        // Sessions are grouped by the calendar date of start_datetime. Two sessions lasting 600
        // and 900 on the same day become one entry totalling 1500, whose date keeps the first
        // session's full timestamp.
        WeekTraingingProgressTotalTimeVO totalTimeVO = new WeekTraingingProgressTotalTimeVO();
        var serverRecord = GetMemberCard().last_trainings;//用來儲存伺服器上面的記錄
        TrainingGameRecord record;
        var timeDic = new Dictionary<DateTime, TraingingProgressTotalTimeVO>();

        // The server history may be null. In that case only the non-upload records below are
        // counted.
        if (serverRecord != null)
        {
            foreach (var recordsValue in serverRecord)
            {
                for (int i = 0; i < recordsValue.Value.Count; i++)
                {
                    record = recordsValue.Value[i];

                    // isTraining, start_datetime, start_time and end_time are nullable and are
                    // read through .Value. Each record reaching these checks must therefore have
                    // them set, or .Value throws.
                    if (record.isTraining.Value)
                    {
                        // The record's date is bounded by startTime below and endTime above;
                        // records outside the range are skipped.
                        if (TimeTool.TimeOneEarlyAndEqual(startTime, record.start_datetime.Value.Date))
                        {
                            if (TimeTool.TimeOneEarlyAndEqual(record.start_datetime.Value.Date, endTime))
                            {
                                if (!timeDic.ContainsKey(record.start_datetime.Value.Date))
                                {
                                    timeDic.Add(record.start_datetime.Value.Date, new TraingingProgressTotalTimeVO()
                                    {
                                        date = record.start_datetime.Value,
                                        totalPlayTime = record.end_time.Value - record.start_time.Value
                                    });
                                }
                                else
                                {
                                    timeDic[record.start_datetime.Value.Date].totalPlayTime += record.end_time.Value - record.start_time.Value;
                                }
                            }
                        }
                    }

                }
            }
        }

        // The same pass runs over records not yet uploaded. It shares timeDic, so local and server
        // sessions on one date add into a single entry.
        serverRecord = GetMemberCard().non_upload_trainings;

        if (serverRecord != null)
        {
            foreach (var recordsValue in serverRecord)
            {
                for (int i = 0; i < recordsValue.Value.Count; i++)
                {
                    record = recordsValue.Value[i];
                    if (record.isTraining.Value)
                    {
                        if (TimeTool.TimeOneEarlyAndEqual(startTime, record.start_datetime.Value.Date))
                        {
                            if (TimeTool.TimeOneEarlyAndEqual(record.start_datetime.Value.Date, endTime))
                            {
                                if (!timeDic.ContainsKey(record.start_datetime.Value.Date))
                                {
                                    timeDic.Add(record.start_datetime.Value.Date, new TraingingProgressTotalTimeVO()
                                    {
                                        date = record.start_datetime.Value,
                                        totalPlayTime = record.end_time.Value - record.start_time.Value
                                    });
                                }
                                else
                                {
                                    timeDic[record.start_datetime.Value.Date].totalPlayTime += record.end_time.Value - record.start_time.Value;
                                }
                            }                             
                        }
                    }

                }
            }
        }



        // Dictionary enumeration order is not defined, so callers should not rely on the array
        // being sorted by date.
        totalTimeVO.traingingProgressTotalTimeVOs = timeDic.Values.ToList().ToArray();
        // lastDate is always endTime, even when no records fell in the range.
        totalTimeVO.lastDate = endTime;
        return totalTimeVO;
    }
    public ScopeRank[] GetScopeRank()
    {
        // The card's array is returned itself, so a caller that edits its elements changes the
        // card's data.
        return GetMemberCard().global_ranks;
    }

    public NotificationSetting GetNotificationSetting()
    {
        // When no setting is stored, defaults are filled in first, so callers get the card's
        // setting object rather than a fresh copy.
        if (GetMemberCard().notification_setting == null)
            GetMemberCard().SetDefaultNotificationSetting();
        return GetMemberCard().notification_setting;
    }
    public void UpdateNotificationSetting(NotificationSetting notificationSetting)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateNotificationSetting");
        }
        // Only the in-memory reference is replaced here; SaveLocalData is not called.
        GetMemberCard().notification_setting = notificationSetting;
    }

    public GameSetting GetGameSetting()
    {
        // A member with no default_level gets 20, and one with no language_on gets 1 (on).
        int defaultLevel = 20;
        int isLangGameOn = 1;
        if (GetMember().default_level != null)
            defaultLevel = GetMember().default_level.Value;
        if (GetMember().language_on != null)
            isLangGameOn = GetMember().language_on.Value;
        return new GameSetting() { defaultLevel = defaultLevel, isLangGameOn = isLangGameOn };
    }
    //1~14教育程度
    public PublicEnum.GameDefaltLevelType GetDefaultLevelFormEducatonLevel()
    {
        var member = GetMember();
        if (member.el_id != null)
        {
            // el_id is nullable, so index is a nullable int. Example: el_id 12 gives index 11,
            // which maps to high.
            var index = member.el_id - 1;
            // Index 0 (el_id 1) and index 12 (el_id 13) map to low.
            if (index == 0 || index == 12)
            {
                return PublicEnum.GameDefaltLevelType.low;
            }
            else if (index == 11)
            {
                return PublicEnum.GameDefaltLevelType.high;
            }
        }
        // Every other value maps to mid, as does a member with no el_id.
        return PublicEnum.GameDefaltLevelType.mid;

    }
    public bool IsLangSettingDifferent(int isLangOn)
    {
        // The result is true when the member has no language_on stored, or when isLangOn == 1
        // disagrees with IsLangOn(). A member with no stored value therefore always counts as
        // changed, so the first save writes it.
        return !(GetMemberCard().member.language_on != null && (isLangOn == 1) == GetMemberCard().IsLangOn());
    }
    public bool IsDefaultLevelDifferent(int defaultLevel)
    {
        // A null default_level always counts as different. Otherwise the nullable int is compared
        // with defaultLevel, so 20 against a stored 20 returns false.
        return !(GetMember().default_level != null && GetMember().default_level == defaultLevel);
    }
    public bool UpdateGameSetting(GameSetting gameSetting, bool isChangeTrainingTarget)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateGameSetting");
        }
        var defaultLevel = gameSetting.defaultLevel;
        var isLangOn = gameSetting.isLangGameOn;
        // Both differences are computed before anything is written. The language check cannot see
        // the level write, and the level check cannot see the language write.
        var isLangSettingDifferent = IsLangSettingDifferent(isLangOn);
        var isDefaultLevelDifferent = IsDefaultLevelDifferent(defaultLevel);
        if (isDefaultLevelDifferent || isLangSettingDifferent)
        {
            if (isDefaultLevelDifferent)
                UpdateGameLevel(defaultLevel);
            if (isLangSettingDifferent)
                GetMember().language_on = isLangOn;
            // Resetting clears today's target and the entered game, and a new non-upload target is
            // generated straight afterwards. The order matters, because the reset discards the
            // stored non-upload targets.
            if (isChangeTrainingTarget)
            {
                OnResetTodayTrainingTarget();//会删除存储非上传的训练目标
                GenTodayNonUploadTrainingTarget();
            }

            // The save happens only when something changed, and the returned bool tells the caller
            // whether it did.
            SaveLocalData();

            return true;
        }
        // Equal settings leave memory and disk untouched.
        return false;
    }
    void UpdateGameLevel(int defaultLevel)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateGameLevel");
        }
        // game_infos must be non-null, because its Length is read without a check.
        var serverGameInfos = GetMemberCard().game_infos;
        var nonUploadLevel = 1;
        // A defaultLevel of -1 leaves the stored default_level alone. Every game still gets a new
        // non-upload level, taken from index 0 of its level table.
        if (defaultLevel != -1)
            GetMember().default_level = defaultLevel;
        for (int i = 0; i < serverGameInfos.Length; i++)
        {
            // Each game's level comes from its own local defaultLevels table. The starting value
            // of nonUploadLevel is always overwritten here.
            nonUploadLevel = GetMinDefaultLevel(defaultLevel, serverGameInfos[i].t_name);
            if (serverGameInfos[i].t_name == "a003_conveyorbelt")
            {
                // This one game receives the level for both arguments of the two-argument
                // overload.
                serverGameInfos[i].CreateNonUploadGameLevel(nonUploadLevel, nonUploadLevel);// hard-code
            }
            else
                serverGameInfos[i].CreateNonUploadGameLevel(nonUploadLevel);
        }
    }
    int GetMinDefaultLevel(int defaultLevel, string tName)
    {
        // 20 selects index 1 and 30 selects index 2. Any other value, including -1, selects index
        // 0. Example: defaultLevel 30 with defaultLevels [1, 3, 5] returns 5.
        int index = 0;
        if (defaultLevel == 20)
            index = 1;
        else if (defaultLevel == 30)
            index = 2;
        // defaultLevels must hold at least three entries for the 30 case.
        return gameData.GetLocalTrainingInfo(tName).defaultLevels[index];
    }

    public ImageVO GetImageVOByName(string fileName)
    {
        if (gameData.downloadImageGroupVO != null)
        {
            // This returns null until the image group has been created by AddPhoto, LoadPhotos or
            // RequestPhotos.
            return gameData.downloadImageGroupVO.GetImageVOByName(fileName);
        }
        return null;
    }
    public void DeletePhoto(string m_id)
    {
        // Photos are stored as files named by the id alone, inside AppConst.ImageFolder.
        PelraVio.FS.DeleteFile(AppConst.ImageFolder + "/" + m_id);
    }
    public void SavePhoto(string m_id, byte[] data)
    {
        // Null data writes nothing.
        if (data != null)
        {
            PelraVio.FS.SaveByteArrayFile(AppConst.ImageFolder + "/" + m_id, data);
        }
    }
    //Return true if there is change
    public bool AddPhoto(string id, byte[] data, string serverPhotoHash)
    {
        bool hasChanged = false;
        // The group is created lazily, so AddPhoto works before any photo has been loaded.
        if (gameData.downloadImageGroupVO == null)
            gameData.downloadImageGroupVO = new DownloadImageGroupVO();
        var imageVO = gameData.downloadImageGroupVO.GetImageVOByName(id);
        // With null data nothing is added, no hash is recorded, and the method returns false.
        if (data != null)
        {
            if (GetMemberCard().localPhotosHash == null)
                GetMemberCard().localPhotosHash = new Dictionary<string, string>();
            var localPhotosHash = GetMemberCard().localPhotosHash;
            // hasChanged tracks only the stored hash: a new id, or a hash different from
            // serverPhotoHash. Sending the same bytes and hash twice returns false the second
            // time.
            if (localPhotosHash.TryGetValue(id, out var localHash))
            {
                if (localHash != serverPhotoHash)
                {
                    localPhotosHash[id] = serverPhotoHash;
                    hasChanged = true;
                }
            }
            else
            {
                localPhotosHash.Add(id, serverPhotoHash);
                hasChanged = true;
            }
            // The image data and the file on disk are written on every call with data, whether or
            // not the hash changed.
            if (imageVO != null)
            {
                imageVO.AddData(data);
            }
            else
            {
                gameData.downloadImageGroupVO.imageVOs.Add(id, new ImageVO() { rawData = data });
            }
            SavePhoto(id, data);
        }

        return hasChanged;
    }
    public void RemovePhoto(string id)
    {
        // The photo is removed from memory, from disk and from the hash map. The member card is
        // not saved here.
        DownloadImageGroupVO imageGroupVo = gameData.downloadImageGroupVO;
        if (imageGroupVo != null)
            gameData.downloadImageGroupVO.RemoveImageVO(id);
        DeletePhoto(id);
        var localHash = GetMemberCard().localPhotosHash;
        if (localHash != null && localHash.ContainsKey(id))
            localHash.Remove(id);

    }

    public float GetSFXVolume()
    {
        // soundSFXVolume holds either 0.35 or 0 when set only through SetSoundEffect.
        return soundSFXVolume;
    }

    public float GetBGMVolume()
    {
        // Background music has no setting of its own: it is 0.5 whenever effects are audible and 0
        // when they are muted.
        if (soundSFXVolume > 0)
        {
            return 0.5f;
        }
        else
        {
            return 0;
        }
    }

    // on：0.35 , off：0
    public void SetSoundEffect(bool isOn)
    {
        if (isOn)
            soundSFXVolume = 0.35f;
        else
            soundSFXVolume = 0f;
    }

    /// <summary>
    /// A call made while a request is in flight only stores a callback. A later waiting call
    /// replaces it, so only the most recent waiting caller is answered. The callback reads the
    /// image group when it runs, not when it is queued.
    /// </summary>
    public void RequestLeaderBoardPhoto(Action<DownloadImageGroupVO> callBack)//沒 Notification，因作用在資料提取
    {
        if (!isRequestingPhotos)
        {
            isRequestingPhotos = true;
            List<string> requestToServerMIDs = new List<string>();
            List<string> loadLocalMIDs = new List<string>();
            if (Server.instance.isNetworking)
            {
                // Files on disk are loaded first for every id the server lists and for the
                // member's own id. LoadPhotos drops the hash of any id whose file is missing, so
                // GetPhotoMIDs then sends that id to the server.
                if (GetMemberCard().serverPhotos != null)
                    LoadPhotos(GetMemberCard().serverPhotos.Keys.ToList());
                var photos = new List<string> { GetMember().m_id };
                LoadPhotos(photos);
                GetPhotoMIDs(requestToServerMIDs, loadLocalMIDs);
            }
            else
            {
                // Offline, every id with a stored hash is loaded from disk, and no request is
                // made.
                if (GetMemberCard().localPhotosHash != null)
                    LoadPhotos(GetMemberCard().localPhotosHash.Keys.ToList());
            }

            // Without server ids to fetch, which is always the case offline, the caller is
            // answered at once. The pending callback runs next, and the flag is cleared last.
            if (requestToServerMIDs.Count > 0)
            {
                RequestPhotos(requestToServerMIDs, callBack);
            }
            else
            {

                callBack(gameData.downloadImageGroupVO);
                if (onRequestingPhotosCallback != null)
                {
                    onRequestingPhotosCallback();
                    onRequestingPhotosCallback = null;
                }
                isRequestingPhotos = false;

            }
        }
        else
        {
            onRequestingPhotosCallback = (() => { callBack(gameData.downloadImageGroupVO); });
        }
    }
    void RequestPhotos(List<string> requestToServerMIDs, Action<DownloadImageGroupVO> callBack)
    {
        // The server is asked for the photos of requestToServerMIDs on behalf of the member's
        // m_id. The answer arrives as a JSON string in this callback.
        Server.instance.GetMemberLeaderboardPhotos((s) =>
            {
                if (!string.IsNullOrEmpty(s))
                {
                    var data = JsonHandler.Deserialize<ServerPhotos>(s);
                    if (data != null)
                    {
                        if (gameData.downloadImageGroupVO == null)
                            gameData.downloadImageGroupVO = new DownloadImageGroupVO();

                        byte[] img;
                        bool hasChanged = false;
                        if (data.photos != null)
                        {
                            foreach (var p in data.photos)
                            {

                                img = Convert.FromBase64String(p.Value);
                                // Each value is base64 image data. Its hash is looked up in
                                // serverPhotos by the same key, so every returned key must be
                                // present there, or the indexer throws.
                                hasChanged |= AddPhoto(p.Key, img, GetMemberCard().serverPhotos[p.Key]);
                            }
                        }

                        // The member card is saved only when at least one stored hash changed.
                        if (hasChanged)
                        {
                            SaveLocalData();
                        }
                    }
                }
                // The caller is answered even when the response was empty or did not parse. The
                // waiting callback and the flag reset follow the same order as the no-request
                // path.
                callBack(gameData.downloadImageGroupVO);
                if (onRequestingPhotosCallback != null)
                {
                    onRequestingPhotosCallback();
                    onRequestingPhotosCallback = null;
                }
                isRequestingPhotos = false;
            }, GetMember().m_id, requestToServerMIDs);
    }
    void LoadPhotos(List<string> mids)
    {
        if (mids != null)
        {
            if (gameData.downloadImageGroupVO == null)
                gameData.downloadImageGroupVO = new DownloadImageGroupVO();

            for (int i = 0; i < mids.Count; i++)
            {
                // Only ids with a file on disk are read, and an image already in memory is not
                // reloaded.
                if (PelraVio.FS.HasFile(AppConst.ImageFolder + "/" + mids[i]))
                {
                    var imageVO = gameData.downloadImageGroupVO.GetImageVOByName(mids[i]);
                    if (imageVO == null)
                    {
                        var img = PelraVio.FS.LoadByteArrayFile(AppConst.ImageFolder + "/" + mids[i]);
                        gameData.downloadImageGroupVO.AddImage(mids[i], img);
                    }
                }
                else
                {
                    // A missing file drops both the stored hash and the in-memory image, so the id
                    // is treated as never downloaded.
                    if (GetMemberCard().localPhotosHash != null)
                        GetMemberCard().localPhotosHash.Remove(mids[i]);
                    gameData.downloadImageGroupVO.RemoveImageVO(mids[i]);
                }
            }
        }
    }

    public void GetPhotoMIDs(List<string> requestToServerMIDs, List<string> loadLocalMIDs)
    {
        var serverHashClone = GetMemberCard().serverPhotos;
        var localHashClone = GetMemberCard().localPhotosHash;
        // With no local hashes at all, every id the server lists is requested.
        if (localHashClone == null)
        {
            if (serverHashClone != null)
            {
                foreach (var key in serverHashClone.Keys)
                {
                    requestToServerMIDs.Add(key);
                }
            }
        }
        else
        {
            if (serverHashClone != null)
            {
                string localHash;
                bool hasDiff;
                foreach (var key in serverHashClone.Keys)
                {
                    hasDiff = false;
                    // A stored hash equal to the server's sets hasDiff, which routes the id to
                    // loadLocalMIDs. A missing or unequal hash routes it to requestToServerMIDs.
                    // Example: server {a:"x", b:"y"} and local {a:"x", b:"z"} put a in
                    // loadLocalMIDs and b in requestToServerMIDs.
                    if (localHashClone.TryGetValue(key, out localHash))
                    {
                        if (localHash == serverHashClone[key])
                            hasDiff = true;
                    }

                    if (!hasDiff)
                        requestToServerMIDs.Add(key);
                    else
                        loadLocalMIDs.Add(key);
                }
            }
        }

    }
    public void SetFavourite(Dictionary<string, object> uiEditedFavouriteGame)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::SetFavourite");
        }
        foreach (var pair in uiEditedFavouriteGame)
        {
            // Each value is cast to bool, so a non-bool value throws InvalidCastException. In that
            // case nothing is uploaded.
            GetMemberCard().SetFavourite(pair.Key, (bool)pair.Value);
        }
        // One upload follows all the edits instead of one upload per game.
        UploadSettingData();
    }

    public SevenDayProgress GetSevenDayProgress()
    {
        SevenDayProgress sevenDayProgress = new SevenDayProgress();
        sevenDayProgress.progress = GetSevenDayTrainingProgressProgress().ToArray();
        var todayDateTime = (DateTime)GetTodayDateTime();
        // The window covers seven days with both ends included. If today is the 10th, it runs from
        // the 4th to the 10th.
        sevenDayProgress.startDate = todayDateTime.AddDays(-1 * 6);
        sevenDayProgress.endDate = todayDateTime;
        return sevenDayProgress;
    }

    public EndGameDataGroup GetEndGameDataGroup()
    {
        var endGameDataGroup = new EndGameDataGroup();
        // Player level and seven-day progress are left unset for an OT member.
        if (!IsOTMember)
        {
            endGameDataGroup.playerLevelResultVO = GetPlayerLevelResultVO();
            endGameDataGroup.sevenDayProgress = GetSevenDayProgress();
        }

        endGameDataGroup.todayDateTime = GetTodayDateTime();
        endGameDataGroup.enterGameVO = GetEnterGameVO();
        endGameDataGroup.todayTrainingProgress = GetTodayTrainings();
        endGameDataGroup.todayCompletedProgress = GetTodayCompletedProgress();
        endGameDataGroup.todayQuestionCount = GetTodayQuestionCount();
        endGameDataGroup.lastTrainingGameRecord = gameData.localData.lastTrainingGameRecord;
        endGameDataGroup.uiProgress = GetUIProgress();
        return endGameDataGroup;
    }



    public SettingPageDataGroup GetSettingPageDataGroup()
    {
        var settingPageDataGroup = new SettingPageDataGroup();

        var member = GetMember();
        if (!IsOTMember)
        {
            settingPageDataGroup.isInPremiumExpiry = IsInPremiumExpiry;
        }

        // A member without an m_id gets no icon, verifying logins or notification setting. The
        // profile fields below are filled either way.
        if (!string.IsNullOrEmpty(member.m_id))
        {
            var imageVO = GetImageVOByName(member.m_id);
            if (imageVO != null)
                settingPageDataGroup.userIcon = imageVO.sprite;

            var verifyingLogins = GetVerifyingLogins();
            if (verifyingLogins != null)
                settingPageDataGroup.verifyingLogins = verifyingLogins.ToArray();
            settingPageDataGroup.notificationSetting = GetNotificationSetting();
        }


        var editProfileVO = new EditProfileVO();
        editProfileVO.firstname = member.firstname;
        editProfileVO.lastname = member.lastname;
        editProfileVO.gender = member.gender;
        editProfileVO.el_id = member.el_id;
        editProfileVO.birthdate = member.birthdate;
        settingPageDataGroup.editProfileVO = editProfileVO;
        // An exact float comparison works here because 0.35f is the literal that SetSoundEffect
        // assigns.
        settingPageDataGroup.isSoundOn = GetSFXVolume() == 0.35f;//audio sound true->on   false->off sound slider off 0.35 mute 0
        settingPageDataGroup.member = member;
        settingPageDataGroup.isOTMode = IsOTMember;
        return settingPageDataGroup;
    }

    public GlobalAvgScopeBpiInAgeRange GetGlobalAvgScopeBpi()
    {
        // The result is null when the list is null or empty.
        if (GetMemberCard().global_avg_scope_bpi_in_age_range != null && GetMemberCard().global_avg_scope_bpi_in_age_range.Count > 0)
            return GetMemberCard().global_avg_scope_bpi_in_age_range[0];//workaround前端先只放第一筆...
        return null;
    }

    public int GenerateTargetScore(string gameName, int level)
    {
        // The target is excellent ratio times maximum score, rounded down. Example: 0.7 × 1001 =
        // 700.7 gives 700.
        var score = Mathf.FloorToInt(GameLocalData.GetExcellent(gameName, level) * GameLocalData.GetMaxScore(gameName, level));
        return score;
    }
    TrainingProgress[] GenTodayTrainings() //This detect which game's data is needed
    {
        if (!IsOTMember)
        {
            // The names returned here are passed as scope names. GenProgress then picks a random
            // game inside each scope. An empty result falls through to the final null.
            var worstGames = GetMemberCard().GetFourLastWorstScopeBPIsName();
            if (worstGames.Length > 0)
            {

                var progress = new TrainingProgress[worstGames.Length];

                for (int i = 0; i < worstGames.Length; i++)
                {
                    progress[i] = GenProgress(worstGames[i]);
                }

                return progress;
            }
        }
        else
        {
            // For an OT member, every local game is grouped by scope together with the marks of
            // its last record. A game with no record keeps GameScore's default score.
            var localGameInfos = gameData.training_infos;
            var scopeWithGameScore = new Dictionary<string, List<GameScore>>();
            for (int i = 0; i < localGameInfos.Length; i++)
            {
                var lastRecord = GetLastTrainingGameRecord(localGameInfos[i].name);
                List<GameScore> scopeScores = null;
                if (!scopeWithGameScore.TryGetValue(localGameInfos[i].scope, out scopeScores))
                {
                    scopeScores = new List<GameScore>();
                    scopeWithGameScore.Add(localGameInfos[i].scope, scopeScores);
                }
                if (lastRecord == null)
                {
                    scopeScores.Add(new GameScore
                    {
                        localGameInfo = localGameInfos[i]
                    });
                }
                else
                {
                    scopeScores.Add(new GameScore
                    {
                        localGameInfo = localGameInfos[i],
                        score = lastRecord.marks.Value
                    });
                }
            }
            // When language games are off, the whole language scope is dropped before any choice
            // is made.
            if (!GetMemberCard().IsLangOn())
            {
                scopeWithGameScore.Remove(PublicEnum.ScopeKeyShort.l.ToString());
            }

            var scopeGames = new List<List<GameScore>>();
            foreach (var pair in scopeWithGameScore)
            {
                var worstScore = int.MaxValue;
                var worst = new List<GameScore>();
                // Each scope keeps every game tied at its lowest score. Example: scores 5, 3, 3, 7
                // give [5], then [3] after clearing, then [3, 3], and 7 is skipped.
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    if (pair.Value[i].score < worstScore)
                    {
                        if (worst.Count > 0)
                        {
                            if (worst[0].score > pair.Value[i].score)
                            {
                                worst.Clear();
                            }
                        }
                        worstScore = pair.Value[i].score;
                        worst.Add(pair.Value[i]);
                    }
                    else if (pair.Value[i].score == worstScore)
                    {
                        worst.Add(pair.Value[i]);
                    }
                }
                scopeGames.Add(worst);
            }

            // Scopes are ordered by their lowest score, weakest first.
            scopeGames.Sort((a, b) =>
            {
                return a[0].score.CompareTo(b[0].score);
            });


            var worstGames = new List<TrainingProgress>();
            // The four weakest scopes each give one randomly chosen tied game. At least four
            // scopes must remain after the language filter for the indexing to succeed.
            for (int i = 0; i < 4; i++)
            {
                var worst = HelperFunctions.ChooseRandomly(scopeGames[i]);
                worstGames.Add(GenProgress(worst.localGameInfo.scope, worst.localGameInfo.name));
            }

            // Shuffling hides the weakest-first order from the player.
            HelperFunctions.Shuffle(worstGames);
            return worstGames.ToArray();
        }

        return null;
    }

    TrainingProgress GenProgress(string scopeName)
    {
        // The game is chosen at random among the non-beta games of the scope, so repeated calls
        // can differ.
        var gameName = GenerateGameFromScope(scopeName);
        return GenProgress(scopeName, gameName);
    }

    TrainingProgress GenProgress(string scopeName, string gameName)
    {
        var tProgress = new TrainingProgress();
        tProgress.date = GetTodayDateTime().Date;
        tProgress.progress = 0f;
        tProgress.progress_count = 0;
        tProgress.t_name = gameName;
        // The start level is the game's current end level. The target score is computed at that
        // level, so a harder level raises the target.
        var gameLevel = GetEndLevelByName(gameName);
        tProgress.progress_start_level = gameLevel;
        tProgress.target = GenerateTargetScore(gameName, gameLevel);
        tProgress.t_id = gameData.GetLocalTrainingInfo(gameName).t_id;
        tProgress.scope = scopeName;
        return tProgress;
    }

    TrainingProgress[] GenFakeProgress()
    {
        // These four game names are fixed. Unlike GenProgress, this leaves progress_count and
        // scope unset.
        var games = new List<string>() {
            "m015_correctcolor",
            "a003_conveyorbelt",
            "a013_dropcard",
            "e012_otherhalf",
        };

        var progress = new TrainingProgress[games.Count];
        for (int i = 0; i < progress.Length; i++)
        {
            progress[i] = new TrainingProgress();
            progress[i].date = GetTodayDateTime().Date;
            progress[i].progress = 0f;
            progress[i].t_name = games[i];

            int gameLevel = GetEndLevelByName(progress[i].t_name);

            progress[i].progress_start_level = gameLevel;
            progress[i].target = GenerateTargetScore(progress[i].t_name, gameLevel);
            progress[i].t_id = gameData.GetLocalTrainingInfo(progress[i].t_name).t_id;
        }
        return progress;
    }

    string GenerateGameFromScope(string scopeName)
    {
        var localGameInfos = Array.FindAll(gameData.GetNotBetaLocalTrainingInfos(), info => info.scope == scopeName);



        // The choice is made by RandomTool among the local training infos that are not beta and
        // whose scope matches.
        return RandomTool.ChooseRandomly(localGameInfos).name;
    }

    public void SetLastGameEndObjectVO(TrainingGameRecord record)
    {
        var memberCard = GetMemberCard();

        // The record is remembered for the end-of-game screen. It is then stamped with the app
        // version, the width-to-height screen ratio and the member id before it is stored.
        gameData.localData.lastTrainingGameRecord = record;
        record.version = AppConst.Version;
        record.screen_ratio = ((float)Screen.width / Screen.height);
        record.m_id = GetMember().m_id;

        if (memberCard.non_upload_trainings == null)
        {
            memberCard.non_upload_trainings = new Dictionary<string, List<TrainingGameRecord>>();
        }

        if (!memberCard.non_upload_trainings.ContainsKey(record.t_name))
        {
            memberCard.non_upload_trainings.Add(record.t_name, new List<TrainingGameRecord> { record });
        }
        else
        {
            // Newer records go to the front, so index 0 of each game's non-upload list is always
            // its latest session.
            memberCard.non_upload_trainings[record.t_name].Insert(0, record);
        }

        // GetServerGameInfoByName must find the game, because top_score is read on the result
        // without a null check.
        var serverGame = GetServerGameInfoByName(record.t_name);

        if (serverGame.top_score != null && serverGame.top_score.Count > 0)
        {
            // A score is added at the head only when it beats the current first entry. Example:
            // top [900] with marks 950 becomes [950, 900], while marks 800 leaves it unchanged.
            if (record.marks.Value > serverGame.top_score[0])
            {
                serverGame.top_score.Insert(0, record.marks.Value);
            }
        }
        else
        {
            serverGame.top_score = new List<int>();
            serverGame.top_score.Add(record.marks.Value);

        }

        if (record.isTraining.Value)
        {
            // update training progress
            TrainingProgress trainingProgress = GetEnterGameVO().currentTrainingProgress;
            float progress = 0;
            if (trainingProgress.progress != null)
            {
                progress = trainingProgress.progress.Value;
            }
            // Each session adds marks divided by target, capped at 1. Example: 0.4 with marks 300
            // and target 1000 gives 0.7, while marks 800 would give 1.2, clamped to 1.
            trainingProgress.progress = Mathf.Clamp01(progress + ((float)record.marks.Value / (float)trainingProgress.target));

            if (trainingProgress.progress_count != null)
            {
                trainingProgress.progress_count = trainingProgress.progress_count + 1;
            }
            else
            {
                trainingProgress.progress_count = 1;
            }

            //update training target
            var trainingTarget = GetEnterGameVO().gameSplashVO.todayTrainingTarget;

            // The mtt_id is copied from today's target before the totals are recomputed.
            UpdateMttid(trainingTarget);
            trainingTarget.UpdateTotalProgress();

            List<TrainingTarget> serverTrainingTargets = memberCard.serverTrainingTarget;
            if (serverTrainingTargets != null)
            {
                // The updated target leaves the server list and is queued once in the non-upload
                // list. Duplicates are recognised by start_date, so a second session on the same
                // day does not add it again.
                serverTrainingTargets.Remove(trainingTarget);
            }

            if (memberCard.nonUploadTrainingTarget == null)
            {
                memberCard.nonUploadTrainingTarget = new List<TrainingTarget>();
            }

            bool hasTargetInNoUpload = false;
            for (int i = 0; i < memberCard.nonUploadTrainingTarget.Count; i++)
            {
                if (memberCard.nonUploadTrainingTarget[i].start_date == trainingTarget.start_date)
                {
                    hasTargetInNoUpload = true;
                    break;
                }
            }


            if (!hasTargetInNoUpload)
            {
                memberCard.nonUploadTrainingTarget.Add(trainingTarget);
            }

            //gen player level exp
            if (!IsOTMember && trainingTarget.GetTodayTrainingProgress() == 4)
            {
                GenPlayerLevelResultWithLastTrainingRecord();
            }
        }

        // Non-upload game levels are recorded for every record, training or not.
        AddNonUploadGameLevel(record);
    }

    void UpdateMttid(TrainingTarget trainingTarget)
    {
        var todayTarget = GetTodayTrainingTarget();
        // When there is no target for today, mtt_id stays unchanged.
        if (todayTarget != null)
        {
            trainingTarget.mtt_id = todayTarget.mtt_id;
        }
    }

    public List<TrainingGameRecord> GetLastTrainingRecord(string gameName)
    {
        List<TrainingGameRecord> lastTrainingRecord = null;
        var serverTrainingGameRecords = GetServerTrainingGameRecords(gameName);
        var nonUploadTrainingGameRecord = GetNonUploadTrainingGameRecord(gameName);

        // The result is null only when neither source has records. Otherwise non-upload records
        // come first, then server records, newest local sessions at the front.
        if (serverTrainingGameRecords != null || nonUploadTrainingGameRecord != null)
        {
            lastTrainingRecord = new List<TrainingGameRecord>();
            if (nonUploadTrainingGameRecord != null)
                lastTrainingRecord.AddRange(nonUploadTrainingGameRecord);
            if (serverTrainingGameRecords != null)
                lastTrainingRecord.AddRange(serverTrainingGameRecords);
        }
        return lastTrainingRecord;

    }

    public void SetEnterGameVO(EnterGameVO enterGameVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::SetEnterGameVO");
        }
        // Entering a game clears the previous last record, so the end screen cannot show an
        // earlier game's result.
        isInGame = true;
        gameData.enterGameVO = enterGameVO;
        ResetEnterGameData();
    }

    public EnterGameVO UpdateEnterGameVO()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateEnterGameVO");
        }
        var data = GetEnterGameVO();
        if (data != null)
        {

            // Game info for the current game is refreshed in place. The result is null when no
            // game has been entered.
            data.gameSplashVO.gameInfoGroupVO = GetGameInfoGroupVO(data.gameName);

        }
        return data;
    }
    public EnterGameVO GetEnterGameVO()
    {
        return gameData.enterGameVO;
    }

    void ResetEnterGameData()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::ResetEnterGameData");
        }

        gameData.localData.lastTrainingGameRecord = null;
    }

    public void OnExitGame(Action<bool> onRecordReadyUploadComplete)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnExitGame");
        }
        isInGame = false;
        // While an upload is still running, a loading indicator is shown and the callback is
        // stored for later instead of being called now.
        if (isRecordReadyUploading)
        {
            SendNotification("E_ShowMiniLoading");
            this.onRecordReadyUploadComplete = onRecordReadyUploadComplete;
        }
        else
        {
            // With no upload running, the caller hears at once whether the daily update reached
            // the app, and the upload flag is cleared.
            if (onRecordReadyUploadComplete != null)
                onRecordReadyUploadComplete(isGameDailyUpdateToApp);
            this.onRecordReadyUploadComplete = null;
            hadGameRecordUpload = false;
        }
    }

    public void GenPlayerLevelResultWithLastTrainingRecord()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::GenPlayerLevelResultWithLastTrainingRecord");
        }

        var playerLevelResultVO = gameData.localData.playerLevelResultVO;
        var target = GetTodayTrainingTarget();
        int gainedExp = 0;
        // Experience is summed over each progress of today's target from its play count and start
        // level. Both fields must be set on every progress.
        for (int i = 0; i < target.progresses.Count; i++)
        {
            gainedExp += PlayerLevelCalculater.GetExp(target.progresses[i].progress_count.Value, target.progresses[i].progress_start_level.Value);
        }
        int addedLevel = 0;
        int newExp = 0;
        float percentage = 0;//%
        // The new experience, levels gained and percentage are worked out from the current level
        // and experience plus the gained amount.
        PlayerLevelCalculater.GetRemainExpAndLevelUp(GetPlayerLevel(), GetPlayerExp(), gainedExp, out newExp, out addedLevel, out percentage);


        playerLevelResultVO = gameData.localData.playerLevelResultVO = new PlayerLevelResultVO();
        playerLevelResultVO.addedLevel = addedLevel;
        playerLevelResultVO.newExp = newExp;
        playerLevelResultVO.precentage = percentage;
        // The stored level and experience are updated after the result object has been filled.
        SetPlayerLevelAndExp(addedLevel, newExp);//set current exp to local
    }

    public void OnRecordReady(TrainingGameRecord trainingGameRecord)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnRecordReady");
        }

        // The record is stored and saved to disk before any upload starts, so it is kept locally
        // even if the upload does not finish.
        SetLastGameEndObjectVO(trainingGameRecord);
        SaveLocalData();
        // OT members use their own upload path.
        if (IsOTMember)
        {
            UploadOTGameRecord();
        }
        else
        {
            UploadGameRecord();
        }

    }

    public void OnResetTodayTrainingTarget()
    {
        hasEnterTrainingPage = false;
        // Today's target and the entered game are dropped so they are rebuilt on the next visit. A
        // UI progress of -1 marks that none is shown.
        gameData.todayTrainingTarget = null;
        gameData.enterGameVO = null;
        SetUIProgress(-1);
        hasEnterTrainingPage = false;
    }

    public void OnRestartApp()
    {
        var memberCard = GetMemberCard();
        // A restart also forgets today's questionnaire on top of the training reset.
        memberCard.todayQuestionnaire = null;
        OnResetTodayTrainingTarget();
    }

    public void OnLogout()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnLogout");
        }
        // The logout record is added and saved while gameData still exists. OnOTLogout must also
        // run before gameData is cleared, because it reads it.
        AddAutoLoginRecord(PublicEnum.LoginRecordType.logout);
        SaveLocalData();
        OnOTLogout();
        gameData = null;
        // The stored last-login member and device id are removed from PlayerPrefs.
        PlayerPrefs.DeleteKey("LastLoginMID");
        PlayerPrefs.DeleteKey("dev_id");
        ResetAllLoginFlowFlag();
        // Photo request state is cleared, so a response that arrives after logout does not leave
        // the flag set.
        isRequestingPhotos = false;
        onRequestingPhotosCallback = null;

        Server.instance.StopSendToServer();
        NotificationService.instance.SetNotificationSetting(null);


    }

    public void OnOTLogout()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::OnOTLogout");
        }
        // Members who are not OT members change nothing here.
        if (IsOTMember)
        {
            // An OT logout switches back to the stored OT local data, resets today's state, then
            // reloads the saved data, leaving out that member's file.
            gameData.localData = gameData.otLocalData;
            OnRestartApp();
            AddAutoLoginRecord(PublicEnum.LoginRecordType.logout);
            SaveLocalData();
            // The excluded id is read after the swap, so it is the current member of the stored OT
            // local data.
            LoadAllLocalData(AppConst.SaveFolder, null, new string[] { gameData.localData.currentMember.member.m_id });
        }
    }

}
