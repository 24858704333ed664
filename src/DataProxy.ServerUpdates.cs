/*
 * Merges a ServerAllInfoData reply into a MemberCard, then drops the queued upload items the
 * server acknowledged. Each Update method takes one part of serverData.infos. Versioned parts
 * apply only when memberCard.dataVersions is null or IsServerDataVersionNewer reports a newer
 * server version, and each method returns whether it applied something. RemoveNonUploadData reads
 * serverData.datas_response, whose per-category bool arrays line up by index with the lists in the
 * sent NewSaveUploadServerDatas. It removes accepted items from the owning member's card and
 * clears those lists. Lookup helpers find a card by member id, checking the session member before
 * the copies in allLocalData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Patterns;
using PureMVC.Interfaces;
using Newtonsoft.Json;
using Pathfinding.Serialization.JsonFx;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;
using UnityEngine.Purchasing;



public partial class DataProxy : Proxy
{
	/// <summary>
	/// Runs only when dataVersions is null or the server's game_records version is newer, and then
	/// returns true even if neither branch below changes anything; otherwise it returns false and
	/// leaves the card untouched. A full lastTrainingsOfGames list replaces last_trainings, and
	/// only when that list is absent are the just-uploaded records the server accepted merged in.
	/// </summary>
	private bool UpdateGameRecordData(NewSaveUploadServerDatas newSaveUploadServerDatas,ServerAllInfoData serverData, MemberCard memberCard)
    {
		if(Debugger.IsShowLog(Debugger.LogType.Proxy))
		{
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateGameRecordData");
		}

		Member member = memberCard.member;

		//有拿到新的
		if (memberCard.dataVersions == null || IsServerDataVersionNewer(serverData.data_versions.game_records, memberCard.dataVersions.game_records))
		{
			//有拿到最近所有遊戲的訓練資料
			if(serverData.infos.lastTrainingsOfGames != null)
            {
				// The new version is stored only when dataVersions exists; with a null
				// dataVersions every call counts as newer and rebuilds the data.
				if(memberCard.dataVersions != null)
					memberCard.dataVersions.game_records = serverData.data_versions.game_records;

				// Groups the flat server array by t_name, keeping server order inside each list:
				// [a r1, b r2, a r3] gives {a: [r1, r3], b: [r2]}. The previous dictionary is
				// discarded.
				Dictionary<string, List<TrainingGameRecord>> last_trainings = new Dictionary<string, List<TrainingGameRecord>>();
				for(int i=0; i<serverData.infos.lastTrainingsOfGames.Length; i++)
				{
					if (last_trainings.ContainsKey(serverData.infos.lastTrainingsOfGames[i].t_name) == false)
					{
						last_trainings.Add(serverData.infos.lastTrainingsOfGames[i].t_name, new List<TrainingGameRecord>());
					}

					last_trainings[serverData.infos.lastTrainingsOfGames[i].t_name].Add(serverData.infos.lastTrainingsOfGames[i]);
				}
				memberCard.last_trainings = last_trainings;
			}
			// 有拿到今天上傳訓練紀錄的資料，並加到memberCard去(離線天數失效的問題)
			else if(serverData.datas_response != null)
			{
				// Filled from datas_response["gameRecords"]; index i says whether gameRecords[i]
				// of the sent upload was accepted.
				bool[] canGameRecordsUpdate = null;
				// 各個訓練項目是否為遊玩後有效回傳
				if(serverData.datas_response.TryGetValue("gameRecords", out canGameRecordsUpdate))
				{
					// 如果有可更新的記錄
					if(newSaveUploadServerDatas.gameRecords != null && newSaveUploadServerDatas.gameRecords.Count > 0)
					{
						if(memberCard.dataVersions != null)
							memberCard.dataVersions.game_records = serverData.data_versions.game_records;

						//因為可能server傳回來時使用者有更新相同訓練的最新紀錄，所以需要以這個為主
						Dictionary<string, List<TrainingGameRecord>> last_trainings = memberCard.last_trainings;
						// Unlike the full rebuild above, existing entries are kept and the
						// accepted records are added in front of them.
						if(last_trainings == null)
							last_trainings = memberCard.last_trainings = new Dictionary<string, List<TrainingGameRecord>>();
						
						//由後往前新增訓練紀錄
						for(int i=newSaveUploadServerDatas.gameRecords.Count - 1; i >= 0; i--)
						{
							//如果是有效記錄
							if(canGameRecordsUpdate.Length > i && canGameRecordsUpdate[i] == true)
							{
				
							 	if(last_trainings.ContainsKey(newSaveUploadServerDatas.gameRecords[i].t_name) == false)
								{
									last_trainings.Add(newSaveUploadServerDatas.gameRecords[i].t_name, new List<TrainingGameRecord>());
								}

								last_trainings[newSaveUploadServerDatas.gameRecords[i].t_name].Insert(0,newSaveUploadServerDatas.gameRecords[i]);
							}
						}
					}
				}
			}

			return true;
        }
        else
        {
			return false;
        }
    }

	//第一次載入，一定會請求所有遊戲都回傳遊戲等級，所以不需考慮讀取本機端的json存檔。
	private bool UpdateGameLevel(ServerAllInfoData serverData, MemberCard memberCard)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Proxy))
        {
            Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateGameLevel");
        }

        // When IsOTMember() is false, each game's level comes from its latest record from
        // GetLastTrainingGameRecord, with no version check. Otherwise, and only when the
        // game_levels version is newer, the server's gameLevels list wins, then
        // member.default_level, then the latest record. A game with nothing to go on gets
        // ServerUpdateGameLevel(1, 1, null). The result is the OR of the ServerUpdateGameLevel
        // calls.
        bool isUpdated = false;
        if (!memberCard.IsOTMember())
        {
            ServerGameInfo[] game_infos = memberCard.game_infos;
            for (int i = 0; i < game_infos.Length; i++)
            {
                TrainingGameRecord latest_record = GetLastTrainingGameRecord(game_infos[i].t_name);
                if (latest_record != null)
                {
                    // The |= operator never short-circuits, so every game is updated even after
                    // one reports a change.
                    isUpdated |= game_infos[i].ServerUpdateGameLevel(latest_record.end_level, latest_record.unlock_level, latest_record.unlock_factor);
                }
                else
                {
                    isUpdated |= game_infos[i].ServerUpdateGameLevel(1, 1, null);
                }
            }

        }
        else
        {
            //確認是否需要更新
            if (memberCard.dataVersions == null || IsServerDataVersionNewer(serverData.data_versions.game_levels, memberCard.dataVersions.game_levels))
            {
                ServerGameInfo[] game_infos = memberCard.game_infos;

                if (serverData.infos.gameLevels != null)
                {
                    if (memberCard.dataVersions != null)
                        memberCard.dataVersions.game_levels = serverData.data_versions.game_levels;

                    for (int i = 0; i < game_infos.Length; i++)
                    {
                        // The game's pending non-uploaded level is dropped before the server level
                        // is applied to it.
                        game_infos[i].RemoveNonUploadGameLevel();

                        GameLevel game_level = null;
                        // Linear search by t_name; the first match wins, and a game missing from
                        // the server list falls to the level 1 default below.
                        for (int j = 0; j < serverData.infos.gameLevels.Length; j++)
                        {
                            if (serverData.infos.gameLevels[j].t_name == game_infos[i].t_name)
                            {
                                game_level = serverData.infos.gameLevels[j];
                                break;
                            }
                        }

                        if (game_level != null)
                        {
                            isUpdated |= game_infos[i].ServerUpdateGameLevel(game_level.end_level, game_level.unlock_level, game_level.unlock_factor);
                        }
                        else
                        {
                            isUpdated |= game_infos[i].ServerUpdateGameLevel(1, 1, null);
                        }


                    }
                }
                else if (memberCard.member.default_level != null)
                {
                    if (memberCard.dataVersions != null)
                        memberCard.dataVersions.game_levels = serverData.data_versions.game_levels;
                    // The member's default_level is passed to the UpdateGameLevel(int) overload;
                    // this path does not change isUpdated.
                    UpdateGameLevel(memberCard.member.default_level.Value);
                }
                else
                {
                    // With neither server levels nor a default level, the same per-record rule
                    // applies as for members where IsOTMember() is false.
                    for (int i = 0; i < game_infos.Length; i++)
                    {                        TrainingGameRecord latest_record = GetLastTrainingGameRecord(game_infos[i].t_name);
                        if (latest_record != null)
                        {
                            isUpdated |= game_infos[i].ServerUpdateGameLevel(latest_record.end_level, latest_record.unlock_level, latest_record.unlock_factor);
                        }
                        else
                        {
                            isUpdated |= game_infos[i].ServerUpdateGameLevel(1, 1, null);
                        }
                    }
                }

            }
        }

        return isUpdated;
    }

    //把GameLevel的資訊轉存改存到TrainingGameRecord(更新EndLevel的方式)
    private void AddNonUploadGameLevel(TrainingGameRecord trainingGameRecord)
    {
        // Creates a pending level for the record's game, starting at the record's end_level.
        // end_level must have a value, since .Value on an empty int? throws
        // InvalidOperationException, and t_name must resolve through GetServerGameInfoByName.
        ServerGameInfo serverGameInfo = GetServerGameInfoByName(trainingGameRecord.t_name);
        int startLevel = -1;
        GameLevel level = serverGameInfo.GetGameLevel();

        //startLevel的處理，要依照trainingGameRecord.EndLevel
        startLevel = trainingGameRecord.end_level.Value;

        //二連網的處理，開場操作Demo需要亂數得關卡
        if (serverGameInfo.t_name == "a003_conveyorbelt")
        {
            // Only the a003_conveyorbelt game also passes the record's unlock level and factor, so
            // its unlock_level must have a value as well.
            int unlock_level = trainingGameRecord.unlock_level.Value;
            string unlock_factor = trainingGameRecord.unlock_factor;
            serverGameInfo.CreateNonUploadGameLevel(startLevel, unlock_level, unlock_factor);
        }
        else
        {
            serverGameInfo.CreateNonUploadGameLevel(startLevel);
        }


    }



    /// <summary>
    /// Reads playerLevels from serverData.infos. With two or more entries, index 0 is the previous
    /// level and index 1 the current one; with one entry, the previous is taken as level 1 with 0
    /// exp. Writes level and exp into the member and sets gameData.localData.playerLevelResultVO.
    /// Returns true whenever playerLevels is non-null, even if empty; otherwise only when the
    /// member had no exp and was reset.
    /// </summary>
    public bool UpdatePlayerLevel(ServerAllInfoData serverData, MemberCard memberCard)
	{
		if(Debugger.IsShowLog(Debugger.LogType.Proxy))
		{
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdatePlayerLevel");
		}

		//在session開始時存起來
		/*
			針對拿到PlayerLevel的問題，
			先前只有在登入後會抓serverData的playerLevel的資料放到gameData.memberCard.serverTrainingTarget
			但是一旦put過任何東西，可能是登入後、建立測驗資料後，就會完全洗掉gameData中指定的那些東西
			所以就會失效，也不會有重新至server抓取繼續做下去的機會。
		*/

		Member member = memberCard.member;
		if(serverData.infos.playerLevels != null)
		{
			//確認serverData本身所含的playerLevel至少有兩個
			if(serverData.infos.playerLevels.Length > 1)
			{
				// The chosen entry's level and exp must be non-null, since .Value throws on an
				// empty int?.
				member.level = serverData.infos.playerLevels[1].level.Value;
				member.exp = serverData.infos.playerLevels[1].exp.Value;
				//先判斷後端現在給到的是不是已經算出結果，並且是不是截至開始遊戲前為止
				TrainingTarget todayTrainingTarget = GetTodayTrainingTarget();
				// hasUploadTodayExp ends false when there is no training target for today, or when
				// the server result is dated today and today already has three or more questions;
				// then no result is kept.
				bool hasUploadTodayExp = true;
				bool isTodayLevelResult = false;

				// 若今天完成三題則不顯示訓練單元
				if(null == todayTrainingTarget)
				{
					hasUploadTodayExp = false;
				}
				else
				{
					// Compares today's target start_date with the server result's datetime, turned
					// into the same day string by TimeTool.TargetdayString.
					isTodayLevelResult = todayTrainingTarget.start_date == TimeTool.TargetdayString(serverData.infos.playerLevels[1].datetime.Value);
					if(true == isTodayLevelResult && GetTodayQuestionCount() >= 3)
						hasUploadTodayExp = false;
				}

				//如果無法順利篩選、解析的話，則不顯示升級效果。
				if(!hasUploadTodayExp)
				{
					gameData.localData.playerLevelResultVO = null;
				}
				//系統算出的結果正好為今天算的，而且還能在開始遊玩前抓到同一個訓練單位的排名資訊
				else if(isTodayLevelResult)
				{
					// Previous level 4 and current level 6 give addLevel 2, and GetPercentage(6,
					// previous exp, new exp, 2) supplies the stored percentage.
					int addLevel = member.level - serverData.infos.playerLevels[0].level.Value;
					float percentage = PlayerLevelCalculater.GetPercentage
					(
						member.level,
						serverData.infos.playerLevels[0].exp.Value,
						member.exp.Value,
						addLevel
					);

					gameData.localData.playerLevelResultVO = new PlayerLevelResultVO();
					gameData.localData.playerLevelResultVO.addedLevel = addLevel;
					gameData.localData.playerLevelResultVO.newExp = member.exp.Value;
					gameData.localData.playerLevelResultVO.precentage = percentage;
				}
				else
				{
					// For a result dated another day, the values are built from the last training
					// record instead.
					GenPlayerLevelResultWithLastTrainingRecord();
				}
			}
			//只有一個的時候會拿最初的等級和系統算出來的等級相減，所以前一個等級一定是該會員帳號初始的等級1
			else if(serverData.infos.playerLevels.Length > 0)
			{
				member.level = serverData.infos.playerLevels[0].level.Value;
				member.exp = serverData.infos.playerLevels[0].exp.Value;
				//先判斷後端現在給到的是不是已經算出結果，並且是不是截至開始遊戲前為止
				TrainingTarget todayTrainingTarget = GetTodayTrainingTarget();
				bool hasUploadTodayExp = true;
				bool isTodayLevelResult = false;

				//若今天完成三題則不顯示訓練單元
				if(null == todayTrainingTarget)
				{
					hasUploadTodayExp = false;
				}
				else
				{
					isTodayLevelResult = todayTrainingTarget.start_date == TimeTool.TargetdayString(serverData.infos.playerLevels[0].datetime.Value);
					if(true == isTodayLevelResult && GetTodayQuestionCount() >= 3)
						hasUploadTodayExp = false;
				}

				//如果無法順利篩選、解析的話，則不顯示升級效果。
				if(!hasUploadTodayExp)
				{
					gameData.localData.playerLevelResultVO = null;
				}
				//系統算出的結果正好為今天算的，而且還能在開始遊玩前抓到同一個訓練單位的排名資訊
				else if(isTodayLevelResult)
				{
					// With a single entry the start is level 1 with 0 exp, so level 3 gives
					// addLevel 2 and GetPercentage(3, 0, exp, 2).
					int addLevel = member.level - 1;
					float percentage = PlayerLevelCalculater.GetPercentage
					(
						member.level,
						0,
						member.exp.Value,
						addLevel
					);

					gameData.localData.playerLevelResultVO = new PlayerLevelResultVO();
					gameData.localData.playerLevelResultVO.addedLevel = addLevel;
					gameData.localData.playerLevelResultVO.newExp = member.exp.Value;
					gameData.localData.playerLevelResultVO.precentage = percentage;
				}
				else
				{
					GenPlayerLevelResultWithLastTrainingRecord();
				}
			}
			//後端沒有等級資訊時則LV:1.EXP:0
			else
			{
				// An empty array resets the member to level 1 with 0 exp and leaves
				// playerLevelResultVO as it was.
				member.level = 1;
				member.exp = 0;
			}

			return true;
		}
		else
		{
			// Without server levels, existing values are kept; only a member whose exp was never
			// set is initialised.
			if(!member.exp.HasValue)
			{
				//LV:1.EXP:0
				member.level = 1;
				member.exp = 0;
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Deduplicates serverData.infos.trainingTargets by start_date, keeping the first occurrence,
	/// sorts them descending by GetStartAndEndTime(), and writes them back into serverData before
	/// copying them to memberCard.serverTrainingTarget. The first copied target with exactly four
	/// progresses and no mtt_id is moved to nonUploadTrainingTarget. Returns true only when the
	/// server sent trainingTargets.
	/// </summary>
	public bool UpdateTrainingTarget(ServerAllInfoData serverData, MemberCard memberCard)
	{
		if(Debugger.IsShowLog(Debugger.LogType.Proxy))
		{
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateTrainingTarget");
		}

		if(serverData.infos.trainingTargets != null)
		{
			//以防例如只遊辦一天就離開訓練的玩家的SinceLastData資料裡卻出現最初的那筆訓練資料
            List<TrainingTarget> trainingTargetVOs = new List<TrainingTarget>();
			// A quadratic check against the targets already kept: start dates [D1, D2, D1] keep
			// the first D1 and D2.
			for(int i=0; i<serverData.infos.trainingTargets.Length; i++)
			{
				bool isAdded = false;
				for(int j=0; j<trainingTargetVOs.Count; j++)
				{
					if(trainingTargetVOs[j].start_date == serverData.infos.trainingTargets[i].start_date)
                    {
						isAdded = true;
						break;
					}
				}

				if(!isAdded)
                {
					trainingTargetVOs.Add(serverData.infos.trainingTargets[i]);
				}
			}
            // Comparing b to a gives descending order.
            trainingTargetVOs.Sort((TrainingTarget a, TrainingTarget b)=>
            {
                return b.GetStartAndEndTime().CompareTo(a.GetStartAndEndTime());
			});
            // serverData is changed in place, so TryAddTodayTrainingTarget below and any later
            // reader see the deduplicated, sorted array.
            serverData.infos.trainingTargets = trainingTargetVOs.ToArray();

			// A new list, so the RemoveAt below changes the card's list and not the array.
			memberCard.serverTrainingTarget = new List<TrainingTarget>(serverData.infos.trainingTargets);
			
			for(int i=0; i<memberCard.serverTrainingTarget.Count; i++)
			{
				// The break after RemoveAt stops at the first match, so the indices that shift
				// after removal are never visited.
				if(memberCard.serverTrainingTarget[i].progresses != null && memberCard.serverTrainingTarget[i].progresses.Count == 4 && !memberCard.serverTrainingTarget[i].mtt_id.HasValue)
				{
					if(memberCard.nonUploadTrainingTarget == null)
                    {
						memberCard.nonUploadTrainingTarget = new List<TrainingTarget>();
                    }

					memberCard.nonUploadTrainingTarget.Add(memberCard.serverTrainingTarget[i]);
					memberCard.serverTrainingTarget.RemoveAt(i);
					break;
				}
			}

			// Receives the sorted array, which still contains the target just moved to
			// nonUploadTrainingTarget.
			TryAddTodayTrainingTarget(serverData.infos.trainingTargets);
			
			return true;
		}
		else
		{
			return false;
		}
	}

	public bool UpdateSettingData(ServerAllInfoData serverData, MemberCard memberCard)
    {

        // isUpdated is never changed, so each isChanged |= isUpdated below simply sets isChanged
        // to true.
        bool isUpdated = true;


		if(Debugger.IsShowLog(Debugger.LogType.Proxy))
		{
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateSettingData");
		}
		
		// When dataVersions is null or the settings version is newer, a non-null notiSetting or
		// favoriteGames replaces the card's values. isChanged, which is also the return value, is
		// true only if one of them was present, and only then is the version stored, provided
		// dataVersions exists.
		if (memberCard.dataVersions == null || IsServerDataVersionNewer(serverData.data_versions.settings, memberCard.dataVersions.settings))
		{
			bool isChanged = false;
			if(serverData.infos.notiSetting != null)
			{
				memberCard.notification_setting = serverData.infos.notiSetting;
				isChanged |= isUpdated;
			}

			if (serverData.infos.favoriteGames != null)
			{
				for(int i=0; i<memberCard.game_infos.Length; i++)
				{
					if(serverData.infos.favoriteGames.ContainsKey(memberCard.game_infos[i].t_name))
					{
						// Games absent from the server dictionary are set to not favourite, so the
						// dictionary acts as the full list.
						memberCard.game_infos[i].is_favorite = serverData.infos.favoriteGames[memberCard.game_infos[i].t_name];
					}
					else
					{
						memberCard.game_infos[i].is_favorite = false;
					}
				}
				isChanged |= isUpdated;
			}

			if(isChanged)
			{
				if(memberCard.dataVersions != null)
					memberCard.dataVersions.settings = serverData.data_versions.settings;
			}

			return isChanged;
		}
		else
		{
			//有拿到本機資料
			if(memberCard.dataVersions.settings == serverData.data_versions.settings)
			{
				// This branch is reached only with non-null dataVersions. Equal versions mean the
				// pending favourites in lastNewSaveUploadServerDatas are applied again to this
				// member; an older server version returns false.
				bool isChanged = false;
				// Each entry is a dictionary holding an "m_id" key plus game names mapped to a
				// favourite value.
				for (int i = 0 ; i < lastNewSaveUploadServerDatas.favoriteGames.Count ; i++)
				{
					if (memberCard.member.m_id == lastNewSaveUploadServerDatas.favoriteGames[i]["m_id"].ToString())
					{
						foreach (KeyValuePair<string, object> kvp in lastNewSaveUploadServerDatas.favoriteGames[i])
						{
							// The game is looked up before the m_id check; only game keys use it,
							// and each must name a known game.
							ServerGameInfo serverGameInfo = memberCard.GetServerGameInfoByName(kvp.Key);

							if (kvp.Key != "m_id")
							{

								// Compared as text: 1, as an int or a string, gives true, while 0,
								// or a bool true (which prints as True), gives false.
								if (kvp.Value.ToString() == "1")
								{
									serverGameInfo.is_favorite = true;
								}
								else
								{
									serverGameInfo.is_favorite = false;
								}
								isChanged = true;
							}
						}
					}
				}
				return isChanged;
			}

			return false;
		}
    }

	public bool RemoveNonUploadData
    (
		NewSaveUploadServerDatas uploadServerDatas,
		ServerAllInfoData serverData,
		bool isNeedToUpdateToMember = false
	)
    {
		if(Debugger.IsShowLog(Debugger.LogType.Proxy))
		{
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::RemoveNonUploadData");
		}

		//分辨哪些list\資料當中是需要清空的，哪些是需要保留的
		if(serverData.datas_response != null)
        {
			// Every key present in datas_response marks its category as answered; the TryGetValue
			// calls below matter only for their out arrays. Returns true when any of gameRecords,
			// trainingTargets, questionnaires, tutorialProgresses, favoriteGames, loginRecords or
			// gameLevels was answered. errorLogs and iapUpdate alone give false, and a null
			// datas_response returns false at once.
			bool[] canGameRecordsDelete = null;
			bool[] canTrainingTargetsDelete = null;
			bool[] canQuestionnairesDelete = null;
			bool[] canTutorialProgressesDelete = null;
			bool[] canFavoriteGamesDelete = null;
			bool[] canLoginRecordsDelete = null;
    		bool[] canErrorLogsDelete = null;
			bool[] canIAPUpdateDelete = null;
			bool[] canGameLevelDelete = null;
			
			//由於這邊的刪除待審資料的操作，不需要考慮超出原本的member範圍，所以會對非同會員的資料用逐章搜尋的方式刪除。
			if(serverData.datas_response.TryGetValue("gameRecords", out canGameRecordsDelete))
			{

			}
			
			if(serverData.datas_response.TryGetValue("trainingTargets", out canTrainingTargetsDelete))
			{

			}

			if(serverData.datas_response.TryGetValue("questionnaires", out canQuestionnairesDelete))
			{

			}

			if(serverData.datas_response.TryGetValue("tutorialProgresses", out canTutorialProgressesDelete))
			{

			}

			if(serverData.datas_response.TryGetValue("favoriteGames", out canFavoriteGamesDelete))
			{

			}

			if(serverData.datas_response.TryGetValue("loginRecords", out canLoginRecordsDelete))
			{

			}

			if(serverData.datas_response.TryGetValue("errorLogs", out canErrorLogsDelete))
			{

			}

			if(serverData.datas_response.TryGetValue("iapUpdate", out canIAPUpdateDelete))
			{

			}

			if(serverData.datas_response.TryGetValue("gameLevels", out canGameLevelDelete))
			{

			}

			//是否為遊戲紀錄
			if(canGameRecordsDelete != null)
			{
				if(uploadServerDatas.gameRecords != null)
				{
					//不應該成立的情況：遊戲記錄的上傳記錄長度和可刪除清單有所出入的狀況。
					if(canGameRecordsDelete.Length == uploadServerDatas.gameRecords.Count)
					{
						// Flags line up by index with the sent records; on a length mismatch
						// nothing is removed and the list is kept after an error log.
						for(int i=0; i<uploadServerDatas.gameRecords.Count; i++)
						{
							if(canGameRecordsDelete[i])
							{
								// The m_id must belong to the session member or to an entry of
								// allLocalData for the lookup to return a card.
								MemberCard mc = GetMemberCardFromAllLocalDataUsingMID(uploadServerDatas.gameRecords[i].m_id);

								mc.RemoveGameRecord(uploadServerDatas.gameRecords[i].t_name, uploadServerDatas.gameRecords[i].start_datetime.Value);
							}
						}
						// The whole list is cleared, including records whose flag was false.
						uploadServerDatas.gameRecords.Clear();
					}
					else
					{
						Debug.LogError("canGameRecordsDelete.Length != lastNewSaveUploadServerDatas.gameRecords.Count");
					}
				}
				else
				{	
					Debug.LogError("gameRecords is null");
				}
			}

			//是否為訓練目標
			if(canTrainingTargetsDelete != null)
			{
				if(uploadServerDatas.trainingTargets != null)
				{
					//不應該成立的情況：訓練目標上傳記錄長度和可刪除清單有所出入的狀況。
					if(canTrainingTargetsDelete.Length == uploadServerDatas.trainingTargets.Count)
					{
						for(int i=0; i<uploadServerDatas.trainingTargets.Count; i++)
						{
							if(canTrainingTargetsDelete[i])
							{
								MemberCard mc = GetMemberCardFromAllLocalDataUsingMID(uploadServerDatas.trainingTargets[i].m_id);

								mc.RemoveTrainingTarget(uploadServerDatas.trainingTargets[i].GetStartAndEndTime());
							}
						}
						uploadServerDatas.trainingTargets.Clear();
					}
					else
					{
						Debug.LogError("canTrainingTargetsDelete.Length != lastNewSaveUploadServerDatas.trainingTargets.Count");
					}
				}
				else
				{
					Debug.LogError("trainingTargets is null");
				}
			}

			//是否為問卷
			if(canQuestionnairesDelete != null)
			{
				if(uploadServerDatas.questionnaires != null)
				{
					// The flag values are not read here: every listed questionnaire clears all
					// questionnaires of its member, once per entry.
					for(int i=0; i<uploadServerDatas.questionnaires.Count; i++)
					{
						MemberCard mc = GetMemberCardFromAllLocalDataUsingMID(uploadServerDatas.questionnaires[i].m_id);

						mc.RemoveAllQuestionnaires();
					}
					uploadServerDatas.questionnaires.Clear();
				}
				else
				{
					Debug.LogError("questionnaires is null");
				}
			}

			//是否為教學進度
			if(canTutorialProgressesDelete != null)
			{
				if(uploadServerDatas.tutorialProgresses != null)
				{
					// Flags are ignored; the list and every tutorial progress on all local cards
					// and on the session card are cleared.
					uploadServerDatas.tutorialProgresses.Clear();

					{
						//因為目前只有作答過的會有任何教學紀錄，所以先直接刪除所有的，避免讀取localData中的資料
						if(allLocalData != null)
						{
							//直接刪除已知儲存在localData中的所有教學進度(如果已有儲存在localData的)
							for(int i=0; i<allLocalData.Count; i++)
							{
								allLocalData[i].currentMember.RemoveAllTutorialProgress();
							}
						}
						//直接刪除目前session中指定的會員儲存的教學進度
						GetMemberCard().RemoveAllTutorialProgress();
					}
				}
				else
				{
					Debug.LogError("tutorialProgresses is null");
				}
			}
			
			//是否為我的最愛會員類型
			if(canFavoriteGamesDelete != null)
			{
				if(uploadServerDatas.favoriteGames != null)
				{
					// As with tutorial progress, the flags are ignored and all favourites on every
					// local card and on the session card are removed.
					uploadServerDatas.favoriteGames.Clear();
					//因為目前無法想像作答我的最愛後，同時間discommit少少的我的最愛之後還會作答，所以先直接刪除所有的。
					//直接刪除已知儲存在localData中的所有我的最愛(如果已有儲存在localData的)
					if(allLocalData != null)
					{
						for(int i=0; i<allLocalData.Count; i++)
						{
							allLocalData[i].currentMember.RemoveAllFavorite();
						}
					}
					//直接刪除目前session中指定的會員儲存的我的最愛
					GetMemberCard().RemoveAllFavorite();
				}
				else
				{
					Debug.LogError("favoriteGames is null");
				}
			}

			//是否為登入紀錄
			if(canLoginRecordsDelete != null)
			{
				if(uploadServerDatas.loginRecords != null)
				{
					// Same index-matched rule as for game records, with login records removed by
					// datetime.
					if(canLoginRecordsDelete.Length == uploadServerDatas.loginRecords.Count)
					{
						for(int i=0; i<uploadServerDatas.loginRecords.Count; i++)
						{
							if(canLoginRecordsDelete[i])
							{
								MemberCard mc = GetMemberCardFromAllLocalDataUsingMID(uploadServerDatas.loginRecords[i].m_id);

								mc.RemoveLoginRecord(uploadServerDatas.loginRecords[i].datetime);
							}
						}
						uploadServerDatas.loginRecords.Clear();
					}
					else
					{
						Debug.LogError("canLoginRecordsDelete.Length != lastNewSaveUploadServerDatas.loginRecords.Count");
					}
				}
				else
				{
					Debug.LogError("loginRecords is null");
				}
			}

			if(canIAPUpdateDelete != null)
			{
				if(uploadServerDatas.iapUpdate != null)
				{
					if(canIAPUpdateDelete.Length == uploadServerDatas.iapUpdate.Count)
					{
						for(int i=0; i<uploadServerDatas.iapUpdate.Count; i++)
						{
							if(canIAPUpdateDelete[i])
							{
								MemberCard mc = GetMemberCardFromAllLocalDataUsingMID(uploadServerDatas.iapUpdate[i].m_id);

								// IAP entries are removed from the card by their receipt.
								mc.RemoveIAPData(uploadServerDatas.iapUpdate[i].receipt);
									
							}
						}
						uploadServerDatas.iapUpdate.Clear();
					}
					else
					{
						Debug.LogError("canIAPDataDelete.Length != lastNewSaveUploadServerDatas.iapUpdate.Count");
					}
				}
				else
				{
					Debug.LogError("iapUpdate is null");
				}
			}

			if(canGameLevelDelete != null)
			{
				if(uploadServerDatas.gameLevels != null)
				{
					if(uploadServerDatas.gameLevels.Count == canGameLevelDelete.Length)
					{
						// Game levels are removed by t_name; the loop runs over the flags, which
						// equal the list in length here.
						for(int i=0; i<canGameLevelDelete.Length; i++)
						{
							if(canGameLevelDelete[i])
							{
								MemberCard memberCard = GetMemberCardFromAllLocalDataUsingMID(uploadServerDatas.gameLevels[i].m_id);

								memberCard.RemoveGameLevel(uploadServerDatas.gameLevels[i].t_name);
							}
						}
						uploadServerDatas.gameLevels.Clear();
					}
					else
					{
						Debug.LogError("canGameLevelDelete.Length != lastNewSaveUploadServerDatas.gameLevels.Count");
					}
				}
				else
				{
					Debug.LogError("gameLevels is null");
				}
			}

			//是否為錯誤回報
			if(canErrorLogsDelete != null)
			{
				// An answered errorLogs key only triggers SaveLogFile; the upload lists are left
				// as they are.
				SaveLogFile();
			}

			//回傳成功有刪除一個以上的待審資料
			return canGameRecordsDelete != null || (canTrainingTargetsDelete != null || (canQuestionnairesDelete != null || (canTutorialProgressesDelete != null || (canFavoriteGamesDelete != null || (canLoginRecordsDelete != null || canGameLevelDelete != null)))));
		}
		else
		{
			//沒有刪除資料則收工。
			return false;
		}
	}

	//依照傳進來的member id回傳該名成員的memberCard
	private MemberCard GetMemberCardFromAllLocalDataUsingMID(string mid)
	{
		//檢查是否為目前操作者
		if(gameData != null && GetMember().m_id.Equals(mid))
		{
			// The session member's card from GetMemberCard() is returned before the copies in
			// allLocalData are searched.
			return GetMemberCard();
		}
		
		// Throws NullReferenceException when no entry of allLocalData has this m_id, because the
		// search then returns null.
		return GetLocalDataFromAllLocalDataUsingMID(mid).currentMember;
	}

	//依照傳進來的member id回傳該名成員的localData
	private LocalData GetLocalDataFromAllLocalDataUsingMID(string mid)
	{
		// Linear search returning the first LocalData whose member m_id matches; returns null when
		// allLocalData is null or nothing matches.
		if(allLocalData != null)
		{
			for(int i=0; i<allLocalData.Count; i++)
			{
				if(allLocalData[i].currentMember.member.m_id.Equals(mid))
				{
					return allLocalData[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The same search, keyed by the card's GetLocalId() instead of the member id.
	/// </summary>
	private LocalData GetLocalDataFromAllLocalData(string localId)
	{
		if(allLocalData != null)
		{
			for(int i=0; i<allLocalData.Count; i++)
			{
				if(allLocalData[i].currentMember.GetLocalId().Equals(localId))
				{
					return allLocalData[i];
				}
			}
		}
		return null;
	}


	//告訴MemberCard哪個待審檔案已被刪除，不須留著await
	private void RemoveMemberCardNonUploadData(MemberCard currentMember,
		bool canGameRecordsDelete,
		bool canTrainingTargetsDelete,
		bool canQuestionnairesDelete,
		bool canTutorialProgressesDelete,
		bool canFavoriteGamesDelete,
		bool canLoginRecordsDelete,
		bool canIAPDataDelete,
		bool isNeedToUpdateToMember)
	{
		// Sets each pending collection whose flag is true to null on the given card; pending
		// favourites are cleared only when this card's member has the same m_id as GetMember().
		bool isLogincedMember = currentMember.member.m_id == GetMember().m_id;

		if(canGameRecordsDelete)
		{
			currentMember.non_upload_trainings = null;
		}

		if(canTrainingTargetsDelete)
		{
			currentMember.nonUploadTrainingTarget = null;
		}

		if(canQuestionnairesDelete)
		{
			currentMember.non_upload_questionnaire_records = null;
		}

		ServerGameInfo[] gameInfos = currentMember.game_infos;
		if(gameInfos != null)
		{
			// Game infos are walked only when a per-game flag is set.
			if(canTutorialProgressesDelete ||
				canFavoriteGamesDelete)
			{
				for(int j=0; j<gameInfos.Length; j++)
				{
					if(canTutorialProgressesDelete)
					{
						gameInfos[j].nonUploadTutorialProgress = null;
					}

					if(canFavoriteGamesDelete && isLogincedMember)
					{
						gameInfos[j].nonUploadIsFavorite = null;
					}
				}
			}
		}

		if(canLoginRecordsDelete)
		{
			currentMember.nonUploadloginRecords = null;
		}

		if(canIAPDataDelete)
		{
			currentMember.transactionReceipt = null;
		}
		
	}

}
