/*
 * Holds the per-level settings and per-run counters for the insect game. GameGM calls LoadDatas,
 * then InitGameData to reset the counters and build the statistic records, then BasicSetup with a
 * level number. BasicSetup reads every tuning value for that level from the levelSetting table
 * into private fields, then picks the target score. Star thresholds are fractions of MaxScore,
 * floored to integers. BasicSetup must come after InitGameData, because InitGameVar zeroes
 * targetScore and SetTargetScore then sets it. Read-only properties expose the loaded values; a
 * few public, writable fields hold row limits and the correct-pair count.
 */
using static GameController;
using PelraVio;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace a009_insect
{
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        /// <summary>
        /// Filled only by LoadLevelSettingData from the TotalQuestion, MaxComboCount,
        /// ComboBaseBonus, ComboPlusBonus keys; _questionTime is never assigned in this class, so
        /// questionTime stays 0 here.
        /// </summary>
        private int _totalQuestion;
        private int _maxCombo;
        private int _comboBaseScore;
        private int _comboPlusScore;
        private float _questionTime;

        private int _maxScore;
        /// <summary>
        /// Score needed for each star, computed as a floored ratio of _maxScore; for example a
        /// ratio of 0.6 with MaxScore 1000 gives 600.
        /// </summary>
        private int _oneStarScore;       
        private int _twoStarScore;
        private int _threeStarScore;

        private int _baseScore;

        /// <summary>
        /// Reaction-time tuning read from the ReactGapBonus, MinReactTime, MaxReactTime and
        /// ReactGap keys; the bonus is an integer, the times are floats.
        /// </summary>
        private int _reactGapBonus;
        private float _minReactTime;
        private float _maxReactTime;
        private float _reactGap;

        /// <summary>
        /// InitGameVar sets these on every InitGameData call: 8 and 6 rows, 5 and 4 insects per
        /// row; the current values start below the maximums.
        /// </summary>
        public int maxRow;
        public int maxInsectInARow;
        public int currentMaxRow;
        public int currentmaxInsectInARow;
        /// <summary>
        /// Rebuilt as a new list {5, 3, 10} on each reset, so a list held from an earlier run is
        /// not changed by the reset.
        /// </summary>
        public List<int> variablesLimit;

        /// <summary>
        /// Insect-generation tuning for the level; group size, similar count, rotation type count
        /// and max insect are integers, the factor, pool and count values are floats.
        /// </summary>
        private int _maxInsectGroupNum;
        private int _similarInsectNum;
        private float _colorFactor;
        private float _colorPool;
        private float _patternFactor;
        private float _patternPool;
        private float _shapeFactor;
        private float _shapePool;
        private float _directionFactor;
        private float _directionTypeNum;       
        private float _insectNumFactor;
        private float _insectNum;
        private float _differenceTypeNumFactor;
        private float _differenceTypeNum;
        private int _rotationTypeNum;
        private int _maxInsect;

        public int totalCorrectPairs; // 答對幾題，一題有兩隻昆蟲

        [Header("Drag Ref To Here")]
        [SerializeField] private Sprite _hudIcon;
        public TrainingGameEndData trainingEndData;

        public int totalQuestion { get { return _totalQuestion; } }
        public int maxComboCount { get { return _maxCombo; } }
        public int comboBaseBonus { get { return _comboBaseScore; } }
        public int comboPlusBonus { get { return _comboPlusScore; } }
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

        public int maxInsectGroupNum { get { return _maxInsectGroupNum; } }
        public int similarInsectNum { get { return _similarInsectNum; } }
        public float colorFactor { get { return _colorFactor; } }
        public float colorPool { get { return _colorPool; } }
        public float patternFactor { get { return _patternFactor; } }
        public float patternPool { get { return _patternPool; } }
        public float shapeFactor { get { return _shapeFactor; } }
        public float shapePool { get { return _shapePool; } }
        public float directionFactor { get { return _directionFactor; } }
        public float directionTypeNum { get { return _directionTypeNum; } }        
        public float insectNumFactor { get { return _insectNumFactor; } }
        public float insectNum { get { return _insectNum; } }
        public float differenceTypeNumFactor { get { return _differenceTypeNumFactor; } }
        public float differenceTypeNum { get { return _differenceTypeNum; } }
        public int rotationTypeNum { get { return _rotationTypeNum; } }
        public int maxInsect { get { return _maxInsect; } }

        public Sprite hudIcon { get { return _hudIcon; } }

        #region Init

        /// <summary>
        /// Resets counters and rebuilds stats; GameGM runs this after LoadDatas and before
        /// BasicSetup for normal, training and replay.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        /// <summary>
        /// Loads the level first because the normal and replay branches of SetTargetScore read
        /// _twoStarScore, which is 0 until the level data is parsed.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);           
            SetTargetScore();
        }

        /// <summary>
        /// Both branches return the value of currentTrainingProgress, so this is null whenever that
        /// field is null.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
                return currentTrainingProgress;
            else
                return null;
        }

        /// <summary>
        /// Zeroes score, question, combo and stage counters, including targetScore, which
        /// SetTargetScore overwrites later.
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

            totalCorrectPairs = 0;

            maxRow = 8;
            currentMaxRow = 6;
            maxInsectInARow = 5;
            currentmaxInsectInARow = 4;

            variablesLimit = new List<int>() { 5, 3, 10 };
        }

        /// <summary>
        /// Builds three records in a fixed order: correct answers (questions), average reaction
        /// time (seconds) and accuracy (%); each call replaces the previous list.
        /// </summary>
        private void InitRecordStatistics()
        {
            stats = new List<GameStatisticRecord>();

            GameStatisticRecord s1 = new GameStatisticRecord();
            s1.type = "答對題數";
            s1.unit = "題";
            s1.isLargerBetter = true;
            stats.Add(s1);

            GameStatisticRecord s2 = new GameStatisticRecord();
            s2.type = "平均反應時間";
            s2.unit = "秒";
            // Reaction time is the only one of the three where a smaller value ranks better.
            s2.isLargerBetter = false;
            stats.Add(s2);

            GameStatisticRecord s3 = new GameStatisticRecord();
            s3.type = "準確度";
            s3.unit = "%";
            s3.isLargerBetter = true;
            stats.Add(s3);

        }

        private void LoadLevelSettingData(int serverLevel)
        {
            // currentLevel is set before any lookup, so a missing key or bad number leaves
            // currentLevel changed and the fields only partly loaded.
            currentLevel = serverLevel;

            // Each key must exist for the level or the lookup throws; decimals are read with a
            // dot, whatever the device's locale.
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);

            // Must be parsed before the star lines below, which read it through the maxScore
            // property.
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);

            // LevelDown, LevelUp and Excellent are fractions of MaxScore; with LevelUp "0.8" and
            // MaxScore 500, _twoStarScore is FloorToInt(400.0) = 400.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);

            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);

            _reactGapBonus = int.Parse(levelSetting[serverLevel.ToString()]["ReactGapBonus"]);
            _minReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MinReactTime"], CultureInfo.InvariantCulture);
            _maxReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MaxReactTime"], CultureInfo.InvariantCulture);
            _reactGap = float.Parse(levelSetting[serverLevel.ToString()]["ReactGap"], CultureInfo.InvariantCulture);

            _maxCombo = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseScore = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusScore = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);

            _maxInsectGroupNum = int.Parse(levelSetting[serverLevel.ToString()]["MaxInsectGroupNum"]);
            _similarInsectNum = int.Parse(levelSetting[serverLevel.ToString()]["SimilarInsectNum"]);
            _colorFactor = float.Parse(levelSetting[serverLevel.ToString()]["ColorFactor"], CultureInfo.InvariantCulture);
            _colorPool = float.Parse(levelSetting[serverLevel.ToString()]["ColorPool"], CultureInfo.InvariantCulture);
            _patternFactor = float.Parse(levelSetting[serverLevel.ToString()]["PatternFactor"], CultureInfo.InvariantCulture);
            _patternPool = float.Parse(levelSetting[serverLevel.ToString()]["PatternPool"], CultureInfo.InvariantCulture);
            _shapeFactor = float.Parse(levelSetting[serverLevel.ToString()]["ShapeFactor"], CultureInfo.InvariantCulture);
            _shapePool = float.Parse(levelSetting[serverLevel.ToString()]["ShapePool"], CultureInfo.InvariantCulture);
            _directionTypeNum = float.Parse(levelSetting[serverLevel.ToString()]["DirectionTypeNum"], CultureInfo.InvariantCulture);
            _directionFactor = float.Parse(levelSetting[serverLevel.ToString()]["DirectionFactor"], CultureInfo.InvariantCulture);            
            _insectNumFactor = float.Parse(levelSetting[serverLevel.ToString()]["InsectNumFactor"], CultureInfo.InvariantCulture);
            _insectNum = float.Parse(levelSetting[serverLevel.ToString()]["InsectNum"], CultureInfo.InvariantCulture);
            _differenceTypeNum = float.Parse(levelSetting[serverLevel.ToString()]["DifferenceTypeNum"], CultureInfo.InvariantCulture);
            _differenceTypeNumFactor = float.Parse(levelSetting[serverLevel.ToString()]["DifferenceTypeNumFactor"], CultureInfo.InvariantCulture);
            // RotationTypeNum and MaxInsect are integer keys, unlike the float factors above.
            _rotationTypeNum = int.Parse(levelSetting[serverLevel.ToString()]["RotationTypeNum"]);
            _maxInsect = int.Parse(levelSetting[serverLevel.ToString()]["MaxInsect"]);
        }


        /// <summary>
        /// Normal and replay both aim for the two-star score; training takes its target from
        /// currentTrainingProgress; any other engine, such as the interactive tutorial, gets 0.
        /// </summary>
        private void SetTargetScore()
        {
            // Reads the engine from the GameGM singleton, so GameGM.Init must have settled
            // currentGameEngine, including any forced switch to the tutorial, before BasicSetup
            // runs.
            if (GameGMBase<GameGM>.instance.currentGameEngine == GameEngine.normal)
            {
                targetScore = _twoStarScore;
            }
            else if (GameGMBase<GameGM>.instance.currentGameEngine == GameEngine.replay)
            {
                targetScore = _twoStarScore;
            }
            else if (GameGMBase<GameGM>.instance.currentGameEngine == GameEngine.training)
            {               
                // Requires currentTrainingProgress to be set whenever the engine is training.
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
