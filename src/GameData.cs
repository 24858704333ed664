/*
 * Holds the built-in catalogue of training games, two questionnaires and subscription product IDs,
 * next to references to loaded local data. Lookups search training_infos one entry at a time by
 * exact name. The two GameInfoGroupVO methods take the current member's group for a game from
 * localData and attach the matching catalogue entry to it, so localData and its currentMember must
 * be set before calling them. The sorted listing orders games by scope, then non-pro before pro
 * before beta, then by t_id.
 */
using System;
using System.Collections.Generic;

public class GameData
{
    public LocalData localData;

    public LocalData otLocalData;

    public EnterGameVO enterGameVO;

    /// <summary>
    /// Public and also backs todayTrainingTarget with no extra logic, so writing either one changes
    /// the same value.
    /// </summary>
    public TrainingTarget _todayTrainingTarget;

    public DownloadImageGroupVO downloadImageGroupVO;

    public TrainingTarget todayTrainingTarget { get { return this._todayTrainingTarget; } set { _todayTrainingTarget = value; } }

    /// <summary>
    /// Catalogue of training games in the order that lookups and the beta filter see them. The
    /// first-match searches use name as the key, so a duplicate name would hide the later entry.
    /// Sorting parses scope into PublicEnum.ScopeKeyShort, so scope must name a member of that enum
    /// or the sort throws. defaultLevels holds three ascending levels per game. Flags not set here
    /// keep their LocalGameInfo defaults.
    /// </summary>
    public LocalGameInfo[] training_infos = new LocalGameInfo[]{
    new LocalGameInfo(){ name = "v001_pairing", t_id = 6, scope = "v", nameChinese = "圖騰拼圖", description = "拼切不同的圖騰柱來填滿空牆，\n訓練對視覺空間的敏感度。", hasIdleChecker = true, defaultLevels = new int[]{1,8,15} },
    new LocalGameInfo(){ name = "m006_memorycard", t_id = 13, scope = "m", nameChinese = "記憶森林", description = "在短時間內反覆記住卡牌位置，\n訓練短期記憶力。", hasIdleChecker = true, defaultLevels = new int[]{1,7,13} },
    new LocalGameInfo(){ name = "e002_ice", t_id = 15, scope = "e", nameChinese = "雪地破冰", description = "尋找含算式答案的冰塊，\n訓練迅速邏輯思考力。", defaultLevels = new int[]{1,8,14} },
    new LocalGameInfo(){ name = "l002_antonym", t_id = 16, scope = "l", nameChinese = "泡泡配對", description = "配對含相反詞義的氣泡，\n訓練詞彙熟練度。", isPro = true, defaultLevels = new int[]{1,6,11} },
    new LocalGameInfo(){ name = "a003_conveyorbelt", t_id = 17, scope = "a", nameChinese = "集運中心", description = "將貨物分類到合適的位置，\n訓練多項任務處理能力。", isPro = true, isLevelSelect = true, defaultLevels = new int[]{1,7,15} },
    new LocalGameInfo(){ name = "f003_pietmondrianmansion", t_id = 18, scope = "f", nameChinese = "升降機", description = "判斷升降機和大樓外牆在顏色和詞義上的一致性，\n訓練快速轉換思考力。", defaultLevels = new int[]{1,7,12} },
    new LocalGameInfo(){ name = "m010_hiking", t_id = 19, scope = "m", nameChinese = "行山用品", description = "快速記住曾出現的行山用品，\n訓練短期記憶力。", hasIdleChecker = true, defaultLevels = new int[]{1,8,15} },
    new LocalGameInfo(){ name = "v006_set", t_id = 20, scope = "v", nameChinese = "種菇得菇", description = "通過組合不同的蘑菇，\n訓練對視覺空間的判斷力。", isPro = true, hasIdleChecker = true, defaultLevels = new int[]{1,8,17} },
    new LocalGameInfo(){ name = "a009_insect", t_id = 21, scope = "a", nameChinese = "點蟲蟲", description = "找出與眾不同的昆蟲，\n訓練專注力及過濾訊息的能力。", hasIdleChecker = true, defaultLevels = new int[]{1,8,16} },
    new LocalGameInfo(){ name = "l003_sailboat", t_id = 22, scope = "l", nameChinese = "別字風浪", description = "選擇正字來協助帆船躲避風浪，\n訓練對文字的辨別能力。", defaultLevels = new int[]{1,7,17} },
    new LocalGameInfo(){ name = "e008_fromsmalltobig", t_id = 23, scope = "e", nameChinese = "從小到大", description = "從小到大的順序點選標籤，\n訓練迅速邏輯思考力。", hasIdleChecker = true, defaultLevels = new int[]{1,7,14} },
    new LocalGameInfo(){ name = "m013_clickbyorder", t_id = 24, scope = "m", nameChinese = "點點星光", description = "記住星星出現的次序，\n訓練記憶和邏輯思考力。", hasIdleChecker = true, defaultLevels = new int[]{1,5,14} },
    new LocalGameInfo(){ name = "m014_sushimi", t_id = 25, scope = "m", nameChinese = "迴轉壽司", description = "記住曾經出現及點選過的壽司，\n訓練長期記憶力。", isPro = true, hasIdleChecker = true, defaultLevels = new int[]{1,7,15} },
    new LocalGameInfo(){ name = "m015_correctcolor", t_id = 26, scope = "m", nameChinese = "變色燈泡", description = "記住不斷變顏色的燈泡，\n訓練短期記憶力。", isPro = true, hasIdleChecker = true, defaultLevels = new int[]{1,6,14} },
    new LocalGameInfo(){ name = "v009_cantseeme", t_id = 28, scope = "v", nameChinese = "下雨天", description = "找出特定的雨傘，\n訓練對多重視覺空間的敏感度。", defaultLevels = new int[]{1,7,12} },
    new LocalGameInfo(){ name = "f008_colorshape", t_id = 29, scope = "f", nameChinese = "電線桿", description = "配對電子和電線桿上的圖案，\n訓練快速轉換思考力。", isPro = true, defaultLevels = new int[]{1,5,11} },
    new LocalGameInfo(){ name = "f009_darumaotoshi", t_id = 30, scope = "f", nameChinese = "達摩公仔", description = "辨別磚塊上的顏色和圖案，\n訓練快速轉換思考力。", defaultLevels = new int[]{1,5,11} },
    new LocalGameInfo(){ name = "v011_mostcolor", t_id = 37, scope = "v", nameChinese = "彩色電視", description = "辨別電視畫面的主導顏色，\n訓練色彩辨別的能力。", isPro = true, defaultLevels = new int[]{1,7,12} },
    new LocalGameInfo(){ name = "e012_otherhalf", t_id = 38, scope = "e", nameChinese = "魚樂無窮", description = "將適當的鯉魚配成一對，\n訓練多項條件處理能力。", isPro = true, defaultLevels = new int[]{1,6,11} },
    new LocalGameInfo(){ name = "a013_dropcard", t_id = 39, scope = "a", nameChinese = "昔日光影", description = "點選正確的底片，\n訓練對移動物件的即時反應。", defaultLevels = new int[]{1,7,16} },
    new LocalGameInfo(){ name = "m017_embroidery", t_id = 45, scope = "m", nameChinese = "中華刺繡", description = "辨認不同的刺繡，\n訓練瞬間記憶力。", isPro = true, defaultLevels = new int[]{1,9,19} },
    new LocalGameInfo(){ name = "a016_quickeye", t_id = 46, scope = "a", nameChinese = "採蜂蜜", description = "採集正確的蜂蜜，\n訓練專注力和過濾訊息的能力。", isPro = true, defaultLevels = new int[]{1,7,13} },
    
};

