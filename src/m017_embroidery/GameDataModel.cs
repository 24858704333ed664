/*
 * Holds the settings for one level and the counters for one run of the game. InitGameData resets
 * the score, question and combo counters and rebuilds the statistics list. BasicSetup then parses
 * the chosen level's entries from levelSetting into the private fields and sets targetScore from
 * them. GameGM calls LoadDatas, then InitGameData, then BasicSetup, so levelSetting is filled
 * before BasicSetup parses it. Most fields are read-only to other code through the matching
 * properties.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace m017_embroidery
{
    /// <summary>
    /// levelSetting, currentScore, targetScore, stats, currentTrainingProgress and the other run
    /// counters used here are members of GameDataModelBase.
    /// </summary>
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        #region Original Data
        /// <summary>
        /// Counts parsed from the level's BottomPool, ColorPool, MiddlePool and TopPool entries.
        /// </summary>
        int _bottomPool;
        int _colorPool;
        int _middlePool;
        int _topPool;

        int _totalQuestion;

        /// <summary>
        /// Parsed from the level's MaxDifference and MinDifference entries.
        /// </summary>
        int _maxDifference;
        int _minDifference;

        float _eachTimer;
        public List<Color> colorList;

        int _maxComboCount;
        int _comboBaseBonus;
        int _comboPlusBonus;
        public int stageLevel;
        int _maxLevel;
        float _questionTime;
        int _maxScore;
        /// <summary>
        /// The three star thresholds are absolute scores: a fraction from the level data multiplied
        /// by _maxScore and floored.
        /// </summary>
        int _oneStarScore;
        int _twoStarScore;
        int _threeStarScore;
        int _baseScore;
        int _reactGapBonus;
        float _minReactTime;
        float _maxReactTime;
        float _reactGap;
        #endregion 
        
        #region Settable without json
        /// <summary>
        /// Drag ref to here
        /// </summary>
        [Header("Drag Ref To Here")]
        [SerializeField] Sprite _hudIcon;
        #endregion

        public TrainingGameEndData trainingEndData;

        #region Property
        public int bottomPool { get { return _bottomPool; } }
        public int colorPool { get { return _colorPool; } }
        public int middlePool { get { return _middlePool; } }
        public int topPool { get { return _topPool; } }
        public int maxDifference { get { return _maxDifference; } }
        public int minDifference { get { return _minDifference; } }

        public int totalQuestion { get { return _totalQuestion; } }

        public int maxComboCount { get { return _maxComboCount; } }
        public int comboBaseBonus { get { return _comboBaseBonus; } }
        public int comboPlusBonus { get { return _comboPlusBonus; } }

        public int maxLevel { get { return _maxLevel; } }
        public float questionTime { get { return _questionTime; } }

        public int maxScore { get { return _maxScore; } }
        public int oneStarScore { get { return _oneStarScore; } }
        public int twoStarScore { get { return _twoStarScore; } }
        public int threeStarScore { get { return _threeStarScore; } }

        public int baseScore { get { return _baseScore; } }
        public int reactGapBonus { get { return _reactGapBonus; } }
        public float minReactTime { get { return _minReactTime; } }
        public float maxReactTime { get { return _maxReactTime; } }
        public float reactGap { get { return _reactGap; } }

        public Sprite hudIcon { get { return _hudIcon; } }
        #endregion
        #region Temp Var
        /// <summary>
        /// Both are reset to 4 by each InitGameData call.
        /// </summary>
        public int totalElement;
        public int maxSameAnswer;
        #endregion
        /// <summary>
        /// GameGM calls this after LoadDatas and before BasicSetup, so every run starts with zeroed
        /// counters and a fresh statistics list.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        #region Training Mode
        /// <summary>
        /// The order matters: SetTargetScore reads _twoStarScore, which LoadLevelSettingData sets.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }

        /// <summary>
        /// Returns currentTrainingProgress as it stands, or null when it has not been set.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
            {
                return currentTrainingProgress;
            }
            else
            {
                return null;
            }
        }
        #endregion
        #region 遊戲初始化設置
        void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;

            currentQuestion = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;

            totalElement = 4;
            maxSameAnswer = 4;
        }

        /// <summary>
        /// A new list is built on each call, so calling it again replaces the three records instead
        /// of adding duplicates. They are added in this order: questions answered correctly,
        /// highest streak of correct answers, and average reaction time in seconds.
        /// </summary>
        void InitRecordStatistics()
        {
            stats = new List<GameStatisticRecord>();
            GameStatisticRecord stat_correct = new GameStatisticRecord();
            stat_correct.type = "答對題數";
            stat_correct.unit = "題";
            stat_correct.isLargerBetter = true;
            stats.Add(stat_correct);

            GameStatisticRecord stat_highestCombo = new GameStatisticRecord();
            stat_highestCombo.type = "最高連對";
            stat_highestCombo.unit = "題";
            stat_highestCombo.isLargerBetter = true;
            stats.Add(stat_highestCombo);

            GameStatisticRecord stat_avgReactTime = new GameStatisticRecord();
            stat_avgReactTime.type = "平均反應時間";
            stat_avgReactTime.unit = "秒";
            // A lower average reaction time counts as better, unlike the other two records.
            stat_avgReactTime.isLargerBetter = false;
            stats.Add(stat_avgReactTime);
        }
        /// <summary>
        /// Every field is required; a missing key or text that will not parse throws, leaving
        /// earlier fields set. Decimals are read with a dot, whatever the device's locale.
        /// </summary>
        void LoadLevelSettingData(int serverLevel)
        {
            // currentLevel is assigned before any parsing, so it holds the new level even when a
            // later parse throws.
            currentLevel = serverLevel;
            // levelSetting is indexed by the level number as a string, so level 7 looks up "7"; a
            // level without an entry throws here.
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            // The EachTimer entry is stored in _questionTime.
            _questionTime = float.Parse(levelSetting[serverLevel.ToString()]["EachTimer"], CultureInfo.InvariantCulture);
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // maxScore reads _maxScore, which is set on the line above. With MaxScore 1000 and
            // LevelDown "0.35", 0.35 × 1000 = 350 is floored to 350. If the float product falls
            // just under a whole number, flooring drops it one point lower.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _reactGapBonus = int.Parse(levelSetting[serverLevel.ToString()]["ReactGapBonus"]);
            _minReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MinReactTime"], CultureInfo.InvariantCulture);
            _maxReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MaxReactTime"], CultureInfo.InvariantCulture);
            _reactGap = float.Parse(levelSetting[serverLevel.ToString()]["ReactGap"], CultureInfo.InvariantCulture);
            _maxComboCount = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);
            _colorPool = int.Parse(levelSetting[serverLevel.ToString()]["ColorPool"]);
            _bottomPool = int.Parse(levelSetting[serverLevel.ToString()]["BottomPool"]);
            _middlePool = int.Parse(levelSetting[serverLevel.ToString()]["MiddlePool"]);
            _topPool = int.Parse(levelSetting[serverLevel.ToString()]["TopPool"]);
            _minDifference = int.Parse(levelSetting[serverLevel.ToString()]["MinDifference"]);
            _maxDifference = int.Parse(levelSetting[serverLevel.ToString()]["MaxDifference"]);

        }

        /// <summary>
        /// Normal and replay runs aim for the two-star score. A training run aims for the target in
        /// its training progress. Every other engine, the interactive tutorial among them, gets 0.
        /// </summary>
        void SetTargetScore()
        {
            // The engine is read from the GameGM singleton, so GameGM.Awake must have run first.
            if (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.normal)
            {
                targetScore = _twoStarScore;
            }
            else if (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.replay)
            {
                targetScore = _twoStarScore;
            }
            else if (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.training)
            {
                // currentTrainingProgress must be set before a training run, or this line throws.
                targetScore = currentTrainingProgress.target.Value;
            }
            else
            {
                targetScore = 0;
            }
        }


        #endregion
    }
}
