/*
 * Holds one level's settings and this game's running counters. InitGameData resets the score,
 * question and combo counters and builds the statistic records. BasicSetup then parses the level's
 * row from levelSetting into typed fields and picks the target score for the active engine. The
 * two calls must run in that order, because the reset sets targetScore to 0 and BasicSetup fills
 * it afterwards. The engine is read through the GameGM singleton, so GameGM.instance must be set
 * before BasicSetup runs.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace f003_pietmondrianmansion
{
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        // properties
        private int _colorPoolNum; public int colorPoolNum { get { return _colorPoolNum; } }
        private int _totalQuestion; public int totalQuestion { get { return _totalQuestion; } }
        private int _dropWhenWrong; public int dropWhenWrong { get { return _dropWhenWrong; } }

        /// <summary>
        /// The string fields hold the raw cell text; LoadLevelSettingData derives the public bools
        /// from it.
        /// </summary>
        private string _colorEqualsWord; public bool colorEqualsWord;
        private string _colorNotEqualsWord; public bool colorNotEqualsWord;

        private int _maxCombo; public int maxComboCount { get { return _maxCombo; } }
        private int _comboBaseScore; public int comboBaseBonus { get { return _comboBaseScore; } }
        private int _comboPlusScore; public int comboPlusBonus { get { return _comboPlusScore; } }

        private int _maxLevel; public int maxLevel { get { return _maxLevel; } }
        private float _questionTime; public float questionTime { get { return _questionTime; } }

        private int _maxScore; public int maxScore { get { return _maxScore; } }
        private int _oneStarScore; public int oneStarScore { get { return _oneStarScore; } }
        private int _twoStarScore; public int twoStarScore { get { return _twoStarScore; } }
        private int _threeStarScore; public int threeStarScore { get { return _threeStarScore; } }
        private int _baseScore; public int baseScore { get { return _baseScore; } }
        private int _reactGapBonus; public int reactGapBonus { get { return _reactGapBonus; } }
        private float _minReactTime; public float minReactTime { get { return _minReactTime; } }
        private float _maxReactTime; public float maxReactTime { get { return _maxReactTime; } }
        private float _reactGap; public float reactGap { get { return _reactGap; } }

        [Header("Drag Ref To Here")]
        [SerializeField] private Sprite _hudIcon;
        public Sprite hudIcon { get { return _hudIcon; } }

        /// <summary>
        /// Public and writable, but each InitGameData call resets it to 4.
        /// </summary>
        public int maxSameAnswer;

        public TrainingGameEndData trainingEndData;

        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            
            //update targetScore directly
            SetTargetScore();
        }

        /// <summary>
        /// Returns the current training progress, or null when none is set.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
            {
                return currentTrainingProgress;
            }           
            return null;
        }

        private void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;

            maxSameAnswer = 4;
        }

        private void InitRecordStatistics()
        {
            // Builds a new list on every call, so earlier entries are dropped. The order is fixed
            // at three records. The third, measured in seconds, is the only one where a smaller
            // value is better.
            stats = new List<GameStatisticRecord>();

            GameStatisticRecord q = new GameStatisticRecord();
            q.type = "答對題數";
            q.unit = "題";
            q.isLargerBetter = true;
            stats.Add(q);

            GameStatisticRecord c = new GameStatisticRecord();
            c.type = "最高連對";
            c.unit = "題";
            c.isLargerBetter = true;
            stats.Add(c);

            GameStatisticRecord r = new GameStatisticRecord();
            r.type = "平均反應時間";
            r.unit = "秒";
            r.isLargerBetter = false;
            stats.Add(r);          
        }

        /// <summary>
        /// Every value comes from the row keyed by the level as a string; for example, level 5
        /// reads levelSetting["5"]. Ints are parsed with the current culture. Floats use
        /// InvariantCulture, so a value like "0.6" parses with a dot on any device locale.
        /// </summary>
        private void LoadLevelSettingData(int serverLevel)
        {
            currentLevel = serverLevel;
            _colorPoolNum = int.Parse(levelSetting[serverLevel.ToString()]["ColorPool"]);
            _dropWhenWrong = int.Parse(levelSetting[serverLevel.ToString()]["DropWhenWrong"]);
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            _questionTime = float.Parse(levelSetting[serverLevel.ToString()]["QuestionTimeLimit"], CultureInfo.InvariantCulture);
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // The star thresholds use maxScore, which reads the field set on the line above, so
            // MaxScore must be parsed first. For example, MaxScore 1000 with LevelDown 0.35 gives
            // FloorToInt(350) = 350, and Excellent 0.666 gives 666.
            _oneStarScore = Mathf.FloorToInt((float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore));
            _twoStarScore = Mathf.FloorToInt((float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore));
            _threeStarScore = Mathf.FloorToInt((float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore));
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _reactGapBonus = int.Parse(levelSetting[serverLevel.ToString()]["ReactGapBonus"]);
            _minReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MinReactTime"], CultureInfo.InvariantCulture);
            _maxReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MaxReactTime"], CultureInfo.InvariantCulture);
            _reactGap = float.Parse(levelSetting[serverLevel.ToString()]["ReactGap"], CultureInfo.InvariantCulture);
            // combo bonus
            _maxCombo = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseScore = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusScore = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);

            _colorEqualsWord = levelSetting[serverLevel.ToString()]["ColorEqualsWord"];
            _colorNotEqualsWord = levelSetting[serverLevel.ToString()]["ColorNotEqualsWord"];

            // Only the exact, case-sensitive text "TRUE" turns a flag on; "true" or any other
            // value leaves it false.
            if (_colorEqualsWord == "TRUE") { colorEqualsWord = true; }
            else { colorEqualsWord = false; }
            if (_colorNotEqualsWord == "TRUE") { colorNotEqualsWord = true; }
            else { colorNotEqualsWord = false; }
        }

        /// <summary>
        /// Normal and replay both aim for the two-star threshold, and any other engine, such as the
        /// interactive tutorial, gets 0. Training requires currentTrainingProgress with a target
        /// set, because .Value on a null target throws.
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
    }
}
