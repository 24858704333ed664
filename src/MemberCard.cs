/*
 * Holds one member's profile with two kinds of data side by side: data from the server, and
 * records made on the device that still wait to be uploaded (the fields and dictionaries prefixed
 * nonUpload/non_upload). Read methods merge the two sources, such as the newest training record
 * per game, or pick from them, such as game infos by name or the four scopes to suggest. Remove*
 * methods drop a single pending entry found by its key, or clear a pending field. UpdateMID pushes
 * a new member id into the pending records. Many methods use member or game_infos without a null
 * check, so both must be set first.
 */
using System.Collections.Generic;
using UnityEngine;
using PelraVio;
using System;
using static PublicEnum;

public class MemberCard
{
    /// <summary>
    /// Read without a null check by IsLangOn, IsOTMember, GetLocalId, GetSavePath, AddReceipt and
    /// UpdateMID, so it must be assigned before any of them runs.
    /// </summary>
    public Member member { get; set; }
    public List<VerifyingLogin> verifying_login;
    public TrainingSuggestionFinishesInLifeTime[] training_suggestion_finishes_in_life_time;
    public NotificationSetting notification_setting { get; set; }
    public ScopeRank[] global_ranks { get; set; }
    /// <summary>
    /// Server-side training records keyed by game t_name; GetLastestTrainingGameRecords treats
    /// index 0 of each list as that game's most recent record.
    /// </summary>
    public Dictionary<string, List<TrainingGameRecord>> last_trainings;
    public List<GlobalAvgScopeBpiInAgeRange> global_avg_scope_bpi_in_age_range;
    public List<UserBase> global_leaderboard;
    //服務器數據 遊戲基本數據
    public ServerGameInfo[] game_infos;

    /// <summary>
    /// serverGameInfo is null when no game_infos entry has this name; the VO is still returned.
    /// </summary>
    public GameInfoGroupVO GetGameInfoGroupVOByName(string gameName)
    {
        GameInfoGroupVO vo = new GameInfoGroupVO();
        vo.serverGameInfo = GetServerGameInfoByName(gameName);
        return vo;
    }

    /// <summary>
    /// gameName must match a game_infos entry, because the lookup result is dereferenced directly.
    /// </summary>
    public int GetEndLevelByName(string gameName)
    {
        ServerGameInfo serverGameInfo = GetServerGameInfoByName(gameName);
        return (int)serverGameInfo.GetGameLevel().end_level;
    }

    //訓練目標
    public List<TrainingTarget> serverTrainingTarget;
    /// <summary>
    /// Entries are removed one at a time by RemoveTrainingTarget, and their m_id is rewritten by
    /// UpdateMID.
    /// </summary>
    public List<TrainingTarget> nonUploadTrainingTarget;//未上傳紀錄

    //服務器數據 大項BPI資料
    public List<ScopeBPIsRecord> scopeBPIsRecords;
    //服務器全部訓練次數
    public ServerTrainingsCount[] trainingsCounts;
    //每天填寫的數據 
    public List<ServerQuestionaire> todayQuestionnaire;
    //未上傳的紀錄
    public List<ServerUploadQuestionaireRecord> non_upload_questionnaire_records;
    public ServerSleepMoodCounts sleepMoodCounts;
    //未上傳的遊戲紀錄
    public Dictionary<string, List<TrainingGameRecord>> non_upload_trainings;
    //未上傳的登入紀錄
    public List<LoginRecord> nonUploadloginRecords;
    //服務器總訓練次數
    public ServerTrainingsCount[] serverTrainingsCounts;
    //未上傳的IAP資料
    public List<IAPUpdateData> transactionReceipt;
    //購買資料 服務器保存的IAP資料
    public PurchaseRecord purchaseRecord;

    //數據版本
    public DataVersions dataVersions;

    /// <summary>
    /// Compares only the first entry of each source by end_time, and the later one wins; on a tie
    /// the server record is returned. For example, a server [0] ending at 10:00 and a pending [0]
    /// ending at 11:00 give the pending one. Returns null when neither list exists or both are
    /// empty.
    /// </summary>
    public TrainingGameRecord GetLastestTrainingGameRecords(string gameName)
    {
        List<TrainingGameRecord> serverList = GetServerTrainingGameRecords(gameName);
        List<TrainingGameRecord> nonUploadList = GetNonUploadTrainingGameRecords(gameName);
        if (serverList != null && serverList.Count > 0)
        {
            if (nonUploadList != null && nonUploadList.Count > 0)
            {
                if (nonUploadList[0].end_time > serverList[0].end_time)
                {
                    return nonUploadList[0];
                }
                else
                {
                    return serverList[0];
                }
            }
            else
            {
                return serverList[0];
            }
        }
        else if (nonUploadList != null && nonUploadList.Count > 0)
        {
            return nonUploadList[0];
        }
        return null;
    }

