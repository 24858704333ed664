/*
 * Holds the player's game state for a PureMVC application and answers the rest of the program's
 * questions about it, reading almost everything through gameData.localData.currentMember, so the
 * current member card must be set before most getters are called. Date-sensitive queries go
 * through GetTodayDateTime, which prefers the last server access time and falls back to the local
 * training clock. Today's training target is resolved by ReadyTodaySchedule in a fixed order
 * (cached target, server list, non-upload list, newly generated) and then cached in
 * gameData.todayTrainingTarget for the other training getters. Writes such as questionnaire
 * answers and level changes go into the card's non-upload lists, and some of them are persisted
 * through SaveLocalData.
 */
using UnityEngine;
using System.Collections.Generic;
using PureMVC.Patterns;
using PureMVC.Interfaces;
using System;

public partial class DataProxy : Proxy, IProxy
{
	/// <summary>
	/// The new modifier hides the NAME constant inherited from Proxy; this value is passed to the
	/// base constructor and is the name this proxy is registered and retrieved under.
	/// </summary>
	public new const string NAME = "DataProxy";
	public GameData gameData;
	
	bool isRequestingPhotos = false;

	public bool isInGame = false;
	bool isRecordReadyUploading = false;
	public bool hasEnterTrainingPage = false;
	public PublicEnum.EnterTrainingPageMode enterTrainingPageMode = PublicEnum.EnterTrainingPageMode.不顯示進入訓練的過場;
	Action onRequestingPhotosCallback;
	Action<bool> onRecordReadyUploadComplete;
	public bool needToVersionCheck = true;
	public bool hadGameRecordUpload;
	/// <summary>
	/// Created eagerly so the field starts as an empty instance rather than null.
	/// </summary>
	NewSaveUploadServerDatas lastNewSaveUploadServerDatas = new NewSaveUploadServerDatas();

	/// <summary>
	/// Nothing is loaded here, so gameData must be assigned before any member-based getter runs.
	/// </summary>
	public DataProxy() : base(NAME)
	{
	}

	/// <summary>
	/// True when the day has changed since the game was entered. Once a game record has been
	/// uploaded and a server enter time exists, it compares the calendar dates of the last server
	/// access and the server enter time, giving false if there is no server access time. Otherwise
	/// it compares the local enter date with the training clock: entered at 23:50 and checked at
	/// 00:05 the next day, the dates differ and the result is true.
	/// </summary>
	public bool isGameDailyUpdateToApp
	{
		get
		{
			if (hadGameRecordUpload && GetEnterGameVO().enterGameServerTime != null)
				return lastServerAccessTime != null && (lastServerAccessTime.Value.Date != GetEnterGameVO().enterGameServerTime.Value.Date);
			else
				return GetEnterGameVO().enterGameLocalTime.Date != TimeTool.CurrentTimeInTraining.Date;
		}
	}

	public DateTime? lastServerAccessTime
	{
		get
		{
			return gameData.localData.lastServerAccessTime;
		}
		set
		{
			gameData.localData.lastServerAccessTime = value;
		}
	}

	/// <summary>
	/// Always derived from the training clock and never null despite the nullable type, which is
	/// why GetTodayDateTime can take .Value without a check.
	/// </summary>
	public DateTime? lastLocalAccessTime
	{
		get
		{
			return TimeTool.CurrentTimeInTraining;
		}
	}

	float _soundSFXVolume;
	/// <summary>
	/// The getter only returns the cached field. The setter writes the value to the PlayerPrefs key
	/// "soundSFX" and pushes it to SoundManager, so assign through the property rather than the
	/// backing field to keep all three in step.
	/// </summary>
	public float soundSFXVolume
	{
		get
		{
			return _soundSFXVolume;
		}
		set
		{
			_soundSFXVolume = value;
			PlayerPrefs.SetFloat("soundSFX", _soundSFXVolume);
			SoundManager.instance.SetSoundSFX(_soundSFXVolume);
		}
	}

