/*
 * Holds the per-session settings and counters for the click-by-order game. The data loaded by the
 * base class's LoadDatas must be in place first, because BasicSetup reads the level's thresholds
 * and score ratios from levelSetting, keyed by the server level, and then picks a target score for
 * the active engine. UpdateStageLevelData later reads the star count and star range for one stage
 * from inGameLevelSetting, clamping bad values. It depends on maxLevel and maxPresetStageLevel,
 * which BasicSetup sets. InitGameData resets the counters and rebuilds the statistics list.
 */
using System.Collections.Generic;
using System.Globalization;
using PelraVio;
using UnityEngine;
using UnityEngine.Events;

namespace m013_clickbyorder {
  /// <summary>
  /// Marked serializable so the event can be shown and wired in Unity's inspector.
  /// </summary>
  [System.Serializable]
  public class OnStarClickedEvent : UnityEvent<StarView, UnityEngine.EventSystems.PointerEventData> { }

  public class GameDataModel : GameDataModelBase<GameDataModel> {
    int _starNum;
    int _starRange;
    int _correctToLevelUp;
    int _wrongToLevelDown;
    int _correctBonus;
    public int stageLevel;
    int _maxLevel;
    float _questionTime;
    int _maxScore;
    int _oneStarScore;
    int _twoStarScore;
    int _threeStarScore;
    int _baseScore;
    int _totalQuestion;

    /// <summary>
    /// This is the number of entries in inGameLevelSetting, set by LoadLevelSettingData. It is the
    /// upper bound when UpdateStageLevelData clamps a stage level, and it stays zero until
    /// BasicSetup runs.
    /// </summary>
    int maxPresetStageLevel;

    int _questionToHideHint;
    float _changeColorWaitTime;

    public int consecutiveCorrect;
    public int consecutiveWrong;
    public int highestOrderNum;
    public int highestReverseOrderNum;

    public int starNum {
      get {
        return _starNum;
      }
    }
    public int starRange {
      get {
        return _starRange;
      }
    }
    public int correctToLevelUp {
      get {
        return _correctToLevelUp;
      }
    }
    public int wrongToLevelDown {
      get {
        return _wrongToLevelDown;
      }
    }
    public int correctBonus
    {
      get { return _correctBonus; }
    }
    public int maxLevel {
      get {
        return _maxLevel;
      }
    }
    public float questionTime {
      get {
        return _questionTime;
      }
    }

    public int maxScore {
      get {
        return _maxScore;
      }
    }
    public int oneStarScore {
      get {
        return _oneStarScore;
      }
    }
    public int twoStarScore {
      get {
        return _twoStarScore;
      }
    }

    public int threeStarScore {
      get {
        return _threeStarScore;
      }
    }
    
    public int baseScore
    {
      get { return _baseScore; }
    }

    public int totalQuestion {
      get {
        return _totalQuestion;
      }
    }

    public int questionToHideHint {
      get {
        return _questionToHideHint;
      }
    }

    public float changeColorWaitTime {
      get {
        return _changeColorWaitTime;
      }
    }

    [Header("Drag Ref To Here")]
    [SerializeField] Sprite _hudIcon;
    public Sprite hudIcon {
      get {
        return _hudIcon;
      }
    }

    public TrainingGameEndData trainingEndData;

    public void InitGameData() {
      InitGameVar();
      InitRecordStatistics();
    }

    /// <summary>
    /// The order matters: SetTargetScore reads _twoStarScore, which LoadLevelSettingData must set
    /// first.
    /// </summary>
    public void BasicSetup(int serverLevel) {
      LoadLevelSettingData(serverLevel);
      SetTargetScore();
    }

    public TrainingProgress GetTrainingProgress() {
      if (currentTrainingProgress != null) {
        return currentTrainingProgress;
      }
      else {
        return null;
      }
    }

    private void InitGameVar() {
      currentScore = 0;
      targetScore = 0;
      currentQuestion = 0;
      correctQuestion = 0;
      combo = 0;
      highestCombo = 0;
      // The hint threshold is fixed here rather than read from the level settings.
      _questionToHideHint = 5;
      consecutiveCorrect = consecutiveWrong = highestOrderNum = highestReverseOrderNum = 0;
    }