    /// <summary>
    /// Returns null when the dictionary is unset or has no key for gameName; otherwise it returns
    /// the stored list instance itself, so changes made by the caller change this card.
    /// </summary>
    public List<TrainingGameRecord> GetServerTrainingGameRecords(string gameName)
    {
        List<TrainingGameRecord> list = null;
        if (last_trainings != null && last_trainings.TryGetValue(gameName, out list))
        {
            return list;
        }
        return null;
    }

    /// <summary>
    /// Same lookup as GetServerTrainingGameRecords, on the pending dictionary; the returned list is
    /// the stored instance.
    /// </summary>
    public List<TrainingGameRecord> GetNonUploadTrainingGameRecords(string gameName)
    {
        List<TrainingGameRecord> list = null;
        if (non_upload_trainings != null && non_upload_trainings.TryGetValue(gameName, out list))
        {
            return list;
        }
        return null;
    }

    /// <summary>
    /// Copies both sources into one new list, sorted newest-first by end_datetime, so the stored
    /// lists are not reordered. Returns null rather than an empty array when no records exist.
    /// Every record must have an end_datetime, because .Value is read in the comparer.
    /// </summary>
    public TrainingGameRecord[] GetTrainingGameRecords(string gameName)
    {
        List<TrainingGameRecord> result = new List<TrainingGameRecord>();
        List<TrainingGameRecord> server = GetServerTrainingGameRecords(gameName);
        if (server != null)
        {
            result.AddRange(server);
        }
        List<TrainingGameRecord> nonUpload = GetNonUploadTrainingGameRecords(gameName);
        if (nonUpload != null)
        {
            result.AddRange(nonUpload);
        }
        result.Sort(delegate (TrainingGameRecord a, TrainingGameRecord b)
        {
            // b is compared against a, which reverses the order: records ending at 09:00 and 12:00
            // come out as 12:00 then 09:00.
            return b.end_datetime.Value.CompareTo(a.end_datetime);
        });
        if (result.Count > 0)
        {
            return result.ToArray();
        }
        return null;
    }
    /// <summary>
    /// Linear scan that returns the first entry whose t_name matches, or null. game_infos must be
    /// non-null.
    /// </summary>
    public ServerGameInfo GetServerGameInfoByName(string game_name)
    {
        for (int i = 0; i < game_infos.Length; i++)
        {
            if (game_infos[i].t_name == game_name)
                return game_infos[i];
        }
        return null;
    }

    /// <summary>
    /// Returns null when scopeBPIsRecords is unset or no entry has this scopeName; otherwise the
    /// first match.
    /// </summary>
    public ScopeBPIsRecord GetScopeBPIsRecordByName(string scopeName)
    {
        if (scopeBPIsRecords != null)
        {
            for (int i = 0; i < scopeBPIsRecords.Count; i++)
            {
                if (scopeBPIsRecords[i].scopeName == scopeName)
                {
                    return scopeBPIsRecords[i];
                }
            }
        }
        return null;
    }

    public bool HasScopeBPIsRecordByName(string scopeName)
    {
        return !(GetScopeBPIsRecordByName(scopeName) == null);
    }

    /// <summary>
    /// Sorts a copy of scopeBPIsRecords, which must be non-null for AddRange. Order: the mvi record
    /// first, then records with no bpiRecords, then the rest ascending by their last BPI, so the
    /// weakest scope comes right after those.
    /// </summary>
    public ScopeBPIsRecord[] GetScopeBPIsRecordsSortByLastBPI()
    {
        List<ScopeBPIsRecord> temp = new List<ScopeBPIsRecord>();
        temp.AddRange(scopeBPIsRecords);
        temp.Sort(delegate (ScopeBPIsRecord a, ScopeBPIsRecord b)
        {
            if (a .scopeName == ScopeKey.mvi.ToString())
            {
                return -1;
            }
            if (b .scopeName == ScopeKey.mvi.ToString())
            {
                return 1;
            }
            // A record with a null or empty bpiRecords list sorts before one that has values,
            // because there is no last BPI to compare.
            if (a .bpiRecords == null || a .bpiRecords.Count <= 0)
            {
                return -1;
            }
            if (b .bpiRecords == null || b .bpiRecords.Count <= 0)
            {
                return 1;
            }
            // Index Count - 1 is the newest entry. For example, a last BPI of 80 against 95
            // returns -1, so the 80 record sorts first.
            if (a.GetBPI(a .bpiRecords.Count - 1) > b.GetBPI(b .bpiRecords.Count - 1))
            {
                return 1;
            }
            return -1;
        });
        return temp.ToArray();
    }

