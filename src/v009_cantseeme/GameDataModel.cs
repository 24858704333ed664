/*
 * Holds the per-level configuration and the running counters for one session of the umbrella game.
 * GameGM first calls InitGameData to zero the score, combo and question counters inherited from
 * GameDataModelBase and build a fresh statistics list. It then calls BasicSetup, which reads every
 * tuning value for the chosen level out of levelSetting and derives the star thresholds, the
 * per-stage marks and the target score from them. SetTargetScore reads GameGM.instance, so the
 * GM's Awake must have run and its current engine must be settled before BasicSetup. Other code
 * reads the results only through the get-only properties.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using PelraVio;

namespace v009_cantseeme
{
    /// <summary>
    /// The score, combo, level, stats and levelSetting members used below are not declared here and
    /// come from GameDataModelBase.
    /// </summary>
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        #region Variables

        #region Game Config
        /// <summary>
        /// Feature switches and pool sizes for the level. They stay false or zero until
        /// LoadLevelSettingData fills them, and nothing in this class writes them afterwards.
        /// </summary>
        private bool _shapeActive;
        private int _firstColorPoolNum;
        private int _shapeTypeNum;
        private bool _firstColorActive;
        private bool _secondColorActive;
        private bool _patternActive;
        private int _patternPoolNum;
        private bool _topActive;
        private int _topPoolNum;
        private bool _rotationActive;
        private int _rotationTypeNum;

        /// <summary>
        /// _totalStage is also the divisor for _maxStageMarks, so a level whose TotalStage is 0
        /// makes setup throw DivideByZeroException.
        /// </summary>
        private int _maxUmbrella;
        private int _totalStage;
        private int _totalQuestion;

        private int _maxComboCount;
        private int _comboBaseBonus;
        private int _comboPlusBonus;

        /// <summary>
        /// Filled from the TimeLimit key, not from a key named after the field.
        /// </summary>
        private float _questionTime;

        /// <summary>
        /// The three star thresholds are not stored as read: each is a fraction from the level data
        /// multiplied by _maxScore and floored.
        /// </summary>
        private int _maxScore;
        private int _oneStarScore;
        private int _twoStarScore;
        private int _threeStarScore;
        private int _baseScore;
        private int _reactGapBonus;
        private float _minReactTime;
        private float _maxReactTime;
        private float _reactGap;

        /// <summary>
        /// Only these two fields have initialisers, and no level key overrides them.
        /// </summary>
        private float _rotateSpeed = 3f;
        private float _moveSpeed = 2f;

        /// <summary>
        /// Public and writable so other code can advance it; InitGameVar resets it to 0 together
        /// with currentStageScore.
        /// </summary>
        public int currentStageQuestion;

        /// <summary>
        /// Derived from _maxScore / _totalStage with integer division at the end of
        /// LoadLevelSettingData.
        /// </summary>
        private int _maxStageMarks;
        public int currentStageScore;
        #endregion

        /// <summary>
        /// Assigned in the Inspector and exposed read-only through hudIcon; it is never loaded from
        /// level data.
        /// </summary>
        [Header("Drag Ref To Here")]
        [SerializeField] private Sprite _hudIcon;

        public bool shapeActive
        {
            get { return _shapeActive; }
        }

        public int firstColorPoolNum
        {
            get { return _firstColorPoolNum; }
        }

        public int shapeTypeNum
        {
            get { return _shapeTypeNum; }
        }

        public bool firstColorActive
        {
            get { return _firstColorActive; }
        }

        public bool secondColorActive
        {
            get { return _secondColorActive; }
        }

        public bool patternActive
        {
            get { return _patternActive; }
        }

        public int patternPoolNum
        {
            get { return _patternPoolNum; }
        }

        public bool topActive
        {
            get { return _topActive; }
        }

        public int topPoolNum
        {
            get { return _topPoolNum; }
        }

        public bool rotationActive
        {
            get { return _rotationActive; }
        }

        public int rotationTypeNum
        {
            get { return _rotationTypeNum; }
        }

        public int maxUmbrella
        {
            get { return _maxUmbrella; }
        }

        public int totalStage
        {
            get { return _totalStage; }
        }

        public int totalQuestion
        {
            get { return _totalQuestion; }
        }

        public int maxComboCount
        {
            get { return _maxComboCount; }
        }

        public int comboBaseBonus
        {
            get { return _comboBaseBonus; }
        }

        public int comboPlusBonus
        {
            get { return _comboPlusBonus; }
        }

        public float questionTime
        {
            get { return _questionTime; }
        }

        public int maxScore
        {
            get { return _maxScore; }
        }

        public int oneStarScore
        {
            get { return _oneStarScore; }
        }

        public int twoStarScore
        {
            get { return _twoStarScore; }
        }

        public int threeStarScore
        {
            get { return _threeStarScore; }
        }

        public int baseScore
        {
            get { return _baseScore; }
        }

        public int reactGapBonus
        {
            get { return _reactGapBonus; }
        }

        public float minReactTime
        {
            get { return _minReactTime; }
        }

        public float maxReactTime
        {
            get { return _maxReactTime; }
        }

        public float reactGap
        {
            get { return _reactGap; }
        }

        public float rotateSpeed
        {
            get { return _rotateSpeed; }
        }

        public float moveSpeed
        {
            get { return _moveSpeed; }
        }

        public int maxStageMarks
        {
            get { return _maxStageMarks; }
        }

        public Sprite hudIcon
        {
            get { return _hudIcon; }
        }

        #endregion

        #region Setups

        /// <summary>
        /// Resets state only and does not touch the level settings, so it can run before the level
        /// is known. GameGM calls it between LoadDatas and BasicSetup.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        /// <summary>
        /// The order matters because SetTargetScore copies _twoStarScore, which is still 0 until
        /// LoadLevelSettingData has run.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }

        /// <summary>
        /// Returns currentTrainingProgress as it is, which is null when none has been set.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
            {
                return currentTrainingProgress;
            }

            return null;
        }

        /// <summary>
        /// currentLevel is not reset here; LoadLevelSettingData sets it.
        /// </summary>
        private void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            correctQuestion = 0;
            currentStage = 0;
            combo = 0;
            highestCombo = 0;

            currentQuestion = 0;
            currentStageQuestion = 0;
            currentStageScore = 0;
        }

        /// <summary>
        /// Builds a new list on every call, so re-initialising replaces the three records instead
        /// of appending duplicates. The records are a best result counted in questions, an average
        /// reaction time in seconds where lower is better, and an accuracy in percent.
        /// </summary>
        private void InitRecordStatistics()
        {
            stats = new List<GameStatisticRecord>();

            GameStatisticRecord bestRecord = new GameStatisticRecord();
            bestRecord.type = "最佳成績";
            bestRecord.unit = "題";
            bestRecord.isLargerBetter = true;
            stats.Add(bestRecord);

            GameStatisticRecord avgTime = new GameStatisticRecord();
            avgTime.type = "平均反應時間";
            avgTime.unit = "秒";
            avgTime.isLargerBetter = false;
            stats.Add(avgTime);

            GameStatisticRecord acc = new GameStatisticRecord();
            acc.type = "準確度";
            acc.unit = "%";
            acc.isLargerBetter = true;
            stats.Add(acc);
        }

        /// <summary>
        /// Every key must exist in levelSetting for this level and parse (decimals in the invariant culture), or
        /// a lookup or Parse exception ends setup.
        /// </summary>
        private void LoadLevelSettingData(int serverLevel)
        {
            // Set before any parse, so currentLevel already holds the new level even if a later
            // key is missing or malformed.
            currentLevel = serverLevel;

            // Every lookup uses the level number as a string key; for example, level 7 reads
            // levelSetting["7"].
            _shapeActive = bool.Parse(levelSetting[serverLevel.ToString()]["ShapeActive"]);
            _shapeTypeNum = int.Parse(levelSetting[serverLevel.ToString()]["ShapeTypeNum"]);
            _firstColorActive = bool.Parse(levelSetting[serverLevel.ToString()]["FirstColorActive"]);
            _firstColorPoolNum = int.Parse(levelSetting[serverLevel.ToString()]["FirstColorPool"]);
            _secondColorActive = bool.Parse(levelSetting[serverLevel.ToString()]["SecondColorActive"]);
            _patternActive = bool.Parse(levelSetting[serverLevel.ToString()]["PatternActive"]);
            _patternPoolNum = int.Parse(levelSetting[serverLevel.ToString()]["PatternPool"]);
            _topActive = bool.Parse(levelSetting[serverLevel.ToString()]["TopActive"]);
            _topPoolNum = int.Parse(levelSetting[serverLevel.ToString()]["TopPool"]);
            _rotationActive = bool.Parse(levelSetting[serverLevel.ToString()]["RotationActive"]);
            _rotationTypeNum = int.Parse(levelSetting[serverLevel.ToString()]["RotationTypeNum"]);
            _maxUmbrella = int.Parse(levelSetting[serverLevel.ToString()]["MaxUmbrella"]);
            _totalStage = int.Parse(levelSetting[serverLevel.ToString()]["TotalStage"]);
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);

            _maxComboCount = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);

            _questionTime = float.Parse(levelSetting[serverLevel.ToString()]["TimeLimit"], CultureInfo.InvariantCulture);

            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // The maxScore property reads the _maxScore assigned just above, so that line must
            // stay first. For example, MaxScore 1000 with LevelDown 0.6, LevelUp 0.8 and Excellent
            // 0.95 gives 600, 800 and 950. A product such as 0.5555 * 1000 = 555.5 floors to 555
            // rather than rounding.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _reactGapBonus = int.Parse(levelSetting[serverLevel.ToString()]["ReactGapBonus"]);
            _minReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MinReactTime"], CultureInfo.InvariantCulture);
            _maxReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MaxReactTime"], CultureInfo.InvariantCulture);
            _reactGap = float.Parse(levelSetting[serverLevel.ToString()]["ReactGap"], CultureInfo.InvariantCulture);

            // Integer division drops the remainder: MaxScore 1000 over 3 stages gives 333 per
            // stage, so three full stages add up to 999.
            _maxStageMarks = _maxScore / _totalStage;
        }

        /// <summary>
        /// Normal and replay both aim at the two-star score. Training takes its target from the
        /// current training progress, so that progress and its target must already be set when
        /// BasicSetup runs in training.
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
