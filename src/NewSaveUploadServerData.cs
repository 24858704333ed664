/*
 * Collects queued data to upload, one list per category, and maps each category to a bit of an int
 * flag set: 1 for member info and error logs, 2 for game records and training targets, 4 for
 * questionnaires, 8 for favorites, 16 for tutorial progress, 32 for IAP, 64 for logins, 128 for
 * game levels. DataSyncTypeChecker tests those bits. GetAvailableUploadDataTpye and
 * ClearUploadedData read a requested mask through it. Merge fills empty categories from a second
 * bundle. UpdateMID rewrites the member id in the queued items.
 */
using System.Collections.Generic;

public class NewSaveUploadServerDatas
{
    public List<TrainingGameRecord> gameRecords = new List<TrainingGameRecord>();
    public List<TrainingTarget> trainingTargets = new List<TrainingTarget>();

    public List<ServerUploadQuestionaireRecord> questionnaires = new List<ServerUploadQuestionaireRecord>();
    public List<Dictionary<string, object>> tutorialProgresses = new List<Dictionary<string, object>>();
    public List<Dictionary<string, object>> favoriteGames = new List<Dictionary<string, object>>();

    public List<LoginRecord> loginRecords = new List<LoginRecord>();
    public List<IAPUpdateData> iapUpdate = new List<IAPUpdateData>();


    public string[] errorLogs;
    public List<GameLevel> gameLevels = new List<GameLevel>();

    public List<UploadOTMember> member = new List<UploadOTMember>();//上傳OT學員資料 未上的

    /// <summary>
    /// Returns the requested bits whose lists are currently empty. For example, a mask of 6 (2|4)
    /// with game records queued and no questionnaires gives 4. Bit 1 is never set here. Bit 2 needs
    /// both gameRecords and trainingTargets to be empty.
    /// </summary>
    public int GetAvailableUploadDataTpye(int dataSyncType)
    {
        int uploadDataSyncType = 0;
        if (DataSyncTypeChecker.IsGameRecord(dataSyncType))
        {
            if (gameRecords.Count == 0 && trainingTargets.Count == 0)
            {
                uploadDataSyncType = uploadDataSyncType | 2;
            }
        }
        if (DataSyncTypeChecker.IsStat(dataSyncType))
        {
            if (questionnaires.Count == 0)
            {
                uploadDataSyncType = uploadDataSyncType | 4;
            }
        }
        if (DataSyncTypeChecker.IsTutrialProgress(dataSyncType))
        {
            if (tutorialProgresses.Count == 0)
            {
                uploadDataSyncType = uploadDataSyncType | 16;
            }
        }
        if (DataSyncTypeChecker.IsSetting(dataSyncType))
        {
            if (favoriteGames.Count == 0)
            {
                uploadDataSyncType = uploadDataSyncType | 8;
            }
        }
        if (DataSyncTypeChecker.IsLoginRecord(dataSyncType))
        {
            if (loginRecords.Count == 0)
            {
                uploadDataSyncType = uploadDataSyncType | 64;
            }
        }
        if (DataSyncTypeChecker.IsIAP(dataSyncType))
        {
            if (iapUpdate.Count == 0)
            {
                uploadDataSyncType = uploadDataSyncType | 32;
            }
        }

        if (DataSyncTypeChecker.IsGameLevel(dataSyncType))
        {
            if (gameLevels.Count == 0)
            {
                uploadDataSyncType = uploadDataSyncType | 128;
            }
        }
        return uploadDataSyncType;
    }

    /// <summary>
    /// Each list that is empty here is replaced by the other bundle's list instance itself, so both
    /// bundles then share it. Lists that already hold items are kept, not combined. errorLogs is
    /// not taken over.
    /// </summary>
    public void Merge(NewSaveUploadServerDatas newSaveUploadServerDatas)
    {
        if (gameRecords.Count == 0)
        {
            gameRecords = newSaveUploadServerDatas.gameRecords;
        }
        if (trainingTargets.Count == 0)
        {
            trainingTargets = newSaveUploadServerDatas.trainingTargets;
        }
        if (questionnaires.Count == 0)
        {
            questionnaires = newSaveUploadServerDatas.questionnaires;
        }
        if (tutorialProgresses.Count == 0)
        {
            tutorialProgresses = newSaveUploadServerDatas.tutorialProgresses;
        }
        if (favoriteGames.Count == 0)
        {
            favoriteGames = newSaveUploadServerDatas.favoriteGames;
        }
        if (loginRecords.Count == 0)
        {
            loginRecords = newSaveUploadServerDatas.loginRecords;
        }
        if (iapUpdate.Count == 0)
        {
            iapUpdate = newSaveUploadServerDatas.iapUpdate;
        }
        if (gameLevels.Count == 0)
        {
            gameLevels = newSaveUploadServerDatas.gameLevels;
        }
        if (member.Count == 0)
        {
            member = newSaveUploadServerDatas.member;
        }
    }