    /// <summary>
    /// Builds up to four scope names. First come scopes with no BPI record at all, in index order.
    /// If fewer than four are found, the list is filled from GetScopeBPIsRecordsSortByLastBPI,
    /// lowest last BPI first. The result can hold fewer than four names when records run out.
    /// </summary>
    public string[] GetFourLastWorstScopeBPIsName()
    {
        List<string> result = new List<string>();
        ScopeBPIsRecord record = null;
        for (int i = 0; i < PublicString.ScopeName.Length; i++)
        {
            // Index 5 is left out whenever IsLangOn is false.
            if (i == 5 && !IsLangOn())
            {
                continue;
            }
            // The name comes from casting the loop index to ScopeKeyShort, so the order of
            // PublicString.ScopeName must match that enum's order.
            string scopeName = ((ScopeKeyShort)i).ToString();
            record = GetScopeBPIsRecordByName(scopeName);
            if (record == null)
            {
                result.Add(scopeName);
                if (result.Count == 4)
                {
                    return result.ToArray();
                }
            }
        }

        // The sorted list puts mvi first; it is no game scope, so it is skipped like language when
        // off.
        ScopeBPIsRecord[] sortedScopeBPIsRecords = GetScopeBPIsRecordsSortByLastBPI();

        // Stops as soon as four names are collected or the sorted records run out.
        int sorted_index = 0;
        while (result.Count < 4 && sorted_index < sortedScopeBPIsRecords.Length)
        {
            // && binds tighter than ||, so this reads as "(language scope and language off) or
            // mvi". The empty branches skip that record, and the next one skips names already
            // added.
            if (sortedScopeBPIsRecords[sorted_index].scopeName == ScopeKeyShort.l.ToString() && !IsLangOn() || sortedScopeBPIsRecords[sorted_index].scopeName == ScopeKey.mvi.ToString())
            {

            }
            else if (result.Contains(sortedScopeBPIsRecords[sorted_index].scopeName))
            {

            }
            else
            {
                result.Add(sortedScopeBPIsRecords[sorted_index].scopeName);
            }
            sorted_index++;
        }
        return result.ToArray();
    }

