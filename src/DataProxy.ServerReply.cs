/*
 * Builds the request dictionaries that name which info sections to ask the server for, and turns
 * server replies into the locally stored MemberCard. ConvertServerDataToLocalData is the entry
 * point: for a login reply it first makes sure gameData, its localData and a member card exist,
 * and then replaces the member when the server's member version is newer. It then runs each Update
 * step over the reply's infos and ORs their results into one "something changed" flag. Most
 * sections compare a server data version with the one kept in memberCard.dataVersions through
 * IsServerDataVersionNewer, and store the server version once they apply. The steps share
 * gameData, allLocalData, lastNewSaveUploadServerDatas and lastServerAccessTime, and every step
 * after the first login step reads the card created there.
 */
using PureMVC.Patterns;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

public partial class DataProxy : Proxy
{
    #region 回傳請求格式
    /// <summary>
    /// Keys are the enum member names from ToString; a null value means the section is asked for
    /// without parameters. lastTrainingsOfGames asks for 10 entries and trainingTargets asks for 1
    /// together with mtt_id, which stays null when the caller omits it. Dictionary.Add throws on a
    /// repeated key, so each section may appear only once.
    /// </summary>
    public Dictionary<string,object> GetAllOTRequestDict(long? mtt_id = null)
    {
        var retDict = new Dictionary<string, object>();
        retDict.Add(LorveliaInfosRequestType.photo.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.trainingSuggestionFinishesInLifeTime.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.trainingsCounts.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.favoriteGames.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.topScoresOfGames.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.todayQuestionnaire.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.lastTrainingsOfGames.ToString(), new Dictionary<string,object>(){ {"count",10} });
        retDict.Add(LorveliaInfosRequestType.sleepMoodCounts.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.member.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.gameLevels.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.trainingTargets.ToString(), new Dictionary<string,object>(){ {"count",1},{"mtt_id",mtt_id }});
        return retDict;
    }
    /// <summary>
    /// Asks only for favourite games and notification settings.
    /// </summary>
    Dictionary<string, object> GetSettingRequestDict()
    {
        var retDict = new Dictionary<string, object>();
        retDict.Add(LorveliaInfosRequestType.favoriteGames.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.notiSetting.ToString(), null); 
        return retDict;
    }
    /// <summary>
    /// Single-section request for tutorial progress, which UpdateTutrialProgressData reads back
    /// from infos.tutorialProgress.
    /// </summary>
    Dictionary<string, object> GetTutorialProgressRequestDict()
    {
        var retDict = new Dictionary<string, object>();
        retDict.Add(LorveliaInfosRequestType.tutorialProgress.ToString(), null);
        return retDict;
    }
    /// <summary>
    /// Unlike the full request, this one asks for 7 training targets and adds playerLevels,
    /// bpisInDateRange, memberBPIRanks and globalAvgScopeBpiInAgeRange. UpdateStatData and the rank
    /// and age-range code read those extra sections.
    /// </summary>
    Dictionary<string,object> GetGameRecordRequestDict(long? mtt_id)
    {
        var retDict = new Dictionary<string, object>();
        retDict.Add(LorveliaInfosRequestType.lastTrainingsOfGames.ToString(), new Dictionary<string, object>() { { "count", 10 } });
        retDict.Add(LorveliaInfosRequestType.trainingTargets.ToString(), new Dictionary<string, object>() { { "count", 7 }, { "mtt_id", mtt_id } });
        retDict.Add(LorveliaInfosRequestType.playerLevels.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.trainingSuggestionFinishesInLifeTime.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.bpisInDateRange.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.trainingsCounts.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.topScoresOfGames.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.memberBPIRanks.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.globalAvgScopeBpiInAgeRange.ToString(), null);
        return retDict;
    }
    /// <summary>
    /// Questionnaire and sleep/mood counts only; UpdateStatData and CheckTodayQuestionnireDate read
    /// both.
    /// </summary>
    Dictionary<string,object> GetStatRequestDict()
    {
        var retDict = new Dictionary<string, object>();
        retDict.Add(LorveliaInfosRequestType.todayQuestionnaire.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.sleepMoodCounts.ToString(), null);
        return retDict;
    }
    /// <summary>
    /// Pairs the member record with pending login-edit requests, so UpdateMemberData can refresh
    /// the member and then UpdateVerifData can refresh verifying_login.
    /// </summary>
    Dictionary<string, object> GetMemberRequestDict()
    {
        var retDict = new Dictionary<string, object>();
        retDict.Add(LorveliaInfosRequestType.memberEditLoginInfoRequest.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.member.ToString(), null);
        return retDict;
    }
    Dictionary<string, object> GetGameLevelsRequestDict()
    {
        var retDict = new Dictionary<string, object>();
        retDict.Add(LorveliaInfosRequestType.gameLevels.ToString(), null);
        return retDict;
    }
    /// <summary>
    /// Same sections as GetAllOTRequestDict except photo and gameLevels, and trainingTargets asks
    /// for 7 entries instead of 1.
    /// </summary>
    Dictionary<string,object> GetOTLoginRequestDict(long? mtt_id = null)
    {
        var retDict = new Dictionary<string, object>();
        retDict.Add(LorveliaInfosRequestType.lastTrainingsOfGames.ToString(), new Dictionary<string, object>() { { "count", 10 } });
        retDict.Add(LorveliaInfosRequestType.topScoresOfGames.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.todayQuestionnaire.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.member.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.trainingTargets.ToString(), new Dictionary<string, object>() { { "count", 7 }, { "mtt_id", mtt_id } });
        retDict.Add(LorveliaInfosRequestType.trainingSuggestionFinishesInLifeTime.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.trainingsCounts.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.favoriteGames.ToString(), null);
        retDict.Add(LorveliaInfosRequestType.sleepMoodCounts.ToString(), null);
        return retDict;
    }
    #endregion