	/// <summary>
	/// OT members count as premium regardless of any expiry. Other members need a member card, a
	/// member and a non-null premium_expiry later than TimeTool.CurrentTime; the ?? fallback is
	/// never reached because null was already excluded.
	/// </summary>
	public bool IsInPremiumExpiry
	{
		get
		{
			if (IsOTMember)
			{
				return true;
			}
			else if ((GetMemberCard() != null) && (GetMember() != null) && 
				GetMember().premium_expiry != null && (GetMember().premium_expiry ?? DateTime.Now) > TimeTool.CurrentTime)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// This and the following membership checks call GetMemberCard with no null check, so they
	/// throw NullReferenceException when no current member card is set.
	/// </summary>
	public bool IsOTStaff
	{
		get
		{
			return GetMemberCard().IsOTStaff();
		}
	}

	public bool IsOTMember
	{
		get
		{
			return GetMemberCard().IsOTMember();
		}
	}

    public bool IsDemo
    {
        get
        {
            // A null is_demo counts as not demo.
            return GetMemberCard().member.is_demo != null && (GetMemberCard().member.is_demo ?? false);
        }
    }


    #region 公用方法
    /// <summary>
    /// Any one of email, mobile number or fbid being non-empty is enough.
    /// </summary>
    public bool HaveLinkedAccont()
	{
		return (!string.IsNullOrEmpty(GetMember().email) || !string.IsNullOrEmpty(GetMember().phone_mobile) || !string.IsNullOrEmpty(GetMember().fbid));

	}

	public bool HaveLinkedEmailAndMobile()
	{
		// Requires only one of the two, not both, and ignores fbid.
		return (!string.IsNullOrEmpty(GetMember().email) || !string.IsNullOrEmpty(GetMember().phone_mobile));
	}

	public bool HaveBeenProUser()
	{
		// True for a member who has an expiry date recorded but is not currently premium; because
		// IsInPremiumExpiry is true for every OT member, OT members never return true here.
		return GetMember().premium_expiry != null && !this.IsInPremiumExpiry;
	}

	public bool HaveReadProExpriedPopUp()
	{
		return gameData.localData.hasReadProExpriedPopUp;
	}

	#endregion

	#region 會員資料
	// login data
	bool isOldSaveLoaded = false;
	bool isOldSaveUploaded = false;
	bool isAllLocalDataLoaded = false;
	bool isSaveChecked = false;
	bool isVersionChecked = false;
	bool isLogoAnimationEnd = false;

	// old save
	public OldGameData oldGameData;

	string serverAppVersionResponse;
	string afer50lineLog;
	List<LocalData> allLocalData;
	int saveCount = 0;
	Action nextPageAction;
	Action onLoginToMainPageBeforeCloseLoadingPage;
	Action onLoginToMainPageAfterCloseLoadingPage;
	List<Action> nextLoginSuccessAction;  // 等待登入成功的方法
	LoginDataVO oldSaveLoginData;  // 等待登入成功的時候, 給舊存檔使用的登入資料
	string oldSaveFBId;

	/// <summary>
	/// Nearly every method in this class reaches member data through these two getters.
	/// </summary>
	public Member GetMember()
	{
		return GetMemberCard().member;
	}

	public MemberCard GetMemberCard()
	{
		return gameData.localData.currentMember;
	}

	/// <summary>
	/// 當前這個使用者的今天日期, 有server時間就用server時間, 沒有就用本機的訓練時間
	/// </summary>
	public DateTime GetTodayDateTime()
	{
		// Returns the full timestamp, not midnight; callers that need a calendar day take .Date
		// themselves.
		DateTime nowDate;
		if (lastServerAccessTime != null)
		{
			// 正常online方法 判斷日期
			nowDate = lastServerAccessTime.Value;
		}
		else
		{
			nowDate = lastLocalAccessTime.Value;
		}
		return nowDate;
	}

	#endregion

	#region 會員基本數據
	public void UpdateMember(Member member)
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateMember");

		// Copies the fields one by one into the existing Member instance instead of replacing it,
		// so anything holding that instance sees the new values. level, exp, default_level and
		// is_demo are not copied and keep their local values.
		Member currentMember = GetMember();
		currentMember.m_id = member.m_id;
		currentMember.member_code = member.member_code;
		currentMember.name_chinese= member.name_chinese;
		currentMember.name_english= member.name_english;
		currentMember.gender = member.gender;
		currentMember.el_id = member.el_id;
		currentMember.birthdate = member.birthdate;
		currentMember.age = member.age;
		currentMember.phone = member.phone;
		currentMember.phone_mobile = member.phone_mobile;
		currentMember.phone_home = member.phone_home;
		currentMember.email = member.email;
		currentMember.district = member.district;
		currentMember.address = member.address;
		currentMember.agreed = member.agreed;
		currentMember.agreed_previous = member.agreed_previous;
		currentMember.remarks = member.remarks;
		currentMember.is_native_cantonese = member.is_native_cantonese;
		currentMember.oncreate_datetime = member.oncreate_datetime;
		currentMember.lastupdate_datetime = member.lastupdate_datetime;
		currentMember.lastdeactivate_datetime = member.lastdeactivate_datetime;
		currentMember.active = member.active;
		currentMember.password = member.password;
		currentMember.name_display = member.name_display;
		currentMember.fbid = member.fbid;
		currentMember.lastlogin_datetime = member.lastlogin_datetime;
		currentMember.firstname = member.firstname;
		currentMember.lastname = member.lastname;
		currentMember.premium_expiry = member.premium_expiry;
		currentMember.unit_id = member.unit_id;
	}

	public void AddEmail(string email)
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::AddEmail");

		GetMember().email = email;
	}

	public void AddPhone(string phone)
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::AddPhone");