    void InitRecordStatistics() {
      // A new list is built on each call, so calling InitGameData again does not pile up duplicate
      // records. Each record gets only a type, a unit and a direction here.
      stats = new List<GameStatisticRecord>();

      {
        var item = new GameStatisticRecord();
        item.type = "答對題數";
        item.unit = "題";
        item.isLargerBetter = true;
        stats.Add(item);

        item = new GameStatisticRecord();
        item.type = "最高順序星數";
        item.unit = "顆";
        item.isLargerBetter = true;
        stats.Add(item);

        item = new GameStatisticRecord();
        item.type = "最高倒序星數";
        item.unit = "顆";
        // Like the two entries above, this statistic is flagged as larger-is-better.
        item.isLargerBetter = true;
        stats.Add(item);
      }
    }

    void LoadLevelSettingData(int serverLevel) {
      currentLevel = serverLevel;

      // Every lookup uses the server level as a string key. A missing level or key throws, and
      // int.Parse uses the device's current culture.
      _correctToLevelUp = int.Parse(levelSetting[serverLevel.ToString()]["CorrectToLevelUp"]);
      _wrongToLevelDown = int.Parse(levelSetting[serverLevel.ToString()]["WrongToLevelDown"]);
      stageLevel = int.Parse(levelSetting[serverLevel.ToString()]["StartLevel"]);
      _maxLevel = int.Parse(levelSetting[serverLevel.ToString()]["MaxLevel"]);
      _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
      _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
      // The ratio is parsed with InvariantCulture so a decimal point reads the same on any locale.
      // The result is floored: LevelDown "0.5" with MaxScore 1000 gives 500.
      _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
      _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
      _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
      _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
      _correctBonus = int.Parse(levelSetting[serverLevel.ToString()]["CorrectBonus"]);
      // This gives 0 when inGameLevelSetting is null.
      maxPresetStageLevel = DetermineMaxStageLevel();
      _changeColorWaitTime = 0.25f;
    }

    /// <summary>
    /// A stage level outside 1..maxPresetStageLevel is logged and clamped: with 10 preset stages,
    /// 12 becomes 10 and 0 becomes 1.
    /// </summary>
    public void UpdateStageLevelData(int _stageLevel) {
      //--- Stage Level Edge Check
      if (_stageLevel <= 0 || _stageLevel > maxPresetStageLevel) {
        Debug.LogError("Error on StageLevel, Auto Clamped to prevent error!");
        _stageLevel = Mathf.Clamp(_stageLevel, 1, maxPresetStageLevel);
      }

      //--- Update Level
      if (_stageLevel <= maxLevel) {
        _starNum = int.Parse(inGameLevelSetting[_stageLevel.ToString()]["StarNum"]);
        _starRange = int.Parse(inGameLevelSetting[_stageLevel.ToString()]["StarRange"]);

        // A range of 0 or less is clamped up to 1, since the value is below the minimum.
        if (_starRange <= 0) {
          Debug.LogError("Error on starRange, Auto Clamped to prevent error!");
          _starRange = Mathf.Clamp(_starRange, 1, _starNum);
        }

        // This keeps 1 <= starNum <= starRange. For example, starNum 8 with range 5 becomes 5, and
        // after a range was forced to 1, any starNum above it becomes 1.
        if (_starNum <= 0 || _starNum > _starRange) {
          Debug.LogError("Error on starNum, Auto Clamped to prevent error!");
          _starNum = Mathf.Clamp(_starNum, 1, _starRange);
        }

      }
    }

    int DetermineMaxStageLevel() {
      if (inGameLevelSetting != null)
        return inGameLevelSetting.Count;
      else
        return 0;
    }

    /// <summary>
    /// The normal and replay engines aim for the two-star threshold. Training takes its target from
    /// the training progress, and reading .Value throws if that target has no value. Any other
    /// engine gets 0.
    /// </summary>
    void SetTargetScore() {
      if (GameGM.instance.currentGameEngine == GameController.GameEngine.normal) {
        targetScore = _twoStarScore;
      }

      else if (GameGM.instance.currentGameEngine == GameController.GameEngine.replay) {
        targetScore = _twoStarScore;
      }

      else if (GameGM.instance.currentGameEngine == GameController.GameEngine.training) {
        targetScore = currentTrainingProgress.target.Value;
      }

      else {
        targetScore = 0;
      }
    }
  }
}
