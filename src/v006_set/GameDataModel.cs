/*
 * Holds one round's level parameters and running game variables for the mushroom game. GameGM
 * calls LoadDatas, then InitGameData, then BasicSetup. InitGameData zeroes the counters (target
 * score included) and rebuilds the three statistic records. BasicSetup parses one level's entry
 * from levelSetting into the private fields and picks the target score. That order matters,
 * because running InitGameData after BasicSetup would reset targetScore to 0.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using PelraVio;

namespace v006_set
{
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        int _colorPoolNum;
        public int colorPoolNum { get { return _colorPoolNum; } }
        int _shapePoolNum;
        public int shapePoolNum { get { return _shapePoolNum; } }
        int _patternPoolNum;
        public int patternPoolNum { get { return _patternPoolNum; } }
        int _numPoolNum;
        public int numPoolNum { get { return _numPoolNum; } }
        /// <summary>
        /// Unlike the other values, these three mushroom counts keep their field defaults (12, 4
        /// and 3), because LoadLevelSettingData never overwrites them.
        /// </summary>
        int _maxMushroomNum = 12;
        public int maxMushroomNum { get { return _maxMushroomNum; } }
        int _minMushroomNum = 4;
        public int minMushroomNum { get { return _minMushroomNum; } }
        int _clickMushroomNum = 3;
        public int clickMushroomNum { get { return _clickMushroomNum; } }
        int _startLimit;
        public int startLimit { get { return _startLimit; } }
        int _maxLimit;
        public int maxLimit { get { return _maxLimit; } }
        int _totalQuestion;
        public int totalQuestion { get { return _totalQuestion; } }
        int _maxComboCount;
        public int maxComboCount { get { return _maxComboCount; } }
        int _comboBaseBonus;
        public int comboBaseBonus { get { return _comboBaseBonus; } }
        int _comboPlusBonus;
        public int comboPlusBonus { get { return _comboPlusBonus; } }
        float _questionTime;
        public float questionTime { get { return _questionTime; } }
        float _timeLimit;
        public float timeLimit { get { return _timeLimit; } }
        int _maxScore;
        public int maxScore { get { return _maxScore; } }
        int _oneStarScore;
        public int oneStarScore { get { return _oneStarScore; } }
        int _twoStarScore;
        public int twoStarScore { get { return _twoStarScore; } }
        int _threeStarScore;
        public int threeStarScore { get { return _threeStarScore; } }
        int _baseScore;
        public int baseScore { get { return _baseScore; } }
        int _timeGapBonus;
        public int timeGapBonus { get { return _timeGapBonus; } }
        float _minTime;
        public float minTime { get { return _minTime; } }
        float _maxTime;
        public float maxTime { get { return _maxTime; } }
        float _timeGap;
        public float timeGap { get { return _timeGap; } }

        /// <summary>
        /// Assigned in the Inspector; the code here never sets it.
        /// </summary>
        [Header("Drag Ref To Here")]
        [SerializeField]
        Sprite _hudIcon;
        public Sprite hudIcon { get { return _hudIcon; } }

        public TrainingGameEndData trainingEndData;

        // Game level data setting

        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }

        /// <summary>
        /// Returns currentTrainingProgress as it stands, so a caller gets null whenever that field
        /// is null.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
            {
                return currentTrainingProgress;
            }

            return null;
        }

        #region InitFunctions

        void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;
        }

        /// <summary>
        /// Builds a new list on each call so statistics from an earlier round don't carry over. The
        /// three records are added in a fixed order, each with isLargerBetter true, so a reader
        /// going by position sees them in that order.
        /// </summary>
        void InitRecordStatistics()
        {
            stats = new List<GameStatisticRecord>();

            GameStatisticRecord correct = new GameStatisticRecord();
            correct.type = "答對題數";
            correct.unit = " 組蘑菇";
            correct.isLargerBetter = true;
            stats.Add(correct);

            GameStatisticRecord combo = new GameStatisticRecord();
            combo.type = "最高連對";
            combo.unit = "題";
            combo.isLargerBetter = true;
            stats.Add(combo);

            GameStatisticRecord accCount = new GameStatisticRecord();
            accCount.type = "準確度";
            accCount.unit = "%";
            accCount.isLargerBetter = true;
            stats.Add(accCount);
        }

        #endregion

        /// <summary>
        /// Reads every value from the levelSetting entry keyed by the level number as text, so
        /// level 7 uses key "7" and that entry must hold every column named here. int.Parse and
        /// float.Parse throw on text they cannot parse. Floats use InvariantCulture, so "0.5" reads
        /// as one half even where the device culture writes decimals with a comma.
        /// </summary>
        void LoadLevelSettingData(int serverLevel)
        {
            currentLevel = serverLevel;
            _startLimit = int.Parse(levelSetting[serverLevel.ToString()]["StartLimit"]);
            _maxLimit = int.Parse(levelSetting[serverLevel.ToString()]["MaxLimit"]);

            _colorPoolNum = int.Parse(levelSetting[serverLevel.ToString()]["MushroomColorPool"]);
            _shapePoolNum = int.Parse(levelSetting[serverLevel.ToString()]["MushroomShapePool"]);
            _patternPoolNum = int.Parse(levelSetting[serverLevel.ToString()]["MushroomPatternPool"]);
            _numPoolNum = int.Parse(levelSetting[serverLevel.ToString()]["MushroomNumPool"]);

            // MaxScore is parsed before the star thresholds because they multiply by the maxScore
            // property, which reads this field.
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // Each threshold is a fraction of MaxScore rounded down. MaxScore 1000 with LevelDown
            // "0.5" gives 500, while MaxScore 999 with "0.5" gives FloorToInt(499.5) = 499.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            _timeLimit = float.Parse(levelSetting[serverLevel.ToString()]["TimeLimit"], CultureInfo.InvariantCulture);

            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);

            _maxComboCount = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);

            _minTime = float.Parse(levelSetting[serverLevel.ToString()]["MinTime"], CultureInfo.InvariantCulture);
            _maxTime = float.Parse(levelSetting[serverLevel.ToString()]["MaxTime"], CultureInfo.InvariantCulture);
            _timeGap = float.Parse(levelSetting[serverLevel.ToString()]["TimeGap"], CultureInfo.InvariantCulture);
            _timeGapBonus = int.Parse(levelSetting[serverLevel.ToString()]["TimeGapBonus"]);
        }

        /// <summary>
        /// Chooses targetScore by the engine that GameGM's static instance is running, so that
        /// instance must exist and its engine be settled before BasicSetup is called. Normal play
        /// and replay both aim for the two-star threshold. Training takes its target from
        /// currentTrainingProgress, which must therefore be loaded beforehand. Any other engine,
        /// such as the interactive tutorial, gets 0.
        /// </summary>
        void SetTargetScore()
        {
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
                targetScore = currentTrainingProgress.target.Value;
            }
            else
            {
                targetScore = 0;
            }
        }
    }
}
