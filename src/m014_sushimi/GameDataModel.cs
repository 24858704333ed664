/*
 * Holds the per-run state and the per-level tuning for the sushi game. InitGameData zeroes the run
 * counters inherited from the base model and rebuilds the statistic records. BasicSetup then reads
 * one level's entry from levelSetting into private fields, which are exposed only through
 * read-only getters. It also derives the star thresholds and the per-stage score, and sets
 * targetScore according to the engine GameGM.instance is running. GameGM.Init calls InitGameData
 * before BasicSetup, and that order matters because InitGameVar zeroes targetScore.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using PelraVio;

namespace m014_sushimi
{
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        private int _typeNum;
        private int _indexCount;
        private int _groupCount;//1-10 can be any
        /// <summary>
        /// Number of stages in the level; LoadLevelSettingData divides _maxScore by it to get
        /// _maxStageScore.
        /// </summary>
        private int _totalStage;

        private int _beltCount;

        //combo
        private int _maxComboCount;
        private int _comboBaseBonus;
        private int _comboPlusBonus;

        private int _totalQuestion; //total question to next belt
        private float _questionTime;


        //score management (number for every level)
        private int _maxScore; //no win (NO win in this game)
        /// <summary>
        /// The three thresholds are not read directly from the settings. They are computed as
        /// fractions of _maxScore, using the LevelDown, LevelUp and Excellent settings.
        /// </summary>
        private int _oneStarScore;
        private int _twoStarScore;
        private int _threeStarScore;

        private int _baseScore; //the score of stage 1

        //number refresh
        public int totalCorrectSushiClicked;
        public int correctSushiClicked;

        //score related.
        public int currentStageScore; //reset in every level (notice: not stage. every level gets 1 stage)
        public int currentDataQ;
        /// <summary>
        /// These defaults are fixed here and are not loaded from the level settings; nothing in
        /// this class changes them after initialisation.
        /// </summary>
        private int _maxGroup = 10; //normal range
        private int _maxNumberInAGroup = 5;

        //default sushi
        private int _startSushi = 8;

        //tutorial
        private int _maxStageScore;//level3 - level6= 4

        [Header("Drag Ref To Here")]
        // for filling reference
        [SerializeField] private Sprite _hudIcon;

        public TrainingGameEndData trainingEndData;

        #region Getter
        public int typeNum
        {
            get
            {
                return this._typeNum;
            }
        }

        public int indexCount
        {
            get
            {
                return this._indexCount;
            }
        }
        public int groupCount
        {
            get
            {
                return this._groupCount;
            }
        }
        public int totalStage
        {
            get
            {
                return this._totalStage;
            }
        }
        public int beltCount
        {
            get
            {
                return this._beltCount;
            }
        }
        public int maxComboCount
        {
            get
            {
                return this._maxComboCount;
            }
        }
        public int comboBaseBonus
        {
            get
            {
                return this._comboBaseBonus;
            }
        }
        public int comboPlusBonus
        {
            get
            {
                return this._comboPlusBonus;
            }
        }
        public int totalQuestion
        {
            get
            {
                return this._totalQuestion;
            }
        }
        public float questionTime
        {
            get
            {
                return this._questionTime;
            }
        }
        public int maxScore
        {
            get
            {
                return this._maxScore;
            }
        }
        public int oneStarScore
        {
            get
            {
                return this._oneStarScore;
            }
        }
        public int twoStarScore
        {
            get
            {
                return this._twoStarScore;
            }
        }
        public int threeStarScore
        {
            get
            {
                return this._threeStarScore;
            }
        }
        public int baseScore
        {
            get
            {
                return this._baseScore;
            }
        }
        public int maxGroup
        {
            get
            {
                return this._maxGroup;
            }
        }
        public int maxNumberInAGroup
        {
            get
            {
                return this._maxNumberInAGroup;
            }
        }
        public int startSushi
        {
            get
            {
                return this._startSushi;
            }
        }
        public int maxStageScore
        {
            get
            {
                return this._maxStageScore;
            }
        }
        public Sprite hudIcon
        {
            get
            {
                return this._hudIcon;
            }
        }
        #endregion Getter

        /// <summary>
        /// Resets the counters first, then rebuilds stats. Calling this after BasicSetup would zero
        /// the targetScore that BasicSetup just set.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }
        /// <summary>
        /// Loading must come before SetTargetScore, because the normal and replay targets read
        /// _twoStarScore, which LoadLevelSettingData computes.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();//change target score
        }

        /// <summary>
        /// Returns the training progress held by the base model, or null when none is set.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
            {
                return currentTrainingProgress;
            }
            
            return null;
        }

        #region private method
        private void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;

            currentQuestion = 0;
            correctQuestion = 0;

            combo = 0;
            highestCombo = 0;

            //disabled when tutorial is done.
            currentStage = 0; //notice:level

            currentStageScore = 0;
            currentDataQ = 0;
            totalCorrectSushiClicked = 0;
            correctSushiClicked = 0;
        }

        /// <summary>
        /// Replaces the stats list rather than appending to it. The first record is marked
        /// larger-is-better and the second smaller-is-better; their order in the list is the order
        /// they are added.
        /// </summary>
        private void InitRecordStatistics()
        {
            stats = new List<GameStatisticRecord>();
            GameStatisticRecord statistic = new GameStatisticRecord();
            statistic.type = "最佳成績";
            statistic.unit = "題";
            statistic.isLargerBetter = true;
            stats.Add(statistic);

            GameStatisticRecord statistic2 = new GameStatisticRecord();
            statistic2.type = "遊玩時間";
            statistic2.unit = "秒";
            statistic2.isLargerBetter = false;
            stats.Add(statistic2);
        }

        /// <summary>
        /// Reads every tuning value for one level from levelSetting, keyed by the level number as a
        /// string, so level 5 reads the "5" entry. int.Parse throws on a non-numeric value. After
        /// loading, it derives _maxStageScore by integer division: MaxScore 1000 over TotalStage 3
        /// gives 333.
        /// </summary>
        private void LoadLevelSettingData(int serverLevel)
        {
            currentLevel = serverLevel;

            _groupCount = int.Parse(levelSetting[serverLevel.ToString()]["GroupCount"]);
            _indexCount = int.Parse(levelSetting[serverLevel.ToString()]["IndexCount"]);
            _totalStage = int.Parse(levelSetting[serverLevel.ToString()]["TotalStage"]);
            _beltCount = int.Parse(levelSetting[serverLevel.ToString()]["BeltCount"]);
            _typeNum = int.Parse(levelSetting[serverLevel.ToString()]["TypeNum"]);
            _maxComboCount = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            // MaxScore has to be assigned before the three lines below, which multiply by it
            // through the maxScore getter.
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // Fractions are parsed with the invariant culture, so a value such as 0.6 reads the
            // same under a locale that uses a comma as the decimal separator. FloorToInt truncates
            // the product: 0.6 × 1000 = 600, and 0.75 × 999 = 749.25 becomes 749.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * this.maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * this.maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * this.maxScore);
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);


            // groupCount × indexCount is the number of slots available for types. With 2 groups ×
            // 3 indices = 6, a typeNum of 8 is logged and becomes 6, while a typeNum of 6 or less
            // is left as it is.
            if (_groupCount * _indexCount < _typeNum)
            {
                Debug.LogError("groupCount ,indexCount , typeNum is not matching. auto clamped to prevent error");
                _typeNum = Mathf.Clamp(_typeNum, 1, _groupCount * _indexCount);
            }

            //update stageScore and questionPerBelt
            _maxStageScore = this._maxScore / this.totalStage;
        }

        /// <summary>
        /// Chooses the goal score from the engine GameGM is running. Normal and replay both aim for
        /// the two-star threshold, training takes its target from the current training progress,
        /// and any other engine gets 0.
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
                // Relies on currentTrainingProgress having been filled before BasicSetup runs in
                // training.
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