		GetMember().phone_mobile = phone;
	}

	public void SetOTMemberDisplayName(EditProfileVO editProfileVO)
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::SetOTMemberDisplayName");

		// Last name comes first with no separator. If both parts are null or empty the
		// concatenation is an empty string and the display name is left as it was.
		string stringEditVO = editProfileVO.lastname + editProfileVO.firstname;

		// 如果姓名不是空值 | 不然會空白 
		if (!string.IsNullOrEmpty(stringEditVO))
		{
			GetMember().name_display = stringEditVO;
		}
	}

	/// <summary>
	/// 更改現有的資料
	/// </summary>
	/// <param name="editProfileVO">Edit profile vo.</param>
	public void SetEditProfileVO(EditProfileVO editProfileVO)
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::SetEditProfileVO");

		// Only non-empty strings and non-null values overwrite, so a blank form field cannot clear
		// existing data; the change is saved locally right away through SaveLocalData.
		Member member = GetMember();
		if (!string.IsNullOrEmpty(editProfileVO.lastname))
		{
			member.lastname = editProfileVO.lastname;
		}
		if (!string.IsNullOrEmpty(editProfileVO.firstname))
		{
			member.firstname = editProfileVO.firstname;
		}
		if (editProfileVO.birthdate != null)
		{
			member.birthdate = editProfileVO.birthdate;
		}
		if (!string.IsNullOrEmpty(editProfileVO.gender))
		{
			member.gender = editProfileVO.gender;
		}
		if (editProfileVO.el_id != null)
		{
			member.el_id = editProfileVO.el_id;
		}

		SaveLocalData();
	}

	int GetPlayerLevel()
	{
		return GetMember().level;
	}

	int GetPlayerExp()
	{
		// exp is nullable; .Value throws InvalidOperationException if no experience value has been
		// set.
		return GetMember().exp.Value;
	}

	public EditProfileVO GetEditProfileVO()
	{
		Member member = GetMember();
		// Returns a detached snapshot of five fields; editing it changes nothing until it is
		// passed back to SetEditProfileVO.
		return new EditProfileVO
		{
			firstname = member.firstname,
			lastname = member.lastname,
			gender = member.gender,
			el_id = member.el_id,
			birthdate = member.birthdate
		};
	}

	public int GetAge()
	{
		Member member = GetMember();
		if (member.birthdate != null)
		{
			// Uses the year difference only and ignores month and day, so someone born in December
			// of year Y and checked in January of Y+21 gets 21 although the birthday has not yet
			// passed. The result -1 means no birthdate is stored.
			return TimeTool.CurrentTimeInTraining.Year - (member.birthdate ?? DateTime.Now).Year;
		}
		return -1;
	}

	public string GetUpperDisplayName()
	{
		// OT members take their display name from gameData.otLocalData's member rather than from
		// the current card.
		if (IsOTMember)
			return gameData.otLocalData.currentMember.member.name_display;
		else
			return GetDisplayName();
	}

	/// <summary>
	/// 個人資料的顯示名稱
	/// </summary>
	public string GetDisplayName()
	{
		return GetMember().GetDisplayName();
	}

	/// <summary>
	/// 個人資料的介紹代碼(下線推薦碼)
	/// </summary>
	public string GetRefCode()
	{
		return GetMemberCard().GetRefCode();
	}

	#endregion

	#region 驗證碼紀錄

	/// <summary>
	/// 紀錄驗證碼回復的驗證資料 存進 現在的使用者
	/// </summary>
	public void UpdateVerifyLogin(ServerVerifyingLogin serverVerifyLogin)
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::UpdateVerifyLogin");

		// Entries are matched by their by value; an empty by skips the lookup, so such a response
		// always appends a new entry.
		VerifyingLogin verifyingLogin = null;
		if (!string.IsNullOrEmpty(serverVerifyLogin.by))
			verifyingLogin = GetVerifyingLogin(serverVerifyLogin.by);

		if (verifyingLogin == null)
		{
			verifyingLogin = new VerifyingLogin();
			// The list is created lazily on the card the first time an entry is added.
			if (GetMemberCard().verifying_login == null)
				GetMemberCard().verifying_login = new List<VerifyingLogin>();
			GetMemberCard().verifying_login.Add(verifyingLogin);
		}
		verifyingLogin.v_id = serverVerifyLogin.v_id;
		verifyingLogin.resent_count = serverVerifyLogin.resent_count;
		verifyingLogin.retried_count = serverVerifyLogin.retried_count;
		verifyingLogin.oncreate_datetime = serverVerifyLogin.oncreate_datetime;
		verifyingLogin.lastcode_datetime = serverVerifyLogin.lastcode_datetime;
		verifyingLogin.lastupdate_datetime = serverVerifyLogin.lastupdate_datetime;
		verifyingLogin.next_resend_datetime = serverVerifyLogin.next_resend_datetime;
		verifyingLogin.to = serverVerifyLogin.to;
		verifyingLogin.by = serverVerifyLogin.by;

	}

	public void RemoveVerifyLogin(string by)
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::RemoveVerifyLogin");

		List<VerifyingLogin> logins = GetVerifyingLogins();
		
		if (logins != null)
		{
			for (int i = 0; i < logins.Count; i++)
			{
				if (logins[i].by == by)
				{
					// Stepping i back re-checks the slot the next element moved into, so
					// consecutive matches are all removed.
					logins.RemoveAt(i);
					i--;
				}
			}
		}
	}

	public List<VerifyingLogin> GetVerifyingLogins()
	{
		return GetMemberCard().verifying_login;
	}

	/// <summary>
	/// 取得驗證碼回復的驗證資料
	/// </summary>
	public VerifyingLogin GetVerifyingLogin(string verifyType)
	{
		List<VerifyingLogin> verifyingLogins = GetVerifyingLogins();
		if (verifyingLogins != null)
		{
			for (int i = 0; i < verifyingLogins.Count; i++)
			{
				// Returns the first match; entries with an empty by never match.
				if (!string.IsNullOrEmpty(verifyingLogins[i].by) && verifyingLogins[i].by == verifyType)
				{
					return verifyingLogins[i];
				}
			}
		}
		return null;
	}

	#endregion

	#region 訓練課表

	/// <summary>
	/// 取得今天訓練課表. 先拿Server上的, 沒有再拿nonUpload的, 以日期比較訓練時間
	/// </summary>
	/// <returns>The today training target raw data.</returns>
	public TrainingTarget GetTodayTrainingTargetFromRawData()
	{
		// Server targets are searched before non-upload ones, so a server target for today wins
		// over a local one for the same day.
		List<TrainingTarget> serverTrainingTargets = GetServerTrainingTarget();
		DateTime now = GetTodayDateTime();

		if (serverTrainingTargets != null)
		{
			for (int i = 0; i < serverTrainingTargets.Count; i++)
			{
				if (TimeTool.DayEqual(serverTrainingTargets[i].GetStartAndEndTime(), now))
				{
					return serverTrainingTargets[i];
				}
			}
		}

		List<TrainingTarget> untCreateTargets = GetNonUploadTrainingTarget();
		if (untCreateTargets != null)
		{
			for (int i = 0; i < untCreateTargets.Count; i++)
			{
				if (TimeTool.DayEqual(untCreateTargets[i].GetStartAndEndTime(), now))
				{
					return untCreateTargets[i];
				}
			}
		}

		return null;
	}

	/// <summary>
	/// 取回7天的記錄, 目前只取進度百分比
	/// </summary>
	/// <returns></returns>
	private List<int> GetSevenDayTrainingProgressProgress()
	{
		List<int> days = new List<int>();
		List<TrainingTarget> serverTrainings = GetServerTrainingTarget();
		List<TrainingTarget> notUploadTrainings = GetNonUploadTrainingTarget();

		// Walks from six days ago to today, so index 0 of the result is the oldest day. A target
		// belongs to day totalDays when its start date plus totalDays equals today's date.
		for (int totalDays = 6; totalDays >= 0; totalDays--)
		{
			bool found_this_day = false;

			if (serverTrainings != null)
			{
				for (int uploadChecking = 0; uploadChecking < serverTrainings.Count; uploadChecking++)
				{
					if (TimeTool.DayEqual(serverTrainings[uploadChecking].GetStartAndEndTime().AddDays(totalDays), GetTodayDateTime().Date))
					{
						days.Add(serverTrainings[uploadChecking].GetTodayTrainingProgress());
						found_this_day = true;
					}
				}
			}

            if (notUploadTrainings != null)
            {
                for (int uploadChecking = 0; uploadChecking < notUploadTrainings.Count; uploadChecking++)
                {
                    if (TimeTool.DayEqual(notUploadTrainings[uploadChecking].GetStartAndEndTime().AddDays(totalDays), GetTodayDateTime().Date))
                    {
                        days.Add(notUploadTrainings[uploadChecking].GetTodayTrainingProgress());
                        found_this_day = true;
                    }
                }
            }
			

			if (!found_this_day)
			{
				// A day with no matching target adds 0; every matching target, server or
				// non-upload, adds its own entry.
				days.Add(0);
			}
		}

		return days;
	}

	/// <summary>
	/// 取得訓練項目 TrainingProgress
	/// </summary>
	/// <returns>The today trainings.</returns>
	public List<TrainingProgress> GetTodayTrainings()
	{
		// Goes through the cached target only, so this returns null until ReadyTodaySchedule has
		// set it.
		TrainingTarget trainings = GetTodayTrainingTarget();
		if (trainings != null)
			return trainings.progresses;
		return null;
	}

	/// <summary>
	/// 今天的訓練進度, 以渲染進度條
	/// </summary>
	/// <returns>The today completed progress.</returns>
	public float GetTodayCompletedProgress()
	{
		TrainingTarget trainings = GetTodayTrainingTarget();
		if (trainings != null)
		{
			return trainings.GetTodayTrainingProgress();
		}
		return 0f;
	}

	/// <summary>
	/// Reads only the cached value; it stays null until ReadyTodaySchedule assigns it.
	/// </summary>
	public TrainingTarget GetTodayTrainingTarget()
	{
		return gameData.todayTrainingTarget;
	}

	public List<TrainingTarget> GetServerTrainingTarget()
	{
		return GetMemberCard().serverTrainingTarget;
	}

	public List<TrainingTarget> GetNonUploadTrainingTarget()
	{
		return GetMemberCard().nonUploadTrainingTarget;
	}

	public void ReadyTodaySchedule()
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::ReadyTodaySchedule");

		// Resolution order is the already cached target, then one found for today in the raw
		// lists, then a freshly generated one. A cached target makes the whole call a no-op.
		TrainingTarget todayTrainingTarget = GetTodayTrainingTarget();
		if (todayTrainingTarget == null)
		{
			todayTrainingTarget = GetTodayTrainingTargetFromRawData();
			if (todayTrainingTarget == null)
			{
				GenTodayNonUploadTrainingTarget();
			}
			else
			{
				gameData.todayTrainingTarget = todayTrainingTarget;
			}
		}
	}

	void GenTodayNonUploadTrainingTarget()
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::GenTodayNonUploadTrainingTarget");

		MemberCard memberCard = GetMemberCard();
		TrainingTarget todayTrainingTarget = null;
		// The non-upload list is created lazily on first use.
		if (memberCard.nonUploadTrainingTarget == null)
			memberCard.nonUploadTrainingTarget = new List<TrainingTarget>();

		todayTrainingTarget = new TrainingTarget();
		todayTrainingTarget.m_id = GetMember().m_id;
		// Creation and generation times share one training-clock timestamp, while the target's day
		// comes from GetTodayDateTime, which may be server time.
		todayTrainingTarget.oncreate_datetime = todayTrainingTarget.ongen_datetime = TimeTool.CurrentTimeInTraining;
		todayTrainingTarget.SetStartAndEndTime(GetTodayDateTime().Date);
		todayTrainingTarget.progresses = new List<TrainingProgress>(GenTodayTrainings());
		// The same object is cached as today's target and appended to the non-upload list, so
		// progress recorded through one is seen in the other.
		gameData.todayTrainingTarget = todayTrainingTarget;
		memberCard.nonUploadTrainingTarget.Add(todayTrainingTarget);
	}

	public bool NeedToGenNonLangTrainingTarget()
	{
		TrainingTarget todayTrainingTarget = GetTodayTrainingTarget();

		if (todayTrainingTarget != null)
		{
			// Uses the name of the enum member l as the scope key string; without a cached target
			// the answer is false.
			return todayTrainingTarget.WillHaveThisScopeTrainingProgress(PublicEnum.ScopeKeyShort.l.ToString());
		}

		return false;
	}

	#endregion

	#region 訓練記錄

	public TrainingGameRecord GetLastTrainingGameRecord(string gameName)
	{
		return GetMemberCard().GetLastestTrainingGameRecords(gameName);
	}

	/// <summary>
	/// 取得遊戲訓練記錄，供遊戲判斷作為等高線的資料
	/// </summary>
	public List<TrainingGameRecord> GetServerTrainingGameRecords(string gameName)
	{
		return GetMemberCard().GetServerTrainingGameRecords(gameName);
	}

	/// <summary>
	/// 取得遊戲訓練記錄，供遊戲判斷作為等高線的資料
	/// </summary>
	public List<TrainingGameRecord> GetNonUploadTrainingGameRecord(string gameName)
	{
		return GetMemberCard().GetNonUploadTrainingGameRecords(gameName);
	}

	public TrainingGameRecord[] GetTrainingGameRecords(string gameName)
	{
		return GetMemberCard().GetTrainingGameRecords(gameName);
	}

	public int GetTodayTrainingCount(string gameName)
	{
		int resultCount = 0;
		
		List<TrainingGameRecord> serverRecords = GetServerTrainingGameRecords(gameName);
		
		if (serverRecords != null)
		{
			
			for (int i = 0; i < serverRecords.Count; i++)
			{
				// A record counts when TimeOneEarly holds for its start time against today and
				// isTraining is true. Both nullable values are read with .Value and throw if
				// missing. Server and non-upload records are counted in turn and added together.
				if (TimeTool.TimeOneEarly(serverRecords[i].start_datetime.Value, GetTodayDateTime()) && serverRecords[i].isTraining.Value)
				{
					resultCount++;
				}
			}
		}
		serverRecords = GetNonUploadTrainingGameRecord(gameName);
		if (serverRecords != null)
		{
			
			for (int i = 0; i < serverRecords.Count; i++)
			{
				if (TimeTool.TimeOneEarly(serverRecords[i].start_datetime.Value, GetTodayDateTime()) && serverRecords[i].isTraining.Value)
				{
					resultCount++;
				}
			}
		}
		
		return resultCount;
	}

	#endregion

	#region BPI 狀態
	public TrainingProgress[] GetTrainingProgresses()
	{
		// Throws if ReadyTodaySchedule has not cached today's target yet.
		return GetTodayTrainingTarget().progresses.ToArray();
	}

	public float GetScopeTargetBPI(string scopeName)
	{
		float result;
		float startBPI = 0;

		ScopeBPIsRecord scopeBPIs = GetMemberCard().GetScopeBPIsRecordByName(scopeName);

		if (scopeBPIs != null && scopeBPIs.bpiRecords.Count > 0)
		{
			// Starts from the newest BPI record, or from 0 when the scope has no records.
			startBPI = scopeBPIs.GetBPI(scopeBPIs.bpiRecords.Count - 1);
		}

		// Moves five percent of the way from the start value toward 8000. A start of 2000 gives
		// 2000 + 6000 × 0.05 = 2300, and a start of 0 gives 400.
		result = startBPI + (8000 - startBPI) * 0.05f;
		return result;
	}

	public List<ScopeBPIsRecord> GetScopeBPIsRecords()
	{
		return GetMemberCard().scopeBPIsRecords;
	}

	public ScopeBPIsRecord GetScopeBPIsRecordByName(string scopeName)
	{
		return GetMemberCard().GetScopeBPIsRecordByName(scopeName);
	}

	// 獲得上一次的mvi
	public int GetLastMVIBPI()
	{
		int result = 0;

		ScopeBPIsRecord record = GetMemberCard().GetScopeBPIsRecordByName("mvi");

		if (record != null && record.bpiRecords != null)
		{
			// Floors the value from GetLastBPI(0); the result stays 0 when the mvi scope or its
			// record list is missing.
			result = Mathf.FloorToInt((float)record.GetLastBPI(0));
		}

		return result;
	}

	#endregion
	
	#region 玩家數據
	public PlayerLevelResultVO GetPlayerLevelResultVO()
	{
		return gameData.localData.playerLevelResultVO;
	}

	public int GetPlayerLevelResultAddedLevel()
	{
		// OT members always get 0 here and in the percentage below. Others read the stored result,
		// which must be non-null, and SetQuestionnaireAnswer sets it to null.
		if (!IsOTMember)
			return GetPlayerLevelResultVO().addedLevel;
		return 0;
	}

	public float GetPlayerLevelResultPercent()
	{
		if (!IsOTMember)
			return GetPlayerLevelResultVO().precentage;
		return 0;
	}

	void SetPlayerLevelAndExp(int addedLevel, int newExp)
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::SetPlayerLevelAndExp");

		// The level is increased by addedLevel, while exp is replaced rather than added to.
		GetMember().level += addedLevel;
		GetMember().exp = newExp;
	}

	#endregion

	#region 問卷
	public int GetTodayQuestionCount()
	{
		List<ServerQuestionaire> questionnaire = GetMemberCard().todayQuestionnaire;
		if (questionnaire != null)
		{
			// Counts distinct question texts, so repeated entries for the same question count
			// once; no questionnaire gives 0.
			List<string> questions = new List<string>();
			for (int i = 0; i < questionnaire.Count; i++)
			{
				bool found = false;
				for (int j = 0; j < questions.Count; j++)
				{
					if (questions[j].Equals(questionnaire[i].question))
					{
						found = true;
						break;
					}
				}

				if (!found)
					questions.Add(questionnaire[i].question);
			}

			return questions.Count;
		}
		return 0;
	}

	public LocalQuestionnireInfo GetLocalQuestionnireInfo(int questionnireId)
	{
		// Indexes the array directly; an id outside the array throws IndexOutOfRangeException.
		return gameData.localQuestionireInfos[questionnireId];
	}

	LocalQuestionInfo GetLocalQuestionInfo(string question)
	{
		// Searches every questionnaire for an exact question text and returns the first match, or
		// null.
		for (int i = 0; i < gameData.localQuestionireInfos.Length; i++)
		{
			for (int j = 0; j < gameData.localQuestionireInfos[i].localQuestionInfos.Length; j++)
			{
				if (gameData.localQuestionireInfos[i].localQuestionInfos[j].question == question)
				{
					return gameData.localQuestionireInfos[i].localQuestionInfos[j];
				}
			}
		}
		return null;
	}

	public void SetQuestionnaireAnswer(Question[] questionAnswer)
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::SetQuestionnaireAnswer");

		List<ServerUploadQuestionaireRecord> moodRecords = GetMemberCard().non_upload_questionnaire_records;
		if (moodRecords == null)
			moodRecords = GetMemberCard().non_upload_questionnaire_records = new List<ServerUploadQuestionaireRecord>();

		ServerUploadQuestionaireRecord record = new ServerUploadQuestionaireRecord();
		// The record is dated at midnight of today's date.
		record.oncreate_datetime = GetTodayDateTime().Date;
		record.m_id = GetMember().m_id;
		record.questions = new List<ServerUploadQuestion>();
		ServerUploadQuestion serverQuestion;

		List<ServerQuestionaire> todayQuestionnaire = GetMemberCard().todayQuestionnaire;
		if (todayQuestionnaire == null)
			todayQuestionnaire = GetMemberCard().todayQuestionnaire = new List<ServerQuestionaire>();

		for (int i = 0; i < questionAnswer.Length; i++)
		{
			bool found = false;
			for (int j = 0; j < todayQuestionnaire.Count; j++)
			{
				if (todayQuestionnaire[j].question == questionAnswer[i].question)
				{
					found = true;
					break;
				}
			}

			// Adding each answered question to todayQuestionnaire makes GetTodayQuestionCount
			// include it.
			if (!found)
				todayQuestionnaire.Add(new ServerQuestionaire { question = questionAnswer[i].question, oncreate_datetime = GetTodayDateTime().Date });

			// The answer's choices value is an index into the local choice list, and the stored
			// response is the choice text at that index. Every answered question must exist in the
			// local info, or localInfo is null and this throws.
			LocalQuestionInfo localInfo = GetLocalQuestionInfo(questionAnswer[i].question);
			serverQuestion = new ServerUploadQuestion
			{
				question = questionAnswer[i].question,
				choices = localInfo.choices,
				response = localInfo.choices[questionAnswer[i].choices]
			};
			record.questions.Add(serverQuestion);
		}

		moodRecords.Add(record);

		// Clears the cached level result, then saves before uploading, so the pending record is
		// stored locally before the upload starts.
		gameData.localData.playerLevelResultVO = null;
		SaveLocalData();
		UploadQuestionnaire();
	}

	#endregion

	#region OT
	/// <summary>
	/// OT的交易紀錄 總列表
	/// </summary>
	public IAPUpdateData GetLastTransactionReceipt()
	{
		List<IAPUpdateData> receipts = GetMemberCard().transactionReceipt;
		// The last element of the list is taken as the latest receipt; an empty or missing list
		// gives null.
		if (receipts != null && receipts.Count > 0)
			return receipts[receipts.Count - 1];
		return null;
	}
    #endregion

    #region 遊戲狀態

    public LocalGameInfo GetLocalTrainingInfoByGameName(string gameName)
	{
		return gameData.GetLocalTrainingInfo(gameName);
	}

	int GetEndLevelByName(string gameName)
	{
		return GetMemberCard().GetEndLevelByName(gameName);
	}
	#endregion

	#region UI進度
	public int GetUIProgress()
	{
		return gameData.localData.uiProgress;
	}

	public void SetUIProgress(int uiProgress)
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::SetUIProgress");

		gameData.localData.uiProgress = uiProgress;
	}
	#endregion

	#region 改變訓練的關卡
	/// <summary>
	/// Collects the t_id of each non-beta game, in the order GetNotBetaLocalTrainingInfos returns
	/// them.
	/// </summary>
	public List<int> GetNotBetaGameId()
	{
		List<int> gameIds = new List<int>();
		LocalGameInfo[] localGameInfos = gameData.GetNotBetaLocalTrainingInfos();
		for (int i = 0; i < localGameInfos.Length; i++)
		{
			gameIds.Add(localGameInfos[i].t_id);
		}
		return gameIds;
	}

	/// <summary>
	/// 用名子拿遊戲訓練的資料
	/// </summary>
	public ServerGameInfo GetServerGameInfoByName(string gameName)
	{
		return GetMemberCard().GetServerGameInfoByName(gameName);
	}

	// 拿 UI 顯示的 Level, 章, 中, 關
	public GameInfoGroupVO GetGameInfoGroupVO(string gameName)
	{
		return gameData.GetGameInfoGroupVOByGameName(gameName);
	}

	public void ChangeGameLevel(ChangeGameLevelVO changeGameLevelVO)
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::ChangeGameLevel");

		ServerGameInfo serverGameInfo = GetServerGameInfoByName(changeGameLevelVO.gameName);

		// end_level is nullable and read with .Value, so the game must already have a level.
		int currentLevel = serverGameInfo.GetGameLevel().end_level.Value;
		int defaultLevel = 0;
		if (GetMember().default_level != null)
			defaultLevel = GetMember().default_level.Value;

		int maxLevel = 30;
		int minLevel = 1;

		// The change is relative and then clamped to 1 through 30. An end level of 28 with +5
		// gives 33, stored as 30; an end level of 2 with -4 gives -2, stored as 1.
		currentLevel = currentLevel + changeGameLevelVO.changeGameLevel;

		if (currentLevel > maxLevel)
			currentLevel = maxLevel;
		if (currentLevel < minLevel)
			currentLevel = minLevel;
        
		// This one game gets the two-argument overload with the same level twice; every other game
		// uses the single-argument form.
		if (serverGameInfo.t_name == "a003_conveyorbelt")
			serverGameInfo.CreateNonUploadGameLevel(currentLevel, currentLevel);
		else
			serverGameInfo.CreateNonUploadGameLevel(currentLevel);
	}

	#endregion

	#region 排行榜

	public List<UserBase> GetLeaderBoardData()
	{
		return GetMemberCard().global_leaderboard;
	}
	public void RefreshSelfMVIToLeaderBoard()
	{
		if (Debugger.IsShowLog(Debugger.LogType.Proxy))
			Debugger.Log(Debugger.LogType.Proxy, "DataProxy::RefreshSelfMVIToLeaderBoard");
		
		MemberCard memberCard = GetMemberCard();
		// Runs only on a non-empty board. The member's own entry is removed first, so re-adding it
		// cannot leave a duplicate.
		if (memberCard.global_leaderboard != null && memberCard.global_leaderboard.Count > 0)
		{
			for (int i = 0; i < memberCard.global_leaderboard.Count; i++)
			{
				if (memberCard.global_leaderboard[i].m_id == memberCard.member.m_id)
				{
					memberCard.global_leaderboard.RemoveAt(i);
					break;
				}
			}

			int mvi = GetLastMVIBPI();
			// The entry is re-added only with a positive MVI and only while the board holds fewer
			// than 50 entries after the removal.
			if (mvi > 0 && memberCard.global_leaderboard.Count < 50)
			{
				memberCard.global_leaderboard.Add(new UserBase
				{
					m_id = memberCard.member.m_id,
					name_display = memberCard.member.name_display,
					scope_bpi = new List<ScopeBPI>() { new ScopeBPI() { name = "mvi", bpi = mvi } }
				});

				SortLeaderBoard();

				// Ranks are renumbered from 1 after sorting so they follow the new order; every
				// entry must have an mvi scope value.
				for (int i = 0; i < memberCard.global_leaderboard.Count; i++)
				{
					memberCard.global_leaderboard[i].GetScopeBPI("mvi").rank = i + 1;
				}
			}
		}
	}

	void SortLeaderBoard()
	{
		if (GetMemberCard().global_leaderboard != null)
		{
			// Comparing b to a gives descending order of mvi BPI.
			GetMemberCard().global_leaderboard.Sort((a, b) => { return b.GetScopeBPI("mvi").bpi.CompareTo(a.GetScopeBPI("mvi").bpi); });
		}
	}
	#endregion

	#region 訓練進度

	/// <summary>
	/// 取得最接近今天時間的訓練完成進度
	/// </summary>
	public TrainingSuggestionFinishesInLifeTimeVO GetTrainingSuggestion(DateTime month, DateTime today)
	{
		return GetMemberCard().GetTrainingSuggestion(month, today);
	}

	public int GetSleepTime(DateTime startDay, DateTime endDay)
	{
		int totalTimes = 0;
		int counts = 0;

		ServerSleepMoodCounts sleepMoodCounts = GetMemberCard().sleepMoodCounts;
		if (sleepMoodCounts != null && sleepMoodCounts.sleepCounts != null)
		{
			for (int i = 0; i < sleepMoodCounts.sleepCounts.Length; i++)
			{
				counts += sleepMoodCounts.sleepCounts[i].count;
				// Strips '<' and '>' and parses the rest as an integer, so int.Parse throws on any
				// other text. The average is weighted by count: "6" twice and ">8" once give (12 +
				// 8) / 3 = 6 with integer division. The result is -1 when nothing is counted.
				totalTimes += (int.Parse(sleepMoodCounts.sleepCounts[i].response.Replace(">", string.Empty).Replace("<", string.Empty)) * sleepMoodCounts.sleepCounts[i].count);
			}
		}

		if (counts > 0)
		{
			return totalTimes / counts;
		}

		return -1;
	}

	public int GetMood(DateTime startDay, DateTime endDay)
	{
		int totalPercent = 0;
		int counts = 0;

		ServerSleepMoodCounts sleepMoodCounts = GetMemberCard().sleepMoodCounts;
		if (sleepMoodCounts != null && sleepMoodCounts.moodCounts != null)
		{
			for (int i = 0; i < sleepMoodCounts.moodCounts.Length; i++)
			{
				counts += sleepMoodCounts.moodCounts[i].count;
				// A response's position in PublicString.EmotionString is its score; responses not
				// in that list still add to counts but add 0. Score 1 twice and score 4 once give
				// 6 / 3 = 2. The result is -1 when nothing is counted.
				for (int j = 0; j < PublicString.EmotionString.Length; j++)
				{
					if (PublicString.EmotionString[j] == sleepMoodCounts.moodCounts[i].response)
					{
						totalPercent += (j * sleepMoodCounts.moodCounts[i].count);
						break;
					}
				}
			}
		}

		if (counts > 0)
		{
			return Mathf.RoundToInt((float)totalPercent / (float)counts);
		}
		else
		{
			return -1;
		}
	}

	public float[] GetThisWeekTrainingsTime(DateTime todayDate)
	{
		ServerTrainingsCount[] weekData = GetMemberCard().serverTrainingsCounts;
		if (weekData != null)
		{
			// Eight slots run from seven days before todayDate through todayDate itself, so index
			// 7 is todayDate. The time_spent of every entry on the same day is summed into its
			// slot, and the result is null when no counts are loaded.
			float[] times = new float[8];
			DateTime thisWeek = todayDate.AddDays(-7);
			for (int i = 0; i < 8; i++)
			{
				for (int j = 0; j < weekData.Length; j++)
				{
					if (TimeTool.DayEqual(thisWeek.AddDays(i), weekData[j].date.Value))
					{
						times[i] += weekData[j].time_spent;
						
					}
				}
			}
			return times;
		}
		return null;
	}
	#endregion
}
