/*
 * Holds the tuning values for one run, parsed from string tables keyed first by level and then by
 * column name. BasicSetup loads the levelSetting row for the server level into read-only fields,
 * derives three star thresholds as fractions of MaxScore, and then picks the target score. It must
 * run after InitGameData and after GameGM has settled on the engine. UpdateStageLevelData
 * separately reads per-stage bulb and colour counts from inGameLevelSetting. It clamps the stage
 * into the preset range and raises counts that would contradict MinColor.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace m015_correctcolor
{
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        private int _minLevel;
        private int _startLevel;
        private int _maxLevel;
        private float _memoryTime;
        private float _waitingTime;
        private int _wrongToLevelDown;
        private int _correctToLevelUp;
        private int _oneBulbAnsNum;
        private int _twoBulbAnsNum;
        private int _threeBulbAnsNum;
        private int _totalQuestion;
        private int _maxScore;
        private int _oneStarScore;
        private int _twoStarScore;
        private int _threeStarScore;
        private int _baseScore;
        private int _correctBonus;
        private int _colorPool;
        private int _bulbNum;
        private int _minColor;
        private int _maxSameColorBulb;

        public int stageLevel;
        /// <summary>
        /// The number of stage rows, used as the highest valid stage. It stays 0 until BasicSetup
        /// runs, so an earlier UpdateStageLevelData call always takes the clamp branch.
        /// </summary>
        private int maxPresetStageLevel;
        [Header("Drag Ref To Here")]
        [SerializeField]
        Sprite _hudIcon;
        public TrainingGameEndData trainingEndData;

        public int minLevel
        {
            get
            {
                return _minLevel;
            }
        }

        public int startLevel
        {
            get
            {
                return _startLevel;
            }
        }

        public int maxLevel
        {
            get
            {
                return _maxLevel;
            }
        }

        public float memoryTime
        {
            get
            {
                return _memoryTime;
            }
        }

        public float waitingTime
        {
            get
            {
                return _waitingTime;
            }
        }

        public int wrongToLevelDown
        {
            get
            {
                return _wrongToLevelDown;
            }
        }

        public int correctToLevelUp
        {
            get
            {
                return _correctToLevelUp;
            }
        }

        public int oneBulbAnsNum
        {
            get
            {
                return _oneBulbAnsNum;
            }
        }

        public int twoBulbAnsNum
        {
            get
            {
                return _twoBulbAnsNum;
            }
        }

        public int threeBulbAnsNum
        {
            get
            {
                return _threeBulbAnsNum;
            }
        }

        public int totalQuestion
        {
            get
            {
                return _totalQuestion;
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

        public int correctBonus
        {
            get
            {
                return _correctBonus;
            }
        }

        public int colorPool
        {
            get
            {
                return _colorPool;
            }
        }

        public int bulbNum
        {
            get
            {
                return _bulbNum;
            }
        }

        public int minColor
        {
            get
            {
                return _minColor;
            }
        }

        public int maxSameColorBulb
        {
            get
            {
                return _maxSameColorBulb;
            }
        }

        public Sprite hudIcon
        {
            get
            {
                return _hudIcon;
            }
        }


        /// <summary>
        /// Resets the counters, including maxPresetStageLevel, and rebuilds the stats; calling this
        /// after BasicSetup would undo the stage count.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        public void BasicSetup(int serverLevel)
        {
            // The thresholds must be loaded before SetTargetScore copies the two-star value.
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }


        private void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = currentStage = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;
            stageLevel = 0;
            maxPresetStageLevel = 0;
        }

        private void InitRecordStatistics()
        {
            // A new list replaces any stats from a previous run. Three records are added in a
            // fixed order, all larger-is-better: correct answers and best streak, both counted in
            // questions, then accuracy as a percentage.
            stats = new List<GameStatisticRecord>();
            GameStatisticRecord stat1 = new GameStatisticRecord();
            stat1.type = "答對題數";
            stat1.unit = "題";
            stat1.isLargerBetter = true;
            stats.Add(stat1);
            GameStatisticRecord stat2 = new GameStatisticRecord();
            stat2.type = "最高連對";
            stat2.unit = "題";
            stat2.isLargerBetter = true;
            stats.Add(stat2);
            GameStatisticRecord stat3 = new GameStatisticRecord();
            stat3.type = "準確度";
            stat3.unit = "%";
            stat3.isLargerBetter = true;
            stats.Add(stat3);
        }

        private void LoadLevelSettingData(int serverLevel)
        {
            // Every column comes from the row whose key is the level number as a string; for
            // example, level 12 reads row "12".
            currentLevel = serverLevel;
            Debug.Log(serverLevel);
            // Integer columns are parsed with the current culture, while the time and ratio
            // columns use InvariantCulture, so a value like 0.5 parses the same under every
            // locale.
            _minLevel = int.Parse(levelSetting[serverLevel.ToString()]["MinLevel"]);
            _startLevel = int.Parse(levelSetting[serverLevel.ToString()]["StartLevel"]);
            _maxLevel = int.Parse(levelSetting[serverLevel.ToString()]["MaxLevel"]);
            _memoryTime = float.Parse(levelSetting[serverLevel.ToString()]["MemoryTime"], CultureInfo.InvariantCulture);
            _waitingTime = float.Parse(levelSetting[serverLevel.ToString()]["WaitingTime"], CultureInfo.InvariantCulture);
            _wrongToLevelDown = int.Parse(levelSetting[serverLevel.ToString()]["WrongToLevelDown"]);
            _correctToLevelUp = int.Parse(levelSetting[serverLevel.ToString()]["CorrectToLevelUp"]);
            _oneBulbAnsNum = int.Parse(levelSetting[serverLevel.ToString()]["OneBulbAnswerNum"]);
            _twoBulbAnsNum = int.Parse(levelSetting[serverLevel.ToString()]["TwoBulbAnswerNum"]);
            _threeBulbAnsNum = int.Parse(levelSetting[serverLevel.ToString()]["ThreeBulbAnswerNum"]);
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // Star thresholds are floored ratios of MaxScore. For example, with MaxScore 1000 and
            // LevelUp 0.65, twoStarScore becomes 650. maxScore must already hold the parsed value,
            // which is why these lines follow it.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _correctBonus = int.Parse(levelSetting[serverLevel.ToString()]["CorrectBonus"]);
            maxPresetStageLevel = DetermineMaxStageLevel();
            // The three per-size counts win over TotalQuestion. For example, 4 one-bulb, 3
            // two-bulb and 2 three-bulb questions force a listed total of 10 down to 9.
            if (_oneBulbAnsNum + _twoBulbAnsNum + _threeBulbAnsNum != _totalQuestion)
            {
                Debug.LogError("Incorrect Total Stage Count! Auto-correct to sum of 1-bulb, 2-bulb & 3-bulb questions");
                _totalQuestion = _oneBulbAnsNum + _twoBulbAnsNum + _threeBulbAnsNum;
            }
        }

        private void SetTargetScore()
        {
            // Normal and replay both aim for the two-star score, and training takes its goal from
            // the current training progress. Any other engine, such as the tutorial, gets 0.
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

        private int DetermineMaxStageLevel()
        {
            // Returns 0 when no stage table is loaded, instead of reading Count from null.
            if (inGameLevelSetting != null)
            {
                return inGameLevelSetting.Count;
            }
            else
            {
                return 0;
            }
        }

        public void UpdateStageLevelData(int _stageLevel)
        {
            // Stages are 1-based keys up to the preset count. For example, with 5 stages, a
            // request for 7 reads stage 5 and a request for 0 reads stage 1, after logging an
            // error.
            if (_stageLevel <= 0 || _stageLevel > maxPresetStageLevel)
            {
                Debug.LogError("Error on StageLevel, Auto Clamped to prevent error!");
                _stageLevel = Mathf.Clamp(_stageLevel, 1, maxPresetStageLevel);
            }
            _colorPool = int.Parse(inGameLevelSetting[_stageLevel.ToString()]["ColorPool"]);
            _bulbNum = int.Parse(inGameLevelSetting[_stageLevel.ToString()]["BulbNum"]);
            _minColor = int.Parse(inGameLevelSetting[_stageLevel.ToString()]["MinColor"]);
            _maxSameColorBulb = int.Parse(inGameLevelSetting[_stageLevel.ToString()]["MaxSameColorBulb"]);
            // MinColor is the fixed point. A stage asking for 4 colours from a pool of 3 gets a
            // pool of 4, and if it has 3 bulbs it also gets 4 bulbs. MaxSameColorBulb is not
            // checked against these values.
            if (_minColor > _colorPool)
            {
                Debug.LogError("Impossible for minColor to be larger than colorPool! Increase ColorPool to fit MinColor");
                _colorPool = _minColor;
            }
            if (_minColor > _bulbNum)
            {
                Debug.LogError("Impossible to set minColor larger than BulbNum! Increase BulbNum to fit MinColor");
                _bulbNum = _minColor;
            }
        }
    }
}
