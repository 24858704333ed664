/*
 * Holds one memory-card session's level settings and live counters. GameGM calls LoadDatas, then
 * InitGameData, then BasicSetup. InitGameData zeroes the counters and rebuilds the statistics
 * list. BasicSetup reads the server-level row of the level table, turns its fractional star
 * thresholds into scores, then loads the sub-level named by StartLevel from the in-game table.
 * Last, it picks the target score for the running engine. The private fields are filled only by
 * these loaders and are exposed through read-only properties, so they stay at their defaults until
 * BasicSetup runs.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace m006_memorycard
{
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {

        private int _totalQuestion;
        private int _setBonus;

        private float _questionTime;
        private float _waitTime;

        private int _startCardNum;
        private int _startFireCardNum;
        private int _minKindNum;
        private int _amtOfKind;

        private int _correctToLevelUp;
        private int _wrongToLevelDown;

        private int _typePool;

        // Score Analytics
        private int _maxScore;
        /// <summary>
        /// Star thresholds come from fractions of _maxScore, rounded down. For example, MaxScore
        /// 1000 with LevelDown "0.4" gives 400, and MaxScore 999 with LevelUp "0.755" gives 754.
        /// </summary>
        private int _oneStarScore;
        private int _twoStarScore;
        private int _threeStarScore;
        private int _baseScore;

        public int wrongQuestion = 0;
        public int subLevel; // Local sub levels (Current progress)

        public int fireID = 0;

        public int totalCorrectCardClick = 0;
        public int setClicked = 0;
        public int totalSetClicked = 0;
        public int highestSetClicked = 0;


        //Assets reference
        [Header("Drag Ref To Here")]
        [SerializeField] Sprite _hudIcon;

        public TrainingGameEndData trainingEndData;

        #region Getter&Setter
        public int totalQuestion
        {
            get { return _totalQuestion; }
        }
        public int setBonus
        {
            get { return _setBonus; }
        }
        public float questionTime
        {
            get { return _questionTime; }
        }
        public float waitTime
        {
            get { return _waitTime; }
        }
        public int startCardNum
        {
            get { return _startCardNum; }
        }
        public int startFireCardNum
        {
            get { return _startFireCardNum; }
        }
        public int minKindNum
        {
            get { return _minKindNum; }
        }
        public int amtOfKind
        {
            get { return _amtOfKind; }
        }
        public int correctToLevelUp
        {
            get { return _correctToLevelUp; }
        }
        public int wrongToLevelDown
        {
            get { return _wrongToLevelDown; }
        }
        public int typePool
        {
            get { return _typePool; }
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
        public Sprite hudIcon
        {
            get { return _hudIcon; }
        }
        #endregion

        /// <summary>
        /// InitGameVar runs before InitRecordStatistics. Both only reset state, so calling this
        /// again before a new round starts from zero.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();


        }

        /// <summary>
        /// The order matters: SetTargetScore reads _twoStarScore, which LoadLevelSettingData fills
        /// first. Reversing the calls would set the normal and replay target from the previous
        /// level, or from 0.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }

        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
            {
                return currentTrainingProgress;
            }

            return null;
        }

        /// <summary>
        /// targetScore is zeroed here and set again only by BasicSetup's SetTargetScore.
        /// </summary>
        void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = 0;           
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;
            totalCorrectCardClick = 0;
            wrongQuestion = 0;
            setClicked = 0;
            totalSetClicked = 0;
            highestSetClicked = 0;
            fireID = 0;
            currentStage = 0;
        }

        /// <summary>
        /// These three entries are listed in a fixed order. A larger value counts as better for
        /// each of them.
        /// </summary>
        void InitRecordStatistics()
        {
            // A new list replaces the old one, so repeated initialisation does not append
            // duplicate entries. The three entries are a label and unit for correct questions,
            // correct cards and the highest set count.
            this.stats = new List<GameStatisticRecord>();
            GameStatisticRecord stat1 = new GameStatisticRecord();
            stat1.type = "答對題數";
            stat1.unit = "題";
            stat1.isLargerBetter = true;
            stats.Add(stat1);
            GameStatisticRecord stat2 = new GameStatisticRecord();
            stat2.type = "正確答案數";
            stat2.unit = "張卡牌";
            stat2.isLargerBetter = true;
            stats.Add(stat2);
            GameStatisticRecord stat3 = new GameStatisticRecord();
            stat3.type = "最高選取組合數";
            stat3.unit = "組";
            stat3.isLargerBetter = true;
            stats.Add(stat3);
        }

        /// <summary>
        /// Every value is read from the row keyed by the level number as text, for example 12
        /// becomes "12". int.Parse throws on a non-numeric cell, and the float fields are parsed
        /// with InvariantCulture so "0.5" reads the same on any device locale.
        /// </summary>
        void LoadLevelSettingData(int server_level)
        {
            //Pull From Level Setting

            currentLevel = server_level;
            _typePool = int.Parse(levelSetting[server_level.ToString()]["TypePool"]);
            _totalQuestion = int.Parse(levelSetting[server_level.ToString()]["TotalQuestion"]);
            _maxScore = int.Parse(levelSetting[server_level.ToString()]["MaxScore"]);
            _setBonus = int.Parse(levelSetting[server_level.ToString()]["SetBonus"]);
            // maxScore returns _maxScore, which was assigned two lines up. The three star lines
            // must therefore stay below the MaxScore line, or they would multiply by the previous
            // level's value.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[server_level.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[server_level.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[server_level.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            _baseScore = int.Parse(levelSetting[server_level.ToString()]["BaseScore"]);
            _waitTime = float.Parse(levelSetting[server_level.ToString()]["MaxTimerForMemory"], CultureInfo.InvariantCulture);
            _correctToLevelUp = int.Parse(levelSetting[server_level.ToString()]["CorrectToLevelUp"]);
            // The value comes from the "WrongToLose" column, not a column named for levelling
            // down.
            _wrongToLevelDown = int.Parse(levelSetting[server_level.ToString()]["WrongToLose"]);
            // The starting sub-level comes from this row, and its card layout is loaded from the
            // second table right away.
            subLevel = int.Parse(levelSetting[server_level.ToString()]["StartLevel"]);

            LoadSubLevelSettingData(subLevel);
        }

        /// <summary>
        /// Public so the sub-level can be switched mid-game. It overwrites only the four
        /// card-layout values and does not change subLevel, so callers keep that field in step
        /// themselves.
        /// </summary>
        public void LoadSubLevelSettingData(int _sub_level)
        {
            _startCardNum = int.Parse(inGameLevelSetting[_sub_level.ToString()]["StartCardNum"]);
            _startFireCardNum = int.Parse(inGameLevelSetting[_sub_level.ToString()]["StartFireNum"]);
            _minKindNum = int.Parse(inGameLevelSetting[_sub_level.ToString()]["MinEachKindNum"]);
            _amtOfKind = int.Parse(inGameLevelSetting[_sub_level.ToString()]["StartKindsNum"]);
        }

        /// <summary>
        /// Normal and replay both aim for the two-star score. Training takes the target from the
        /// current training progress. Any other engine, such as the interactive tutorial, gets 0.
        /// The check reads the engine from the GameGM singleton, so that must be set before
        /// BasicSetup.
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
