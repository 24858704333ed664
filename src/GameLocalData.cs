/*
 * Supplies per-level score thresholds for a game and turns a score into a bonus experience rate.
 * Level data is a JSON document with LevelData and InGameLevelData maps; it comes from a
 * downloaded copy cached by DataUpdate when there is one, or else from a bundled Resources text
 * asset. LoadSetting parses it once per game name, and RemoveCache forces a reparse on the next
 * lookup. Each threshold getter loads as needed, then falls back to a fixed default when the level
 * or key is missing.
 */
using ELLEVO;
using System.Collections.Generic;
using System.Globalization;
using PelraVio;

public static class PathUtility
{
    public static string GetFilePath(string path)
    {
        string fileProtocol = "file://";
        if (!path.StartsWith(fileProtocol))
            return fileProtocol + path;
        else
            return path;
    }
}

public class GameLocalData
{
    public static string levelSettingVersion = null;

    /// <summary>
    /// Downloaded JSON text by game name; an entry here takes priority over the bundled asset in
    /// LoadSetting.
    /// </summary>
    public static Dictionary<string, string> downloadCacheLevelSetting = new Dictionary<string, string>();

    /// <summary>
    ///  遊戏在开始阶段 尝试读取最新数据 persistentDataPath/游戏KEY.json
    ///  如果读取成功，会优先使用读取的数据
    /// </summary>
    /// <param name="t_name"></param>
    /// <param name="onDataUpdated"></param>
    public static void DataUpdate(string t_name, System.Action onDataUpdated)
    {
        // Reads persistentDataPath/t_name.json through the URL download; an empty or failed read
        // leaves the cache and parsed tables as they were, and the callback still runs.
        GameDebugModeServer.instance.StartDownloadFile(PathUtility.GetFilePath(UnityEngine.Application.persistentDataPath + "/" + t_name + ".json"), (s) =>
        {

            if (!string.IsNullOrEmpty(s))
            {
                if (downloadCacheLevelSetting.ContainsKey(t_name))
                {
                    downloadCacheLevelSetting[t_name] = s;
                }
                else
                {
                    downloadCacheLevelSetting.Add(t_name, s);
                }

                // LoadSetting does nothing when this game is already the loaded one, so new text
                // then takes effect only after RemoveCache.
                LoadSetting(t_name);
            }

            if (onDataUpdated != null)
            {
                onDataUpdated();
            }
        });

    }

    /// <summary>
    /// 应该在每次进入游戏页面时调用一次
    /// </summary>
    public static void RemoveCache()
    {
        // Clearing the name makes the next LoadSetting parse again even for the same game; the
        // tables keep their old contents until then.
        curLevelDataGameName = null;
    }

    /// <summary>
    /// Name of the game whose data is now parsed; set only after a parse returns a result.
    /// </summary>
    private static string curLevelDataGameName;

    //level对应的相关配置 如MaxScore Excellent LevelUp LevelDown
    public static Dictionary<string, Dictionary<string, string>> levelSetting = new Dictionary<string, Dictionary<string, string>>();

    //ingame level对应的相关配置
    public static Dictionary<string, Dictionary<string, string>> inGameLevelSetting = new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// 加载设定数据 
    /// </summary>
    /// <param name="t_name"></param>
    public static void LoadSetting(string t_name)
    {
        if (curLevelDataGameName != t_name)
        {
            // 优先使用下载的数据
            string data = null;

            if (downloadCacheLevelSetting.ContainsKey(t_name))
            {
                data = downloadCacheLevelSetting[t_name];
            }
            else
            {
                UnityEngine.TextAsset asset = UnityEngine.Resources.Load("GameFolders/" + t_name + "/level_data", typeof(UnityEngine.TextAsset)) as UnityEngine.TextAsset;
                if (asset != null)
                {
                    data = asset.text;
                }
            }


            // Only a non-null result replaces the tables, so a failed parse keeps the previous
            // game's data and leaves the name unset, causing a retry on the next call; both
            // top-level keys must be present or the indexer throws.
            var dic = JsonHandler.Deserialize<Dictionary<string, Dictionary<string, Dictionary<string, string>>>>(data);
            if (dic != null)
            {
                levelSetting = dic["LevelData"];
                inGameLevelSetting = dic["InGameLevelData"];
                curLevelDataGameName = t_name;
            }
        }
    }

    public static int GetMaxScore(string gameName, int level)
    {
        LoadSetting(gameName);
        // Levels are keyed by their decimal string, so level 3 looks up "3".
        if (levelSetting.ContainsKey(level.ToString()))
        {
            if (levelSetting[level.ToString()].ContainsKey("MaxScore"))
            {
                return int.Parse(levelSetting[level.ToString()]["MaxScore"]);
            }
        }
        // The huge default makes every threshold product large, so a missing MaxScore yields a
        // bonus rate of 0 for ordinary scores.
        return 999999999;
    }

    public static float GetExcellent(string gameName, int level)
    {
        LoadSetting(gameName);
        if (levelSetting.ContainsKey(level.ToString()))
        {
            if (levelSetting[level.ToString()].ContainsKey("Excellent"))
            {
                // Excellent, LevelUp and LevelDown are fractions of MaxScore, written with a dot
                // decimal. Their defaults are 1, 0.6 and 0.3.
                return float.Parse(levelSetting[level.ToString()]["Excellent"], CultureInfo.InvariantCulture);
            }
        }
        return 1;
    }

    public static float GetLevelUp(string gameName, int level)
    {
        LoadSetting(gameName);
        if (levelSetting.ContainsKey(level.ToString()))
        {
            if (levelSetting[level.ToString()].ContainsKey("LevelUp"))
            {
                return float.Parse(levelSetting[level.ToString()]["LevelUp"], CultureInfo.InvariantCulture);
            }
        }
        return 0.6f;
    }

    public static float GetLevelDown(string gameName, int level)
    {
        LoadSetting(gameName);
        if (levelSetting.ContainsKey(level.ToString()))
        {
            if (levelSetting[level.ToString()].ContainsKey("LevelDown"))
            {
                return float.Parse(levelSetting[level.ToString()]["LevelDown"], CultureInfo.InvariantCulture);
            }
        }
        return 0.3f;
    }

    /// <summary>
    /// 计算 bouns exp 对应的参数
    /// </summary>
    /// <param name="marks"></param>
    public static float GetStarBounsExpRate(string gameName, int level, float marks)
    {
        var max = GetMaxScore(gameName, level);

        // Example with MaxScore 1000 and default fractions: marks 950 do not beat 1000 but beat
        // 600, giving 0.06; marks of exactly 1000 also give 0.06 because each comparison is
        // strict.
        if (marks > max * GetExcellent(gameName, level))
        {
            return 0.1f;
        }
        else if (marks > max * GetLevelUp(gameName, level))
        {
            return 0.06f;
        }
        else if (marks > max * GetLevelDown(gameName, level))
        {
            return 0.04f;
        }
        return 0f;
    }
}