    /// <summary>
    /// Each requested bit clears its lists. Bit 1 clears both errorLogs, which is set to null, and
    /// member. For example, a mask of 3 clears game records, training targets, errorLogs and
    /// member.
    /// </summary>
    public void ClearUploadedData(int dataSyncType)
    {
        if (DataSyncTypeChecker.IsGameRecord(dataSyncType))
        {
            gameRecords.Clear();
            trainingTargets.Clear();
        }
        if (DataSyncTypeChecker.IsStat(dataSyncType))
        {
            questionnaires.Clear();
        }
        if (DataSyncTypeChecker.IsTutrialProgress(dataSyncType))
        {
            tutorialProgresses.Clear();
        }
        if (DataSyncTypeChecker.IsSetting(dataSyncType))
        {
            favoriteGames.Clear();
        }
        if (DataSyncTypeChecker.IsLoginRecord(dataSyncType))
        {
            loginRecords.Clear();
        }
        if (DataSyncTypeChecker.IsIAP(dataSyncType))
        {
            iapUpdate.Clear();
        }
        if (DataSyncTypeChecker.IsErrorLog(dataSyncType))
        {
            errorLogs = null;
        }
        if (DataSyncTypeChecker.IsGameLevel(dataSyncType))
        {
            gameLevels.Clear();
        }
        if (DataSyncTypeChecker.IsMemberInfo(dataSyncType))
        {
            member.Clear();
        }
    }

    /// <summary>
    /// Dictionary entries are changed only where an "m_id" key already exists. The member list and
    /// errorLogs are not touched.
    /// </summary>
    public void UpdateMID(string mid)
    {
        for (int i = 0; i < gameRecords.Count; i++)
        {
            gameRecords[i].m_id = mid;
        }
        for (int i = 0; i < trainingTargets.Count; i++)
        {
            trainingTargets[i].m_id = mid;
        }
        for (int i = 0; i < questionnaires.Count; i++)
        {
            questionnaires[i].m_id = mid;
        }
        for (int i = 0; i < tutorialProgresses.Count; i++)
        {
            if (tutorialProgresses[i].ContainsKey("m_id"))
            {
                tutorialProgresses[i]["m_id"] = mid;
            }
        }
        for (int i = 0; i < favoriteGames.Count; i++)
        {
            if (favoriteGames[i].ContainsKey("m_id"))
            {
                favoriteGames[i]["m_id"] = mid;
            }
        }

        for (int i = 0; i < loginRecords.Count; i++)
        {
            loginRecords[i].m_id = mid;
        }
        for (int i = 0; i < iapUpdate.Count; i++)
        {
            iapUpdate[i].m_id = mid;
        }
        for (int i = 0; i < gameLevels.Count; i++)
        {
            gameLevels[i].m_id = mid;
        }
    }
}

/// <summary>
/// Each check is one bitwise AND against a single power of two. IsMemberInfo and IsErrorLog both
/// test bit 1, so one flag selects both.
/// </summary>
public static class DataSyncTypeChecker
{
    public static bool IsGameRecord(int dataSyncType)
    {
        return (dataSyncType & 2) == 2;
    }
    public static bool IsStat(int dataSyncType)
    {
        return (dataSyncType & 4) == 4;
    }
    public static bool IsTutrialProgress(int dataSyncType)
    {
        return (dataSyncType & 16) == 16;
    }
    public static bool IsSetting(int dataSyncType)
    {
        return (dataSyncType & 8) == 8;
    }
    public static bool IsLoginRecord(int dataSyncType)
    {
        return (dataSyncType & 64) == 64;
    }
    public static bool IsIAP(int dataSyncType)
    {
        return (dataSyncType & 32) == 32;
    }
    public static bool IsMemberInfo(int dataSyncType)
    {
        return (dataSyncType & 1) == 1;
    }
    public static bool IsErrorLog(int dataSyncType)
    {
        return (dataSyncType & 1) == 1;
    }
    public static bool IsGameLevel(int dataSyncType)
    {
        return (dataSyncType & 128) == 128;
    }
}