    /// <summary>
    /// Yields null when there is no training target for today, which the request builders then pass
    /// on as a null mtt_id.
    /// </summary>
    long? GetTodayMttId()
    {
        TrainingTarget todayTrainingTarget = GetTodayTrainingTarget();
        long? todayMttId = null;
        if (todayTrainingTarget != null)
        {
            todayMttId = todayTrainingTarget.mtt_id;
        }
        return todayMttId;
    }

    /// <summary>
    /// Comparisons on int? are false whenever either side is null. Server 2 with local null gives
    /// true through the first clause. Server 5 with local 3 gives true, and 3 with 3 gives false.
    /// Server -1 with local 5 gives true through the last clause even though -1 is smaller. A null
    /// server version always gives false.
    /// </summary>
    bool IsServerDataVersionNewer(int? serverDataVersion, int? localDataVersion)
    {
        return ((serverDataVersion != null && localDataVersion == null) || serverDataVersion > localDataVersion || (serverDataVersion < 0 && localDataVersion > 0));
    }

    //ServerLoginData轉換
    void ReadyMemberCard(ServerLoginData serverLoginData)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::ReadyMemberCard");
        }
        // The server member is read without a null check, and its u_type is compared with the
        // ot_member enum name to choose how this card is keyed.
        var serverMember = serverLoginData.GetMember();
        bool isOtMember = serverMember.u_type == PublicEnum.UType.ot_member.ToString();
        if (isOtMember)
        {
            // For an ot member whose card already exists, the server m_id is written into both the
            // pending upload data and the card before anything else runs. The gameData and
            // localData checks come before GetMemberCard is called.
            if (gameData != null && gameData.localData != null && GetMemberCard() != null)
            {
                lastNewSaveUploadServerDatas.UpdateMID(serverLoginData.GetMember().m_id);
                GetMemberCard().UpdateMID(serverLoginData.GetMember().m_id);
            }
        }

        // A brand-new GameData resets the SFX volume to 0.35. Otherwise the volume is read from
        // PlayerPrefs "soundSFX", which also falls back to 0.35.
        if (gameData == null)
        {
            gameData = new GameData();
            soundSFXVolume = 0.35f;
        }
        else
        {
            soundSFXVolume = PlayerPrefs.GetFloat("soundSFX", 0.35f); ;
        }
        if (gameData.localData == null)
        {
            // Stored local data is looked up by ref_code for ot members and by m_id for everyone
            // else. When nothing is found, an empty LocalData is used.
            string newID = null;
            if (isOtMember)
            {
                newID = serverMember.ref_code;
            }
            else
            {
                newID = serverMember.m_id;
            }
            gameData.localData = GetLocalDataFromAllLocalData(newID);
            if (gameData.localData == null)
            {
                gameData.localData = new LocalData();
            }
        }
        if (GetMemberCard() == null)
        {
            // A new card gets game info set up for the member type and an empty DataVersions, so
            // every later version check treats the server as newer when it sends a version.
            gameData.localData.currentMember = new MemberCard();
            GetMemberCard().CreateReadyServerGameInfo(isOtMember);
            GetMemberCard().dataVersions = new DataVersions();
        }
    }

    //ServerAllInfoData轉換
    public bool ConvertServerDataToLocalData(NewSaveUploadServerDatas newSaveUploadServerDatas, ServerAllInfoData serverData)
    {
        // Constant true, used as the value assigned when purchase records arrive.
        bool isAnyDataUpdated = true;

        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::ConvertServerDataToLocalData");
        }
        bool retValue = false;

        // A null reply changes nothing, not even lastServerAccessTime.
        if (serverData == null)
        {
            return false;
        }

        //準備會員卡
        if (serverData is ServerLoginData)
        {
            // Only login replies prepare the card. Other reply types need a card that already
            // exists, because memberCard.member is read right after without a null check.
            ServerLoginData serverLoginData = serverData as ServerLoginData;
            ReadyMemberCard(serverLoginData);
        }

        MemberCard memberCard = GetMemberCard();
        Member member = memberCard.member;

        // Captured before DataVersions is created, so a card that had no versions accepts the
        // server member whatever its version is.
        bool dataVersionEmpty = memberCard.dataVersions == null;
        bool isMemberUpdated = false;



        if (dataVersionEmpty)
        {
            memberCard.dataVersions = new DataVersions();
        }

        // Set from every non-null reply, whatever the reply type.
        lastServerAccessTime = serverData.now;

        //會員資料更新
        if (serverData is ServerLoginData)
        {
            ServerLoginData serverLoginData = serverData as ServerLoginData;
            if (dataVersionEmpty || IsServerDataVersionNewer(serverData.data_versions.member_infos, memberCard.dataVersions.member_infos))
            {
                retValue = true;
                memberCard.dataVersions.member_infos = serverData.data_versions.member_infos;
                // A login reply with no member keeps the existing member. An empty Member is
                // created only when there was none at all.
                if (serverLoginData.GetMember() == null)
                {
                    if (member == null)
                    {
                        memberCard.member = new Member();
                        member = memberCard.member;
                    }
                }
                else
                {
                    // scope_bpi, level and exp are copied from the old member object onto the
                    // server one, so the server member's own values for these fields are dropped.
                    // Server BPI reaches the member later, in UpdateStatData.
                    if (member != null)
                    {
                        var memberScopeBpi = member.scope_bpi;
                        var memberLevel = member.level;
                        var memberExp = member.exp;
                        memberCard.member = serverLoginData.GetMember();
                        member = memberCard.member;
                        member.scope_bpi = memberScopeBpi;
                        member.level = memberLevel;
                        member.exp = memberExp;
                    }
                    else
                    {
                        memberCard.member = serverLoginData.GetMember();
                        member = memberCard.member;
                    }
                }
                // Passed to UpdateMemberData so that it skips a second member replacement but
                // still refreshes verification data.
                isMemberUpdated = true;
            }
        }
        //其他資料更新
        if (serverData.infos != null)
        {
            if (memberCard.dataVersions == null)
            {
                memberCard.dataVersions = new DataVersions();
            }

            // Compound |= on bool does not short-circuit, so every step runs even after one has
            // returned true. The result is true when at least one step reported a change.
            retValue |= UpdateMemberData(serverData, memberCard,true,isMemberUpdated);
            retValue |= UpdateSettingData(serverData, memberCard);
            retValue |= UpdateGameRecordData(newSaveUploadServerDatas,serverData, memberCard);
            retValue |= UpdateGameLevel(serverData, memberCard);
            retValue |= UpdateTutrialProgressData(serverData, memberCard);
            retValue |= UpdateStatData(serverData, memberCard);
            retValue |= UpdateLeaderBoard(serverData.infos.leaderboard, memberCard);
            // Purchase records are replaced as a whole reference.
            if (serverData.infos.purchase_records != null)
            {
                memberCard.purchaseRecord = serverData.infos.purchase_records;
                retValue = isAnyDataUpdated;
            }
            retValue |= UpdateTrainingTarget(serverData, memberCard);
            retValue |= UpdatePlayerLevel(serverData, memberCard);

            // Runs after UpdateStatData, so a questionnaire list loaded from this same reply is
            // also checked against the server's date.
            retValue |= CheckTodayQuestionnireDate(serverData, memberCard);

            // For ot members the reply's photo is stored under the member's own m_id, overwriting
            // any earlier entry. This comes after UpdateLeaderBoard, which may have replaced
            // serverPhotos entirely.
            if (member.u_type == PublicEnum.UType.ot_member.ToString())
            {
                if (memberCard.serverPhotos == null)
                {
                    memberCard.serverPhotos = new Dictionary<string, string>();
                }
                if (memberCard.serverPhotos.ContainsKey(member.m_id))
                {
                    memberCard.serverPhotos[member.m_id] = serverData.infos.photo;
                }
                else
                {
                    memberCard.serverPhotos.Add(member.m_id, serverData.infos.photo);
                }
            }
        }

        if (GetMember() != null && allLocalData != null)
        {
            // Removes at most one entry, the first whose current member has the same local id as
            // the active card, and then stops.
            for (int i = 0; i < allLocalData.Count; i++)
            {
                if (allLocalData[i].currentMember.GetLocalId() == GetMemberCard().GetLocalId())
                {
                    allLocalData.RemoveAt(i);
                    break;
                }
            }
        }

        // Runs last on every non-null reply, with false as its third argument; its result joins
        // the change flag.
        retValue |= RemoveNonUploadData(newSaveUploadServerDatas, serverData, false);

        return retValue;
    }

    public bool UpdateLeaderBoard(ServerLeaderboard serverLeaderboard, MemberCard memberCard)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateLeaderBoard");
        }
        bool dataUpdated = false;
        // A null leaderboard leaves both the global list and the photos untouched and returns
        // false.
        if (serverLeaderboard != null)
        {
            if (serverLeaderboard.global != null && serverLeaderboard.global.mvi != null && serverLeaderboard.global.mvi.top != null)
            {
                // The global list is rebuilt from the mvi top entries. A null bpi becomes 0 and a
                // null rank becomes -1; for example {bpi null, rank 3} becomes ScopeBPI {name
                // "mvi", bpi 0, rank 3}. SortLeaderBoard then orders it.
                memberCard.global_leaderboard = new List<UserBase>();
                for (int j = 0; j < serverLeaderboard.global.mvi.top.Length; j++)
                {
                    memberCard.global_leaderboard.Add(new UserBase() { m_id = serverLeaderboard.global.mvi.top[j].m_id, name_display = serverLeaderboard.global.mvi.top[j].name_display, scope_bpi = new List<ScopeBPI>() { new ScopeBPI() { name = "mvi", bpi = serverLeaderboard.global.mvi.top[j].bpi != null ? serverLeaderboard.global.mvi.top[j].bpi.Value : 0, rank = serverLeaderboard.global.mvi.top[j].rank != null ? serverLeaderboard.global.mvi.top[j].rank.Value : -1 } } });
                }
                SortLeaderBoard();
                dataUpdated = true;
            }
            if (serverLeaderboard.photos != null)
            {
                // The photo dictionary replaces the card's reference as a whole and does not set
                // dataUpdated.
                memberCard.serverPhotos = serverLeaderboard.photos;
            }
        }
        return dataUpdated;
    }

    bool UpdateMemberData(ServerAllInfoData serverData, MemberCard memberCard,bool hasRequestVerifData, bool isMemberUpdated = false)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateMemberData");
        }
        bool dataUpdated = false;
        Member member = memberCard.member;
        // When the caller has already replaced the member, the version check is skipped. Otherwise
        // a newer member_infos version replaces the member, keeping scope_bpi, level and exp as in
        // ConvertServerDataToLocalData.
        if (isMemberUpdated == false)
        {
            if (memberCard.dataVersions == null || IsServerDataVersionNewer(serverData.data_versions.member_infos,memberCard.dataVersions.member_infos))
            {
                isMemberUpdated = true;
                if (serverData.infos.member != null)
                {
                    // With no DataVersions on the card the server version is not recorded.
                    // dataUpdated is still set to true even when infos.member is null.
                    if (memberCard.dataVersions != null)
                        memberCard.dataVersions.member_infos = serverData.data_versions.member_infos;
                    if (member != null)
                    {
                        var memberScopeBpi = member.scope_bpi;
                        var memberLevel = member.level;
                        var memberExp = member.exp;
                        memberCard.member = serverData.infos.member;
                        member = memberCard.member;
                        member.scope_bpi = memberScopeBpi;
                        member.level = memberLevel;
                        member.exp = memberExp;
                    }
                    else
                    {
                        memberCard.member = serverData.infos.member;
                        member = memberCard.member;
                    }
                }
                dataUpdated = true;
            }
        }
        // Verification data is refreshed only when the caller asked for it and the member was
        // updated, either here or by the caller.
        if(hasRequestVerifData && isMemberUpdated)
        {
            dataUpdated |= UpdateVerifData(serverData, memberCard);
        }
        return dataUpdated;
    }

    public bool UpdateVerifData(ServerAllInfoData serverData, MemberCard memberCard)
    {
        if(Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateVerifData");
        }

        bool dataUpdated = false;
        // A present server list wins. Local pending entries whose "to" matches any server entry
        // are removed first, and RemoveAt with i-- keeps the index on the next element. Any entry
        // left unmatched means local data differed, so the method returns true. Example: local [a,
        // b] and server [a] leave [b], which gives true, and the list then becomes a copy of [a].
        if (serverData.infos.memberEditLoginInfoRequest != null)
        {
            if(memberCard.verifying_login != null)
            {
                for(int i = 0;i < memberCard.verifying_login.Count;i++)
                {
                    for(int j = 0;j < serverData.infos.memberEditLoginInfoRequest.Length;j++)
                    {
                        if(serverData.infos.memberEditLoginInfoRequest[j].to == memberCard.verifying_login[i].to)
                        {
                            memberCard.verifying_login.RemoveAt(i);
                            i--;
                            break;
                        }
                    }
                }
                if (memberCard.verifying_login.Count > 0)
                {
                    dataUpdated = true;
                }
            }

            memberCard.verifying_login = new List<VerifyingLogin>(serverData.infos.memberEditLoginInfoRequest); ;
        }
        else
        {
            // No server list clears the local one, which counts as a change only if a list was
            // there before.
            if (memberCard.verifying_login != null)
            {
                dataUpdated = true;
            }
            memberCard.verifying_login = null;
        }

        return dataUpdated;
    }

    public bool UpdateStatData(ServerAllInfoData serverData, MemberCard memberCard)
    {
        bool isAnyDataUpdated = true;
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateStatData");
        }
        Member member = memberCard.member;
        // The whole statistics block is gated by one version. Each section present in infos
        // replaces its card data. The version is stored only when at least one section applied,
        // and a version that is not newer returns false.
        if (memberCard.dataVersions == null || IsServerDataVersionNewer(serverData.data_versions.statistics, memberCard.dataVersions.statistics))
        {
            bool dataUpdated = false;
            //累計BPI進步幅度(in life time)
            if (serverData.infos.trainingSuggestionFinishesInLifeTime != null)
            {
                memberCard.training_suggestion_finishes_in_life_time = serverData.infos.trainingSuggestionFinishesInLifeTime;
                dataUpdated = isAnyDataUpdated;
            }
            //近一個月內每天的BPI(in date range)
            if (serverData.infos.bpisInDateRange != null)
            {
                dataUpdated = isAnyDataUpdated;
                // BPI history is rebuilt from scratch, with one ScopeBPIsRecord per scope name
                // found by linear search. Example: day 1 {mvi 50, a 40} and day 2 {mvi 52} give
                // mvi [50, 52] and a [40]. Record order follows the dictionary's enumeration
                // order.
                memberCard.scopeBPIsRecords = new List<ScopeBPIsRecord>();
                foreach (KeyValuePair<DateTime, List<ServerBPIsInDateRange>> element in serverData.infos.bpisInDateRange)
                {
                    for (int i = 0; i < element.Value.Count; i++)
                    {
                        int targetIndex = -1;
                        for (int j = 0; j < memberCard.scopeBPIsRecords.Count; j++)
                        {
                            if (memberCard.scopeBPIsRecords[j].scopeName == element.Value[i].scope)
                            {
                                targetIndex = j;
                            }
                        }
                        if (targetIndex == -1)
                        {
                            memberCard.scopeBPIsRecords.Add(new ScopeBPIsRecord() { scopeName = element.Value[i].scope });
                            targetIndex = memberCard.scopeBPIsRecords.Count - 1;
                        }

                        if (memberCard.scopeBPIsRecords[targetIndex].bpiRecords == null)
                        {
                            memberCard.scopeBPIsRecords[targetIndex].bpiRecords = new List<BPIRecord>();
                        }

                        memberCard.scopeBPIsRecords[targetIndex].bpiRecords.Add(new BPIRecord() { date = element.Key, bpi = element.Value[i].bpi });
                    }
                }
                if (memberCard.scopeBPIsRecords != null)
                {
                    // The member's scope_bpi is emptied and refilled with each scope's last
                    // record, taken through GetBPI at index Count - 1. This is where the server
                    // BPI replaces the values that member replacement kept.
                    if (member.scope_bpi == null)
                    {
                        member.scope_bpi = new List<ScopeBPI>();
                    }
                    else
                    {
                        member.scope_bpi.Clear();
                    }
                    for (int i = 0; i < memberCard.scopeBPIsRecords.Count; i++)
                    {
                        ScopeBPI scopeBPI = member.GetScopeBPI(memberCard.scopeBPIsRecords[i].scopeName);
                        if (scopeBPI != null)
                        {
                            scopeBPI.bpi = memberCard.scopeBPIsRecords[i].GetBPI(memberCard.scopeBPIsRecords[i].bpiRecords.Count - 1);
                        }
                        else
                        {

                            member.scope_bpi.Add(new ScopeBPI() { name = memberCard.scopeBPIsRecords[i].scopeName, bpi = memberCard.scopeBPIsRecords[i].GetBPI(memberCard.scopeBPIsRecords[i].bpiRecords.Count - 1) });
                        }

                    }
                }
            }
            //訓練次數
            if (serverData.infos.trainingsCounts != null)
            {
                dataUpdated = isAnyDataUpdated;
                memberCard.serverTrainingsCounts = serverData.infos.trainingsCounts;
            }
            //遊戲的歷史最佳分數
            if (serverData.infos.topScoresOfGames != null)
            {
                dataUpdated = isAnyDataUpdated;
                // Each matching local game's top_score is reset to the single server value
                // marks.Value. Game names with no local info are skipped.
                for (int i = 0; i < serverData.infos.topScoresOfGames.Length; i++)
                {
                    TrainingGameRecord serverTrainingGameRecord = serverData.infos.topScoresOfGames[i];
                    ServerGameInfo localServerGameInfo = GetServerGameInfoByName(serverTrainingGameRecord.t_name);
                    if (localServerGameInfo != null)
                    {
                        if (localServerGameInfo.top_score == null)
                        {
                            localServerGameInfo.top_score = new List<int>();
                        }
                        else
                        {
                            localServerGameInfo.top_score.Clear();
                        }
                        localServerGameInfo.top_score.Add(serverTrainingGameRecord.marks.Value);
                    }
                }
            }
            //全球指定年齡區間的領域平均 bpi
            if (serverData.infos.globalAvgScopeBpiInAgeRange != null)
            {
                dataUpdated = isAnyDataUpdated;
                // Rows are grouped by age_group into reused or new entries, and each row appends
                // one ScopeBPI. For example, (20-29, mvi, 55) and (20-29, a, 48) make one group
                // holding two scopes.
                List<GlobalAvgScopeBpiInAgeRange> globalAvgScopeBpiInAgeRange = memberCard.global_avg_scope_bpi_in_age_range;
                if (globalAvgScopeBpiInAgeRange != null)
                {
                    globalAvgScopeBpiInAgeRange.Clear();
                }
                else
                {
                    memberCard.global_avg_scope_bpi_in_age_range = globalAvgScopeBpiInAgeRange = new List<GlobalAvgScopeBpiInAgeRange>();
                }
                for (int i = 0; i < serverData.infos.globalAvgScopeBpiInAgeRange.Length; i++)
                {
                    bool createdGAvgScopeBpiInAgeRange = false;
                    GlobalAvgScopeBpiInAgeRange globalAvgScopeBpiInAgeRangeTarget = null;
                    for (int j = 0; j < globalAvgScopeBpiInAgeRange.Count; j++)
                    {
                        if (globalAvgScopeBpiInAgeRange[j].age_group == serverData.infos.globalAvgScopeBpiInAgeRange[i].age_group)
                        {
                            createdGAvgScopeBpiInAgeRange = true;
                            globalAvgScopeBpiInAgeRangeTarget = globalAvgScopeBpiInAgeRange[j];
                        }
                    }
                    if (createdGAvgScopeBpiInAgeRange == false)
                    {
                        globalAvgScopeBpiInAgeRangeTarget = new GlobalAvgScopeBpiInAgeRange() { age_group = serverData.infos.globalAvgScopeBpiInAgeRange[i].age_group, scope_bpi = new List<ScopeBPI>() };
                        globalAvgScopeBpiInAgeRange.Add(globalAvgScopeBpiInAgeRangeTarget);
                    }
                    globalAvgScopeBpiInAgeRangeTarget.scope_bpi.Add(new ScopeBPI() { name = serverData.infos.globalAvgScopeBpiInAgeRange[i].scope, bpi = serverData.infos.globalAvgScopeBpiInAgeRange[i].avg_bpi });
                }
            }
            //會員指定 scope bpi 的 rank (以及target和最大rank)
            if (serverData.infos.memberBPIRanks != null)
            {
                dataUpdated = isAnyDataUpdated;
                ScopeRank temp = null;
                // A fixed seven-slot array in the order mvi, a, e, f, l, m, v. max_rank comes from
                // the first max entry of each scope. A target exists only when the target array is
                // non-null and holds only the first entry's rank.
                memberCard.global_ranks = new ScopeRank[7];
                memberCard.global_ranks[0] = temp = new ScopeRank();
                temp.name = "mvi";
                temp.max_rank = serverData.infos.memberBPIRanks.mvi.max[0].rank.Value;
                if (serverData.infos.memberBPIRanks.mvi.target != null)
                {
                    temp.target = new UserBase() { scope_bpi = new List<ScopeBPI>() { new ScopeBPI() { rank = serverData.infos.memberBPIRanks.mvi.target[0].rank.Value } } };
                }
                memberCard.global_ranks[1] = temp = new ScopeRank();
                temp.name = "a";
                temp.max_rank = serverData.infos.memberBPIRanks.a.max[0].rank.Value;
                if (serverData.infos.memberBPIRanks.a.target != null)
                {
                    temp.target = new UserBase() { scope_bpi = new List<ScopeBPI>() { new ScopeBPI() { rank = serverData.infos.memberBPIRanks.a.target[0].rank.Value } } };
                }
                memberCard.global_ranks[2] = temp = new ScopeRank();
                temp.name = "e";
                temp.max_rank = serverData.infos.memberBPIRanks.e.max[0].rank.Value;
                if (serverData.infos.memberBPIRanks.e.target != null)
                {
                    temp.target = new UserBase() { scope_bpi = new List<ScopeBPI>() { new ScopeBPI() { rank = serverData.infos.memberBPIRanks.e.target[0].rank.Value } } };
                }
                memberCard.global_ranks[3] = temp = new ScopeRank();
                temp.name = "f";
                temp.max_rank = serverData.infos.memberBPIRanks.f.max[0].rank.Value;
                if (serverData.infos.memberBPIRanks.f.target != null)
                {
                    temp.target = new UserBase() { scope_bpi = new List<ScopeBPI>() { new ScopeBPI() { rank = serverData.infos.memberBPIRanks.f.target[0].rank.Value } } };
                }
                memberCard.global_ranks[4] = temp = new ScopeRank();
                temp.name = "l";
                temp.max_rank = serverData.infos.memberBPIRanks.l.max[0].rank.Value;
                if (serverData.infos.memberBPIRanks.l.target != null)
                {
                    temp.target = new UserBase() { scope_bpi = new List<ScopeBPI>() { new ScopeBPI() { rank = serverData.infos.memberBPIRanks.l.target[0].rank.Value } } };
                }
                memberCard.global_ranks[5] = temp = new ScopeRank();
                temp.name = "m";
                temp.max_rank = serverData.infos.memberBPIRanks.m.max[0].rank.Value;
                if (serverData.infos.memberBPIRanks.m.target != null)
                {
                    temp.target = new UserBase() { scope_bpi = new List<ScopeBPI>() { new ScopeBPI() { rank = serverData.infos.memberBPIRanks.m.target[0].rank.Value } } };
                }
                memberCard.global_ranks[6] = temp = new ScopeRank();
                temp.name = "v";
                temp.max_rank = serverData.infos.memberBPIRanks.v.max[0].rank.Value;
                if (serverData.infos.memberBPIRanks.v.target != null)
                {
                    temp.target = new UserBase() { scope_bpi = new List<ScopeBPI>() { new ScopeBPI() { rank = serverData.infos.memberBPIRanks.v.target[0].rank.Value } } };
                }

            }

            if (serverData.infos.todayQuestionnaire != null)
            {
                dataUpdated = isAnyDataUpdated;
                // The card gets its own list copy of the questionnaire array.
                memberCard.todayQuestionnaire = new List<ServerQuestionaire>(serverData.infos.todayQuestionnaire);
            }
            if (serverData.infos.sleepMoodCounts != null)
            {
                dataUpdated = isAnyDataUpdated;
                memberCard.sleepMoodCounts = serverData.infos.sleepMoodCounts;
            }

            if (dataUpdated && memberCard.dataVersions!=null)
            {
                memberCard.dataVersions.statistics = serverData.data_versions.statistics;
            }
            return dataUpdated;
        }
        return false;
    }

    bool CheckTodayQuestionnireDate(ServerAllInfoData serverData, MemberCard memberCard)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::CheckTodayQuestionnireDate");
        }
        if (memberCard.todayQuestionnaire != null && memberCard.todayQuestionnaire.Count > 0)
        {
            // Only the last entry's creation date is checked against the server's "now"; when the
            // dates differ the cached questionnaire is dropped so a new day starts without one. An
            // empty list is left as it is, and a null oncreate_datetime or now would throw on
            // .Value.
            if (memberCard.todayQuestionnaire[memberCard.todayQuestionnaire.Count - 1].oncreate_datetime.Value.Date != serverData.now.Value.Date)
            {
                memberCard.todayQuestionnaire = null;
                // Reported as a change so that ConvertServerDataToLocalData returns true after
                // clearing.
                return true;
            }
        }
        return false;
    }

    bool UpdateTutrialProgressData(ServerAllInfoData serverData, MemberCard memberCard)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateTutrialProgressData");
        }

        // Newer version: each local game found in the server dictionary by t_name takes the server
        // progress, and games missing from it keep theirs. The version is stored only when
        // tutorialProgress is present, yet true is returned either way.
        if (memberCard.dataVersions == null || IsServerDataVersionNewer(serverData.data_versions.tut_progress, memberCard.dataVersions.tut_progress))
        {
            if (serverData.infos.tutorialProgress != null)
            {
                if (memberCard.dataVersions != null)
                    memberCard.dataVersions.tut_progress = serverData.data_versions.tut_progress;

                for (int i = 0; i < memberCard.game_infos.Length; i++)
                {
                    if (serverData.infos.tutorialProgress.ContainsKey(memberCard.game_infos[i].t_name))
                    {
                        memberCard.game_infos[i].tutorial_progress = serverData.infos.tutorialProgress[memberCard.game_infos[i].t_name];
                    }
                }
            }
            return true;
        }
        else if (memberCard.dataVersions.tut_progress == serverData.data_versions.tut_progress)
        {
            bool isUpdated = false;
            for (int i = 0; i < lastNewSaveUploadServerDatas.tutorialProgresses.Count; i++)
            {
                if (memberCard.member.m_id == lastNewSaveUploadServerDatas.tutorialProgresses[i]["m_id"].ToString())
                {
                    foreach (var element in lastNewSaveUploadServerDatas.tutorialProgresses[i])
                    {
                        if (element.Key != "m_id")
                        {
                            ServerGameInfo localServerGameInfo = memberCard.GetServerGameInfoByName(element.Key);
                            // The "as" cast gives null when the queued value is not an int array.
                            localServerGameInfo.tutorial_progress = element.Value as int[];
                        }
                    }
                    isUpdated = true;
                }
            }
            return isUpdated;
        }
        return false;
    }
}