    /// <summary>
    /// Two questionnaires: the first asks an emotion question and a sleep-hours question, the
    /// second a single emotion question about the training. Each question takes its choices from a
    /// shared PublicString array.
    /// </summary>
    public LocalQuestionnireInfo[] localQuestionireInfos = new LocalQuestionnireInfo[]{
        new LocalQuestionnireInfo()
        {
            localQuestionInfos = new LocalQuestionInfo[]{
                new LocalQuestionInfo(){ question = "你現在的心情如何？", type = QuestionType.emotion, choices = PublicString.EmotionString },
                new LocalQuestionInfo(){ question = "你每晚睡多久？(小時)", type = QuestionType.sleep, choices = PublicString.SleepHourString }
            },
        },
        new LocalQuestionnireInfo()
        {
            localQuestionInfos = new LocalQuestionInfo[]{
                new LocalQuestionInfo(){ question = "你進行訓練後的感覺如何？", type = QuestionType.emotion, choices = PublicString.EmotionString },
            },
        },
    };

    /// <summary>
    /// Store product IDs for the one-month, six-month and one-year subscriptions.
    /// </summary>
    public PurchaseItemIdGroup purchaseItemIdGroup = new PurchaseItemIdGroup()
    {
        monthProductId = "1monthsubscription",
        sixMonthProuductId = "6monthsubscription",
        yearProductId = "1yearsubscription"
    };

