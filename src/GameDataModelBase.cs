/*
 * A generic singleton base for a game's data model, where each subclass passes itself as T so that
 * instance has the subclass type. Awake stores the latest instance. The read-only properties
 * forward to the protected gameSettings, which a subclass must assign before they are read, or
 * they throw NullReferenceException. Public counters hold the state of the current session.
 * LoadDatas copies dictionary entries into fields whose names match the keys.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;



public class GameDataModelBase<T> : MonoBehaviour where T : GameDataModelBase<T>
{
    public static T instance { get; set; }

    //--- xxx_Game
    /// <summary>
    /// 每個遊戲的json:\Assets\IQ Training Games\xxx_Game\Resources\Languages\Level_Setting.json
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> levelSetting;

    public Dictionary<string, Dictionary<string, string>> inGameLevelSetting;
    /// <summary>
    /// gameSettings.t_name 中文遊戲名稱
    /// </summary>
    public string gameChineseName
    {
        get { return gameSettings.nameChinese; }
    }

    /// <summary>
    /// gameSettings.scope 此遊戲類別 : short_term_memory(短期記憶) | myopia_training(近視訓練) | spatial_math(空間與數學) | intelligence_training(智能訓練) | relaxation_training(舒壓訓練)
    /// </summary>
    public string gameScope
    {
        get { return gameSettings.scope; }
    }

    /// <summary>
    /// gameSettings.scope 此遊戲類別的中文 : 短期記憶 | 近視訓練 | 空間與數學 | 智能訓練 | 舒壓訓練
    /// </summary>
    public string gameScopeChinese
    {
        // Looks up the scope in CommonUI's table. A scope missing from the table throws
        // KeyNotFoundException.
        get { return GameCommonUI.CommonUI.instance.scopeChinese[gameSettings.scope]; }
    }

    /// <summary>
    /// gameSettings.t_id 可以對應Server [我的訓練]api.t_name ==途中省略此步驟==> [我的訓練]game_controller.cs.typeAmount_train.sceneName
    /// </summary>
    public int tId
    {
        get { return gameSettings.t_id; }
    }

    /// <summary>
    /// gameSettings.name
    /// </summary>
    public string tName
    {
        get { return gameSettings.name; }
    }

    protected LocalGameInfo gameSettings;
    public bool hasIdleChecker
    {
        get { return gameSettings.hasIdleChecker; }
    }

    //遊戲icon
    protected Sprite _gameIcon;
    public Sprite gameIcon
    {
        get { return _gameIcon; }
    }

    public List<GameStatisticRecord> stats;

    //---xxx_GameManager
    public TrainingProgress currentTrainingProgress;
    public int currentLevel;
    public int currentStage;
    public int currentQuestion;
    public int correctQuestion;
    public int currentScore;
    public int stageScore;
    public int stageScoreLimit;
    public int targetScore;
    public int highestSelfScore;
    public int combo;
    public int highestCombo;
    public float gameStartTime;
    public float gameEndTime;

    void Awake()
    {
        instance = (T)this;
    }

    /// <summary>
    /// For each non-null entry, it looks for an instance field, public or not, named exactly like
    /// the key. Properties and unknown keys are skipped. It writes to the static instance rather
    /// than this object. Convert.ChangeType converts the value, so a long 3 can fill an int field.
    /// A value that is neither of the field's type nor IConvertible into it throws
    /// InvalidCastException.
    /// </summary>
    public void LoadDatas(Dictionary<string, object> datas)
    {
        if (datas != null && datas.Count > 0)
        {
            foreach (KeyValuePair<string, object> element in datas)
            {
                if (element.Value != null)
                {
                    System.Reflection.FieldInfo fieldInfo = instance.GetType().GetField(element.Key, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public
| System.Reflection.BindingFlags.Instance);
                    if (fieldInfo != null)
                        fieldInfo.SetValue(instance, System.Convert.ChangeType(element.Value, fieldInfo.FieldType));
                }
            }
        }
    }
}