    /// <summary>
    /// Replaces game_infos entirely with the same fixed list of 22 games, in the same order, in
    /// both branches. Any earlier entries, including their pending favorite, tutorial and level
    /// values, are discarded. Only when isPassTut is true does each game get a preset
    /// tutorial_progress array.
    /// </summary>
    public void CreateReadyServerGameInfo(bool isPassTut)
    {
        if (!isPassTut)
        {
            game_infos = new ServerGameInfo[] {
              new ServerGameInfo()
              {
                  t_name = "v001_pairing",
                  is_favorite = false
              },
              new ServerGameInfo()
              {
                  t_name = "m006_memorycard",
                  is_favorite = false
              },
             new ServerGameInfo()
             {
                   t_name = "e002_ice",
                   is_favorite = false
               },
               new ServerGameInfo()
               {
                   t_name = "l002_antonym",
                   is_favorite = false
               },
               new ServerGameInfo()
               {
                   t_name = "a003_conveyorbelt",
                   is_favorite = false
               },
                new ServerGameInfo()
                {
                    t_name = "f003_pietmondrianmansion",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "m010_hiking",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "v006_set",
                    is_favorite = false
                },
               new ServerGameInfo()
               {
                   t_name = "a009_insect",
                   is_favorite = false
               },
                new ServerGameInfo()
                {
                    t_name = "l003_sailboat",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "e008_fromsmalltobig",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "m013_clickbyorder",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "m014_sushimi",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "m015_correctcolor",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "v009_cantseeme",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "f008_colorshape",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "f009_darumaotoshi",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "v011_mostcolor",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "e012_otherhalf",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "a013_dropcard",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "m017_embroidery",
                    is_favorite = false
                },
                new ServerGameInfo()
                {
                    t_name = "a016_quickeye",
                    is_favorite = false
                }};
        }
        else
        {
            // Each game's tutorial_progress array has its own fixed length, from one to five
            // entries.
            game_infos = new ServerGameInfo[] {
              new ServerGameInfo()
              {
                  t_name = "v001_pairing",
                  is_favorite = false,
                  tutorial_progress = new int[]{ 1 }
              },
              new ServerGameInfo()
              {
                  t_name = "m006_memorycard",
                  is_favorite = false,
                  tutorial_progress = new int[]{ 1 }
              },
             new ServerGameInfo()
             {
                   t_name = "e002_ice",
                   is_favorite = false,
                   tutorial_progress = new int[]{ 2 }
               },
               new ServerGameInfo()
               {
                   t_name = "l002_antonym",
                   is_favorite = false,
                   tutorial_progress = new int[]{ 1 }
               },
               new ServerGameInfo()
               {
                   t_name = "a003_conveyorbelt",
                   is_favorite = false,
                   tutorial_progress = new int[]{ 1, 1, 1 }
               },
                new ServerGameInfo()
                {
                    t_name = "f003_pietmondrianmansion",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 2 }
                },
                new ServerGameInfo()
                {
                    t_name = "m010_hiking",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "v006_set",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1, 1, 1, 1 }
                },
               new ServerGameInfo()
               {
                   t_name = "a009_insect",
                   is_favorite = false,
                   tutorial_progress = new int[]{ 1, 1, 1 }
               },
                new ServerGameInfo()
                {
                    t_name = "l003_sailboat",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "e008_fromsmalltobig",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1, 1, 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "m013_clickbyorder",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "m014_sushimi",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "m015_correctcolor",
                    is_favorite = false,
                    tutorial_progress = new int[]{  1 }
                },
                new ServerGameInfo()
                {
                    t_name = "v009_cantseeme",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1, 1, 1, 1, 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "f008_colorshape",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1, 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "f009_darumaotoshi",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1, 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "v011_mostcolor",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "e012_otherhalf",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1, 1, 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "a013_dropcard",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1, 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "m017_embroidery",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1, 1 }
                },
                new ServerGameInfo()
                {
                    t_name = "a016_quickeye",
                    is_favorite = false,
                    tutorial_progress = new int[]{ 1, 1 }
                }};
        }
    }

    /// <summary>
    /// Returns null when training_suggestion_finishes_in_life_time is unset. Otherwise it collects
    /// the entries in the same calendar month and year as month. hasPreviousMonth is set when any
    /// other entry's date passes TimeTool.DayOneEarly against the month's first day. hasNextMonth
    /// is set when monthEnd passes it against today. Every entry must have a date value.
    /// </summary>
    public TrainingSuggestionFinishesInLifeTimeVO GetTrainingSuggestion(DateTime month, DateTime today)
    {
        TrainingSuggestionFinishesInLifeTimeVO result = null;
        if (training_suggestion_finishes_in_life_time != null)
        {
            result = new TrainingSuggestionFinishesInLifeTimeVO();
            List<TrainingSuggestionFinishesInLifeTime> temp = new List<TrainingSuggestionFinishesInLifeTime>();

            // Both bounds sit at midnight. monthEnd is the start of the last day, for example day
            // 30 of a 30-day month, from DaysInMonth.
            DateTime monthStart = new DateTime(month.Year, month.Month, 1);
            DateTime monthEnd = new DateTime(month.Year, month.Month, DateTime.DaysInMonth(month.Year, month.Month));
            for (int i = 0; i < training_suggestion_finishes_in_life_time.Length; i++)
            {
                if (training_suggestion_finishes_in_life_time[i].date.Value.Month == month.Month && training_suggestion_finishes_in_life_time[i].date.Value.Year == month.Year)
                {
                    temp.Add(training_suggestion_finishes_in_life_time[i]);
                }
                else if (TimeTool.DayOneEarly(training_suggestion_finishes_in_life_time[i].date.Value, monthStart))
                {
                    result.hasPreviousMonth = true;
                }
            }
            if (TimeTool.DayOneEarly(monthEnd, today))
            {
                result.hasNextMonth = true;
            }
            result.trainingSuggestionFinishesInLifeTimes = temp.ToArray();
            result.month = month;
            return result;
        }
        return result;
    }

    /// <summary>
    /// Overwrites any existing setting, m_id included, which stays unset: a days string of seven
    /// '1' characters and the time string "13:00".
    /// </summary>
    public void SetDefaultNotificationSetting()
    {
        notification_setting = new NotificationSetting()
        {
            days = "1111111",
            time = "13:00"
        };
    }

    /// <summary>
    /// Writes only the pending nonUploadIsFavorite and leaves is_favorite as the server sent it.
    /// The loop has no break, so every entry with this name is updated. game_infos must be
    /// non-null.
    /// </summary>
    public void SetFavourite(string gameName, bool isFavourite)
    {
        for (int i = 0; i < game_infos.Length; i++)
        {
            if (game_infos[i].t_name == gameName)
            {
                game_infos[i].nonUploadIsFavorite = isFavourite;
            }
        }
    }

    /// <summary>
    /// The receipt string is parsed as JSON, and its "Payload" value is parsed again as JSON. That
    /// inner object's "json" and "signature" values go into the queued entry. A missing key throws
    /// KeyNotFoundException from the Dictionary indexer. The stored receipt is what RemoveIAPData
    /// later matches against.
    /// </summary>
    public void AddReceipt(string productId, string receipt)
    {
        if(transactionReceipt == null)
        {
            transactionReceipt = new List<IAPUpdateData>();
        }
        IAPUpdateData iap = new IAPUpdateData();
        iap.m_id = member.m_id;
        iap.product_id = productId;
        Dictionary<string, string> dic = JsonHandler.Deserialize<Dictionary<string, string>>(receipt);
        Dictionary<string, string> payload = JsonHandler.Deserialize<Dictionary<string, string>>(dic["Payload"].ToString());
        iap.receipt = payload["json"];
        iap.signature = payload["signature"];
        transactionReceipt.Add(iap);
    }

    /// <summary>
    /// non_upload_trainings must be non-null. Only the first record in the game's list whose
    /// start_datetime equals startTime is removed; the break stops the scan right after RemoveAt,
    /// before the shifted indexes matter.
    /// </summary>
    public void RemoveGameRecord(string tName,DateTime startTime)
    {
        List<TrainingGameRecord> list = null;
        if (non_upload_trainings.TryGetValue(tName, out list))
        {
            for (int i = 0; i < list.Count; i++)
            {
                if(list[i].start_datetime.Value == startTime)
                {
                    list.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Removes only the first pending target whose GetStartAndEndTime() result equals start_date;
    /// nothing happens when the list is unset.
    /// </summary>
    public void RemoveTrainingTarget(DateTime start_date)
    {
        if (nonUploadTrainingTarget != null)
        {
            for (int i = 0; i < nonUploadTrainingTarget.Count; i++)
            {
                if (nonUploadTrainingTarget[i].GetStartAndEndTime() == start_date)
                {
                    nonUploadTrainingTarget.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Removes only the first pending questionnaire whose oncreate_datetime equals the argument;
    /// every entry must have that value set.
    /// </summary>
    public void RemoveQuestionnaires(DateTime oncreate_datetime)
    {
        if (non_upload_questionnaire_records != null)
        {
            for (int i = 0; i < non_upload_questionnaire_records.Count; i++)
            {
                if (non_upload_questionnaire_records[i].oncreate_datetime.Value == oncreate_datetime)
                {
                    non_upload_questionnaire_records.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Sets the field to null rather than emptying it. Every method here that reads this field
    /// checks for null, and AddReceipt-style lazy creation does not exist for it.
    /// </summary>
    public void RemoveAllQuestionnaires()
    {
        non_upload_questionnaire_records = null;
    }

    /// <summary>
    /// tName must match a game_infos entry; only the pending tutorial progress is cleared.
    /// </summary>
    public void RemoveTutorialProgress(string tName)
    {
        ServerGameInfo info = GetServerGameInfoByName(tName);
        info.nonUploadTutorialProgress = null;
    }

    /// <summary>
    /// Does nothing when game_infos is unset; clears pending tutorial progress on every game.
    /// </summary>
    public void RemoveAllTutorialProgress()
    {
        if (game_infos != null)
        {
            for (int i = 0; i < game_infos.Length; i++)
            {
                game_infos[i].nonUploadTutorialProgress = null;
            }
        }
    }

    /// <summary>
    /// tName must match a game_infos entry; this clears the pending value written by SetFavourite.
    /// </summary>
    public void RemoveFavorite(string tName)
    {
        ServerGameInfo info = GetServerGameInfoByName(tName);
        info.nonUploadIsFavorite = null;
    }

    /// <summary>
    /// Does nothing when game_infos is unset; clears the pending favorite flag on every game.
    /// </summary>
    public void RemoveAllFavorite()
    {
        if (game_infos != null)
        {
            for (int i = 0; i < game_infos.Length; i++)
            {
                game_infos[i].nonUploadIsFavorite = null;
            }
        }
    }

    /// <summary>
    /// Removes only the first pending login record whose datetime equals the argument.
    /// </summary>
    public void RemoveLoginRecord(DateTime dateTime)
    {
        if (nonUploadloginRecords != null)
        {
            for (int i = 0; i < nonUploadloginRecords.Count; i++)
            {
                if (nonUploadloginRecords[i].datetime == dateTime)
                {
                    nonUploadloginRecords.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// receipt must be non-null, since Equals is called on it. It is compared with the "json" value
    /// that AddReceipt stored, and only the first match is removed.
    /// </summary>
    public void RemoveIAPData(string receipt)
    {
        if (transactionReceipt != null)
        {
            for (int i = 0; i < transactionReceipt.Count; i++)
            {
                if (receipt.Equals(transactionReceipt[i].receipt))
                {
                    transactionReceipt.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// tName must match a game_infos entry; only the pending game level is cleared.
    /// </summary>
    public void RemoveGameLevel(string tName)
    {
        ServerGameInfo info = GetServerGameInfoByName(tName);
        info.nonUploadGameLevel = null;
    }


    /// <summary>
    /// ot_m_id, dev_id and refCount make up the reference code built by GetRefCode.
    /// </summary>
    public string ot_m_id;
    public int dev_id;
    public int refCount;
    public int? unit_id;
    public Dictionary<string, string> serverPhotos;
    public Dictionary<string, string> localPhotosHash;


    /// <summary>
    /// Sets member.m_id and the m_id of every pending login, target, questionnaire and training
    /// record, skipping null collections and null per-game lists.
    /// </summary>
    public void UpdateMID(string mid)
    {
        member.m_id = mid;
        if (nonUploadloginRecords != null)
        {
            for (int i = 0; i < nonUploadloginRecords.Count; i++)
            {
                nonUploadloginRecords[i].m_id = mid;
            }
        }
        if (nonUploadTrainingTarget != null)
        {
            for (int i = 0; i < nonUploadTrainingTarget.Count; i++)
            {
                nonUploadTrainingTarget[i].m_id = mid;
            }
        }
        if (non_upload_questionnaire_records != null)
        {
            for (int i = 0; i < non_upload_questionnaire_records.Count; i++)
            {
                non_upload_questionnaire_records[i].m_id = mid;
            }
        }
        if (non_upload_trainings != null)
        {
            foreach (KeyValuePair<string, List<TrainingGameRecord>> item in non_upload_trainings)
            {
                if (item .Value != null)
                {
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        item.Value[i].m_id = mid;
                    }
                }
            }
        }
    }


    #region get data
    /// <summary>
    /// Language counts as on only when language_on has a value equal to 1; null counts as off.
    /// </summary>
    public bool IsLangOn()
    {
        return member.language_on.HasValue && member.language_on.Value == 1;
    }

    /// <summary>
    /// Compares u_type with the enum member's name as a string.
    /// </summary>
    public bool IsOTMember()
    {
        return member.u_type == UType.ot_member.ToString();
    }

    public bool IsOTStaff()
    {
        return member.u_type == UType.ot_staff.ToString();
    }

    /// <summary>
    /// Joins the three parts with dashes: ot_m_id "A", dev_id 3 and refCount 7 give "A-3-7".
    /// </summary>
    public string GetRefCode()
    {
        return ot_m_id + "-" + dev_id.ToString() + "-" + refCount.ToString();
    }

    /// <summary>
    /// ot_member accounts are identified by their reference code; every other type by member.m_id.
    /// </summary>
    public string GetLocalId()
    {
        if (member.u_type == UType.ot_member.ToString())
        {
            return GetRefCode();
        }
        return member .m_id;
    }

    /// <summary>
    /// ot_member saves go under AppConst.pSaveFolder and are named by the reference code; all
    /// others go under AppConst.SaveFolder and are named by m_id.
    /// </summary>
    public string GetSavePath()
    {
        if (member.u_type == UType.ot_member.ToString())
        {
            return AppConst.pSaveFolder + "/" + GetLocalId();
        }
        return AppConst.SaveFolder + "/" + member.m_id;
    }

    #endregion

}