    /// <summary>
    /// Exact, case-sensitive comparison; returns the first matching entry, or null when nothing
    /// matches, including for a null name.
    /// </summary>
    public LocalGameInfo GetLocalTrainingInfo(string game_name)
    {
        for (int i = 0; i < training_infos.Length; i++)
        {
            if (training_infos[i].name == game_name)
            {
                return training_infos[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null without touching localData when gameName is not in the catalogue. On a match it
    /// fetches the member's group and writes the catalogue entry into it, so the member must return
    /// a non-null group for every catalogued game or the assignment throws.
    /// </summary>
    public GameInfoGroupVO GetGameInfoGroupVOByGameName(string gameName)
    {
        GameInfoGroupVO result = null;
        for (int i = 0; i < training_infos.Length; i++)
        {
            if (training_infos[i].name == gameName)
            {
                result = localData.currentMember.GetGameInfoGroupVOByName(gameName);
                result.localTrainingInfo = training_infos[i];
                // Stop at the first match.
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Builds one group per catalogue entry from the current member, attaches the entry, then
    /// sorts. Returns null only when the catalogue is empty.
    /// </summary>
    public GameInfoGroupVO[] GetGameInfoGroupVOsSortByProAndBeta()
    {
        if (training_infos.Length > 0)
        {
            List<GameInfoGroupVO> game_info_groups = new List<GameInfoGroupVO>();
            for (int i = 0; i < training_infos.Length; i++)
            {
                GameInfoGroupVO game_info = localData.currentMember.GetGameInfoGroupVOByName(training_infos[i].name);
                // The comparer reads localTrainingInfo, so every group needs it attached before
                // the sort.
                game_info.localTrainingInfo = training_infos[i];
                game_info_groups.Add(game_info);
            }
            // Games share scope m when both have that scope. Example: m006_memorycard (t_id 13,
            // not pro) sorts before m014_sushimi (t_id 25, pro) because non-pro comes first. m006
            // and m010_hiking (t_id 19), both non-pro, fall back to t_id, so 13 comes before 19.
            // List.Sort is not stable, but the distinct t_ids keep the order fixed.
            game_info_groups.Sort(delegate (GameInfoGroupVO a, GameInfoGroupVO b) {
                if ((int)Enum.Parse(typeof(PublicEnum.ScopeKeyShort), a.localTrainingInfo.scope) < (int)Enum.Parse(typeof(PublicEnum.ScopeKeyShort), b.localTrainingInfo.scope))
                {
                    return -1;
                }
                else if ((int)Enum.Parse(typeof(PublicEnum.ScopeKeyShort), a.localTrainingInfo.scope) > (int)Enum.Parse(typeof(PublicEnum.ScopeKeyShort), b.localTrainingInfo.scope))
                {
                    return 1;
                }
                else
                {
                    // Same pro and beta flags: t_id ascending decides, and equal t_ids give 0.
                    if (a.localTrainingInfo.isBeta == b.localTrainingInfo.isBeta && a.localTrainingInfo.isPro == b.localTrainingInfo.isPro)
                    {
                        if (a.localTrainingInfo.t_id < b.localTrainingInfo.t_id)
                        {
                            return -1;
                        }
                        else if (a.localTrainingInfo.t_id > b.localTrainingInfo.t_id)
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        // Tier rank is non-pro, then pro, then beta. a goes first when it is
                        // non-pro and b is pro or beta, or when a is pro and b is beta. The next
                        // test is the mirror case that puts b first.
                        if ((!a.localTrainingInfo.isPro && (b.localTrainingInfo.isPro || b.localTrainingInfo.isBeta)) || (a.localTrainingInfo.isPro && b.localTrainingInfo.isBeta))
                        {
                            return -1;
                        }
                        if ((!b.localTrainingInfo.isPro && (a.localTrainingInfo.isPro || a.localTrainingInfo.isBeta)) || (b.localTrainingInfo.isPro && a.localTrainingInfo.isBeta))
                        {
                            return 1;
                        }
                    }
                }
                return 0;
            });
            return game_info_groups.ToArray();
        }
        return null;
    }

    /// <summary>
    /// Keeps catalogue order and returns a new array; the array is empty rather than null when
    /// every entry is beta.
    /// </summary>
    public LocalGameInfo[] GetNotBetaLocalTrainingInfos()
    {
        List<LocalGameInfo> game_infos = new List<LocalGameInfo>();
        for(int i = 0; i < training_infos.Length; i++)
        {
            if(!training_infos[i].isBeta)
            {
                game_infos.Add(training_infos[i]);
            }
        }
        return game_infos.ToArray();
    }
}

/// <summary>
/// One questionnaire as an ordered set of questions.
/// </summary>
public class LocalQuestionnireInfo
{
    public LocalQuestionInfo[] localQuestionInfos;
}

/// <summary>
/// A question's text, its QuestionType and the choice strings offered for it.
/// </summary>
public class LocalQuestionInfo
{
    public string question;
    public QuestionType type;
    public string[] choices;
}
