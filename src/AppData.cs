/*
 * Data holders for game info, play records and daily training targets, plus the helpers that read
 * and update them. ServerGameInfo keeps two copies of the favorite flag, the tutorial progress and
 * the level: the server value and a "nonUpload" local override. Its getters return the override
 * whenever it is non-null. CreateNonUploadGameLevel writes the override, ServerUpdateGameLevel
 * writes the server copy and reports whether anything changed, and RemoveNonUploadGameLevel drops
 * the override so the getters fall back. TrainingTarget sums the fractional progress of its
 * TrainingProgress list, and Clone deep-copies that list through the TrainingProgress copy
 * constructor.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameInfoGroupVO
{
    public ServerGameInfo serverGameInfo;
    public LocalGameInfo localTrainingInfo;
}

public class LocalGameInfo
{
    #region 功用

    public int t_id { get; set; }
    public string scope { get; set; }
    public string name;
    public string nameChinese { get; set; }
    public string description { get; set; }
    public bool isPro;
    public bool isBeta;
    public bool isLevelSelect;
    public bool hasIdleChecker;
    public int[] defaultLevels;
    #endregion

    #region 初始化方法
    public LocalGameInfo()
    {
        
    }
    #endregion
}

public class ServerGameInfo
{
    public string t_name;
    public List<int> top_score;
    public GameLevel gameLevel;
    public GameLevel nonUploadGameLevel;
    public bool? is_favorite;
    public bool? nonUploadIsFavorite;
    public int[] tutorial_progress;
    public int[] nonUploadTutorialProgress;

    #region 功用
    /// <summary>
    /// The local override wins when set. At least one of the two must be non-null, because casting
    /// a null bool? throws InvalidOperationException.
    /// </summary>
    public bool IsFavorite()
    {
        if (nonUploadIsFavorite != null)
        {
            return (bool)nonUploadIsFavorite;
        }
        else
        {
            return (bool)is_favorite;
        }
    }

    /// <summary>
    /// Returns the stored array itself, so a caller's edits change this object. Returns null when
    /// neither array is set.
    /// </summary>
    public int[] GetTutorialProgress()
    {
        if (nonUploadTutorialProgress != null)
        {
            return nonUploadTutorialProgress;
        }
        else
        {
            return tutorial_progress;
        }
    }

    /// <summary>
    /// The override level wins when present. The result can be null if neither level exists.
    /// </summary>
    public GameLevel GetGameLevel()
    {
        if (nonUploadGameLevel != null)
        {
            return nonUploadGameLevel;
        }
        else
        {
            return gameLevel;
        }
    }

    /// <summary>
    /// The override is created on first use with this game's t_name, and later calls reuse it.
    /// end_level and unlock_level are overwritten on every call, even with null.
    /// </summary>
    public void CreateNonUploadGameLevel(int? endLevel, int? unlockLevel = null,string unlockFactor = null)
    {
        if (nonUploadGameLevel == null)
        {
            nonUploadGameLevel = new GameLevel();
            nonUploadGameLevel.t_name = t_name;
        }
        nonUploadGameLevel.end_level = endLevel;
        nonUploadGameLevel.unlock_level = unlockLevel;
        // A non-empty unlockFactor is stored as given. Failing that, a given unlockLevel gets a
        // JSON factor with level_down_count 0. Otherwise the earlier factor stays. For example,
        // (5, 3) gives end 5, unlock 3 and that default factor.
        if (!string.IsNullOrEmpty(unlockFactor))
        {
            nonUploadGameLevel.unlock_factor = unlockFactor;
        }
        else if (unlockLevel != null)
        {
            nonUploadGameLevel.unlock_factor = PelraVio.JsonHandler.Serialize(new Dictionary<string, object> {
                { "level_down_count", 0 }
            });
        }
    }

    /// <summary>
    /// Unlike the override writer, this assigns all three values, including a null unlockFactor. It
    /// returns true if the level was created or any value differed. For example, a stored level (4,
    /// null, null) updated with (4) returns false.
    /// </summary>
    public bool ServerUpdateGameLevel(int? endLevel, int? unlockLevel = null, string unlockFactor = null)
    {
        bool update = false;

        if (gameLevel == null)
        {
            gameLevel = new GameLevel();
            gameLevel.t_name = t_name;
            update = true;
        }
        if (gameLevel.end_level != endLevel)
        {
            gameLevel.end_level = endLevel;
            update = true;
        }
        if (gameLevel.unlock_level != unlockLevel)
        {
            gameLevel.unlock_level = unlockLevel;
            update = true;
        }
        if (gameLevel.unlock_factor != unlockFactor)
        {
            gameLevel.unlock_factor = unlockFactor;
            update = true;
        }

        return update;
    }

    /// <summary>
    /// After this, GetGameLevel returns the server gameLevel again.
    /// </summary>
    public void RemoveNonUploadGameLevel()
    {
        nonUploadGameLevel = null;
    }
    #endregion

    #region 初始化方法
    #endregion
}

public class TrainingGameRecord
{
    public string m_id { get; set; }
    public string scope { get; set; }
    public int? t_id { get; set; }
    public string t_name { get; set; }
    public System.DateTime? start_datetime { get; set; }
    public System.DateTime? end_datetime { get; set; }
    public float? start_time { get; set; }
    public float? end_time { get; set; }
    public float? play_time { get; set; }
    public int? start_level { get; set; }
    public int? end_level { get; set; }
    public int? unlock_level;
    public string unlock_factor;
    public int? marks { get; set; }
    public int? star { get; set; }
    public bool? isTraining { get; set; }
    public long? mtt_id { get; set; }
    /// <summary>
    /// remarks starts as an empty string, while the other optional values start null.
    /// </summary>
    public string remarks = string.Empty;
    public bool active { get; set; }
    public string version { get; set; }
    public float? screen_ratio { get; set; }
    public List<GameStatisticRecord> stats { get; set; }
}

public class GameStatisticRecord
{
    /// <summary>
    /// isLargerBetter defaults to true until the setter changes it.
    /// </summary>
    public GameStatisticRecord()
    {
        isLargerBetter = true;
    }

    public string type { get; set; }
    public string value { get; set; }
    public string unit { get; set; }
    public bool isLargerBetter { get; set; }
}

public class TrainingGameStatistic
{
    /// <summary>
    /// The defaults are true for isLargerBetter and false, not null, for show_in_splash.
    /// </summary>
    public TrainingGameStatistic()
    {
        isLargerBetter = true;
        show_in_splash = false;
    }

    public string type { get; set; }
    public string value { get; set; }
    public string unit { get; set; }
    public bool isLargerBetter { get; set; }
    public bool? show_in_splash { get; set; }
}

public class TrainingTarget
{
    #region 功用

    public long? mtt_id;
    public string m_id;
    public System.DateTime? oncreate_datetime;
    public string start_date;
    public string end_date;
    public System.DateTime? ongen_datetime;
    public float? total_progress;
    public List<TrainingProgress> progresses;

    #endregion

    #region 功用
    /// <summary>
    /// Returns the first entry whose progress is set and below 1. If every entry is null or at
    /// least 1, it returns the first entry. For example, progresses 1, 0.5, 0 give the 0.5 entry.
    /// An empty list throws ArgumentOutOfRangeException.
    /// </summary>
    public TrainingProgress GetCurrentTrainingProgress()
    {
        for (int i = 0; i < progresses.Count; i++)
        {
            if (progresses[i].progress != null && progresses[i].progress < 1)
            {
                return progresses[i];
            }
        }
        return progresses[0];
    }

    /// <summary>
    /// True only when the current entry has been played (progress_count &gt; 0) and is not
    /// complete. A null progress_count compares false, so it gives false.
    /// </summary>
    public bool IsProgressing()
    {
        TrainingProgress trainingProgress = GetCurrentTrainingProgress();
        if (trainingProgress.progress_count > 0 && trainingProgress.progress != 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Uses the cached total when present; otherwise it recomputes the total once and floors it.
    /// For example, 2.7 gives 2. It returns 0 when the total stays null.
    /// </summary>
    public int GetTodayTrainingProgress()
    {
        if (total_progress != null)
            return Mathf.FloorToInt((float)total_progress);
        UpdateTotalProgress();
        if(total_progress!=null)
            return Mathf.FloorToInt((float)total_progress);
        return 0;
    }

    /// <summary>
    /// Nullable addition means a single null progress turns the whole sum null. For example, 0.5 +
    /// null + 1 gives null, which GetTodayTrainingProgress then reports as 0. A null list leaves
    /// total_progress untouched.
    /// </summary>
    public void UpdateTotalProgress()
    {
        if(progresses!=null)
        {
            total_progress = 0;
            for (int i = 0; i < progresses.Count; i++)
            {
                total_progress = total_progress + progresses[i].progress;
            }
        }
    }

    /// <summary>
    /// The list is rebuilt with new TrainingProgress copies, so editing the clone's entries leaves
    /// this target's entries unchanged.
    /// </summary>
    public TrainingTarget Clone()
    {
        TrainingTarget trainingTarget = new TrainingTarget();
        trainingTarget.mtt_id = mtt_id;
        trainingTarget.m_id = m_id;
        trainingTarget.oncreate_datetime = oncreate_datetime;
        trainingTarget.start_date = start_date;
        trainingTarget.end_date = end_date;
        trainingTarget.ongen_datetime = ongen_datetime;
        trainingTarget.total_progress = total_progress;
        if (progresses != null)
        {
            trainingTarget.progresses = new List<TrainingProgress>();
            for (int i = 0; i < progresses.Count; i++)
            {
                trainingTarget.progresses.Add(new TrainingProgress(progresses[i]));
            }
        }
        return trainingTarget;
    }

    /// <summary>
    /// Start and end are set to the same day string for the given date.
    /// </summary>
    public void SetStartAndEndTime(System.DateTime dateTime)
    {
        start_date = end_date = TimeTool.TargetdayString(dateTime);
    }

    /// <summary>
    /// Only start_date is parsed. A null or unparsable value gives default(DateTime), which is
    /// midnight, 1 January of year 1.
    /// </summary>
    public System.DateTime GetStartAndEndTime()
    {
        System.DateTime localTime;
        if (System.DateTime.TryParse(start_date, out localTime))
        {
            
        }
        else
        {
            localTime = new System.DateTime();
        }
        return localTime;   
    }

    /// <summary>
    /// The condition reduces to progress_count being null or 0. It returns true if any entry with
    /// that scope has not been played yet. It throws if progresses is null.
    /// </summary>
    public bool WillHaveThisScopeTrainingProgress(string scopeKeyShort)
    {
        for (int i = 0; i < progresses.Count; i++)
        {
            if ((progresses[i].progress_count != null && progresses[i].progress_count == 0 ||
                progresses[i].progress_count == null) &&  progresses[i].scope == scopeKeyShort)
                return true;
        }
        return false;
    }
    #endregion

    #region 初始化方法
    #endregion
}

public class TrainingProgress
{
    #region 功用
    public string scope { get; set; }
    public System.DateTime? date { get; set; }
    public int? t_id { get; set; }
    public string t_name { get; set; }
    public float? progress { get; set; }
    public int? target { get; set; }
    public int? progress_count { get; set; }
    public int? progress_start_level { get; set; }
    public int? mtt_id;
    public int? mttp_id;


    /// <summary>
    /// Score is the ceiling of target × progress. For example, target 10 with progress 0.25 gives
    /// 2.5, which rounds up to 3. It gives 0 if either value is null.
    /// </summary>
    public int GetScore()
    {
        if (target != null && progress != null)
        {
            return Mathf.CeilToInt((int)target * (float)progress);
        }
        return 0;
    }

    /// <summary>
    /// Throws InvalidOperationException when target is null.
    /// </summary>
    public int GetTargetScore()
    {
        return (int)target;
    }

    /// <summary>
    /// Copies every field except scope, mtt_id and mttp_id; the copy constructor copies those
    /// itself.
    /// </summary>
    public void UpdateTrainingProgress(TrainingProgress trainingProgress)
    {
        date = trainingProgress.date;
        t_id = trainingProgress.t_id;
        t_name = trainingProgress.t_name;
        progress = trainingProgress.progress;
        target = trainingProgress.target;
        progress_count = trainingProgress.progress_count;
        progress_start_level = trainingProgress.progress_start_level;
    }
    #endregion

    #region 初始化方法

    public TrainingProgress()
    {

    }

    /// <summary>
    /// Copies the fields handled by UpdateTrainingProgress first, then the remaining three.
    /// </summary>
    public TrainingProgress(TrainingProgress trainingProgress)
    {
        UpdateTrainingProgress(trainingProgress);
        scope = trainingProgress.scope;
        mtt_id = trainingProgress.mtt_id;
        mttp_id = trainingProgress.mttp_id;
    }
    #endregion
}

public class GameSplashVO
{
    public GameInfoGroupVO gameInfoGroupVO;
    public TrainingTarget todayTrainingTarget;
    public TrainingProgress trainingProgress;
    public TrainingTarget startTrainingTarget;
    public bool isOTMode;
}

public class TrainingGameEndData
{
    // 本場遊戲進度
    public float startProgress;
    public float endProgress;

    //當天目標進度
    public int todayProgress;

    //最近3場的分數
    public List<TrainingGameRecord> lastTrainings;

    public int highestSelfScore;

    /// <summary>
    /// True once today's progress plus this game's end progress reaches 4. For example, 3 + 1.0
    /// gives true, while 3 + 0.9 gives false.
    /// </summary>
    public bool isFinishTodayProgress
    {
        get
        {
            return (todayProgress + endProgress) >= 4f;
        }
    }
}
