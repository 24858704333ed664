/*
 * Holds the per-level settings and the per-run state for this game. InitGameData resets the run
 * counters and rebuilds the statistics list. BasicSetup then reads one level's row from
 * levelSetting into read-only fields and derives the target score from the engine that GameGM
 * reports. The order matters: InitGameVar sets targetScore to zero, so calling it after BasicSetup
 * would wipe the target. Star thresholds are stored as whole scores, each computed as a fraction
 * of the level's maximum score.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace e002_ice
{
    /// <summary>
    /// Fields behind read-only properties are written only by LoadLevelSettingData or InitGameVar,
    /// while the public fields further down can be set from outside.
    /// </summary>
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        #region var

        private int _totalQuestion;
        private int _firstDigit;
        private int _secondDigit;
        private int _quotientDigit;
        private int _formulaNumber;
        private int _maxComboCount;
        private int _comboBaseBonus;
        private int _comboPlusBonus;
        private float _minTime;
        private float _maxTime;
        private float _timeGap;
        private int _timeGapBonus;
        private float _questionTime;
        private float _iceTime;
        private int _overtimeIce;
        private int _maxScore;
        private int _oneStarScore;
        private int _twoStarScore;
        private int _threeStarScore;
        private int _baseScore;
        private int _maxAns;
        private int _columnAmt;

        public int totalQuestion
        {
            get
            {
                return _totalQuestion;
            }
        }

        public int firstDigit
        {
            get
            {
                return _firstDigit;
            }
        }

        public int secondDigit
        {
            get
            {
                return _secondDigit;
            }
        }

        public int quotientDigit
        {
            get
            {
                return _quotientDigit;
            }
        }

        public int formulaNumber
        {
            get
            {
                return _formulaNumber;
            }
        }

        public int maxComboCount
        {
            get
            {
                return _maxComboCount;
            }
        }

        public int comboBaseBonus
        {
            get
            {
                return _comboBaseBonus;
            }
        }

        public int comboPlusBonus
        {
            get
            {
                return _comboPlusBonus;
            }
        }

        public float minTime
        {
            get
            {
                return _minTime;
            }
        }

        public float maxTime
        {
            get
            {
                return _maxTime;
            }
        }

        public float timeGap
        {
            get
            {
                return _timeGap;
            }
        }

        public int timeGapBonus
        {
            get
            {
                return _timeGapBonus;
            }
        }

        public float questionTime
        {
            get
            {
                return _questionTime;
            }
        }

        public float iceTime
        {
            get
            {
                return _iceTime;
            }
        }

        public int overtimeIce
        {
            get
            {
                return _overtimeIce;
            }
        }

        public int maxScore
        {
            get
            {
                return _maxScore;
            }
        }

        public int oneStarScore
        {
            get
            {
                return _oneStarScore;
            }
        }

        public int twoStarScore
        {
            get
            {
                return _twoStarScore;
            }
        }

        public int threeStarScore
        {
            get
            {
                return _threeStarScore;
            }
        }

        public int baseScore
        {
            get
            {
                return _baseScore;
            }
        }

        public int maxAns
        {
            get
            {
                return _maxAns;
            }
        }

        public int columnAmt
        {
            get
            {
                return _columnAmt;
            }
        }

        /// <summary>
        /// Both are public and get reset by InitGameVar on each InitGameData, to 45 and 0.05
        /// respectively.
        /// </summary>
        public int maxIce;
        public float bombPercentage;

        /// <summary>
        /// Both reaction totals start at zero on each InitGameData, and nothing in this class adds
        /// to them.
        /// </summary>
        public int totalReactionCount;
        public float totalReactionTime;

        /// <summary>
        /// Assigned in the Unity Inspector and exposed read-only through hudIcon; InitGameData
        /// leaves it untouched.
        /// </summary>
        [Header("Drag Ref To Here")]
        [SerializeField]
        private Sprite _hudIcon;

        public Sprite hudIcon
        {
            get
            {
                return _hudIcon;
            }
        }

        public TrainingGameEndData trainingEndData;

        #endregion

        #region method
        /// <summary>
        /// Resets the run before a level is loaded; GameGM calls this ahead of BasicSetup so that
        /// the target score BasicSetup sets survives.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        /// <summary>
        /// Loads the level row first, because SetTargetScore reads _twoStarScore, which holds a
        /// level value only after loading.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }

        /// <summary>
        /// Returns currentTrainingProgress as it is, which is null when no training progress has
        /// been set.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
            {
                return currentTrainingProgress;
            }
            return null;
        }

        #region InitGameData

        /// <summary>
        /// Zeroes the score, question, combo and stage counters and sets fixed board limits;
        /// _columnAmt, _maxAns and maxIce come from here, not from level data.
        /// </summary>
        private void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;
            currentStage = 0;

            _columnAmt = 9;
            _maxAns = 999;

            maxIce = 45;

            totalReactionCount = 0;
            totalReactionTime = 0;
            bombPercentage = 0.05f;
        }

        /// <summary>
        /// Builds a new list on each call, so repeated initialisation does not stack duplicate
        /// records.
        /// </summary>
        private void InitRecordStatistics()
        {
            stats = new List<GameStatisticRecord>();

            // Records are added in a fixed order: the first and third have isLargerBetter true,
            // and the second, measured in seconds, has it false so lower values rank better. Any
            // reader that indexes stats by position relies on this order.
            GameStatisticRecord scoreStats = new GameStatisticRecord();
            scoreStats.type = "最佳成績";
            scoreStats.unit = "題";
            scoreStats.isLargerBetter = true;
            stats.Add(scoreStats);

            GameStatisticRecord timeStats = new GameStatisticRecord();
            timeStats.type = "平均回答時間";
            timeStats.unit = "秒";
            timeStats.isLargerBetter = false;
            stats.Add(timeStats);

            GameStatisticRecord correctnessStats = new GameStatisticRecord();
            correctnessStats.type = "準確度";
            correctnessStats.unit = "%";
            correctnessStats.isLargerBetter = true;
            stats.Add(correctnessStats);
        }
        #endregion

        /// <summary>
        /// Every key must be present and parse for this level, or Parse and the dictionary lookup
        /// throw. Decimals are read with a dot, whatever the device's locale.
        /// </summary>
        private void LoadLevelSettingData(int serverLevel)
        {
            // Every lookup below converts serverLevel to a string key, so the level must exist in
            // levelSetting under that text, for example "12" for level 12.
            currentLevel = serverLevel;

            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            _firstDigit = int.Parse(levelSetting[serverLevel.ToString()]["FirstDigit"]);
            _secondDigit = int.Parse(levelSetting[serverLevel.ToString()]["SecondDigit"]);
            _quotientDigit = int.Parse(levelSetting[serverLevel.ToString()]["QuotientDigit"]);
            _formulaNumber = int.Parse(levelSetting[serverLevel.ToString()]["FormulaNumber"]);
            _overtimeIce = int.Parse(levelSetting[serverLevel.ToString()]["OvertimeIce"]);
            _iceTime = float.Parse(levelSetting[serverLevel.ToString()]["IceFallTimer"], CultureInfo.InvariantCulture);
            _questionTime = float.Parse(levelSetting[serverLevel.ToString()]["QuestionTimeLimit"], CultureInfo.InvariantCulture);
            // MaxScore is parsed before the star lines, because they read it back through the
            // maxScore property.
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            _maxComboCount = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);
            _timeGapBonus = int.Parse(levelSetting[serverLevel.ToString()]["TimeGapBonus"]);
            _minTime = float.Parse(levelSetting[serverLevel.ToString()]["MinTime"], CultureInfo.InvariantCulture);
            _maxTime = int.Parse(levelSetting[serverLevel.ToString()]["MaxTime"]);
            _timeGap = float.Parse(levelSetting[serverLevel.ToString()]["TimeGap"], CultureInfo.InvariantCulture);
            // Each star threshold is a fraction times maxScore, floored: LevelUp 0.65 with
            // MaxScore 300 gives 195, and 0.333 with 300 gives 99.9, floored to 99.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
        }

        /// <summary>
        /// Normal and replay both aim for the two-star score. Training uses the target from
        /// currentTrainingProgress, which must be set and hold a value, or the lookup throws. Any
        /// other engine gets zero.
        /// </summary>
        private void SetTargetScore()
        {
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.normal)
            {
                targetScore = _twoStarScore;
            }
            else if (GameGM.instance.currentGameEngine == GameController.GameEngine.replay)
            {
                targetScore = _twoStarScore;
            }
            else if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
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
