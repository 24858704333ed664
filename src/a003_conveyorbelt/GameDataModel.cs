/*
 * Holds one level's tuning values for the conveyor belt game, plus per-session counters and
 * statistic records that come from GameDataModelBase. InitGameData resets the counters and
 * rebuilds the statistic records. BasicSetup then reads every tuning value for a level from
 * levelSetting, keyed by the level number as text, and derives the star thresholds and the target
 * score from them. The target score depends on GameGM's current engine mode, and in training on
 * currentTrainingProgress, so both must be in place before BasicSetup runs.
 */
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using UnityEngine;

namespace a003_conveyorbelt
{
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        /// <summary>
        /// Sprite assigned in the Inspector and exposed read-only through hudIcon.
        /// </summary>
        [Header("Drag Ref To Here")]
        [SerializeField] private Sprite _hudIcon;

        /// <summary>
        /// Each level value below is written only by LoadLevelSettingData and read through a
        /// get-only property, so no other code can change it during a level.
        /// </summary>
        private int _colorPoolNum;
        public int colorPoolNum => _colorPoolNum;
        private int _goodsShapePool;
        public int goodsShapePool => _goodsShapePool;
        private int _bridgeNum;
        public int bridgeNum => _bridgeNum;

        private int _doubleColorGoodsPool;
        public int doubleColorGoodsPool => _doubleColorGoodsPool;
        private int _normalExitNum;
        public int normalExitNum => _normalExitNum;
        private int _doubleColorExitNum;
        public int doubleColorExitNum => _doubleColorExitNum;
        private int _totalQuestion;
        public int totalQuestion => _totalQuestion;
        private int _limitExitNum;
        public int limitExitNum => _limitExitNum;
        private int _unnecessaryExitNum;
        public int unnecessaryExitNum => _unnecessaryExitNum;
        private int _totalExitNum;
        public int totalExitNum => _totalExitNum;

        private float _minSpawnTime;
        public float minSpawnTime => _minSpawnTime;
        private float _maxSpawnTime;
        public float maxSpawnTime => _maxSpawnTime;
        private float _goodsSpeed;
        public float goodsSpeed => _goodsSpeed;

        private int _expressGoodsNum;
        public int expressGoodsNum => _expressGoodsNum;
        private float _expressGoodsSpeed;
        public float expressGoodsSpeed => _expressGoodsSpeed;

        private float _questionTime;
        public float questionTime => _questionTime;

        private int _maxScore;
        public int maxScore => _maxScore;
        private int _oneStarScore;
        public int oneStarScore => _oneStarScore;
        private int _twoStarScore;
        public int twoStarScore => _twoStarScore;
        private int _threeStarScore;
        public int threeStarScore => _threeStarScore;
        private int _maxComboCount;
        public int maxComboCount => _maxComboCount;
        private int _comboBaseBonus;
        public int comboBaseBonus => _comboBaseBonus;
        private int _comboPlusBonus;
        public int comboPlusBonus => _comboPlusBonus;
        private int _baseScore;
        public int baseScore => _baseScore;

        /// <summary>給每一關不同data, 不用checker</summary>
        public int currentDataQ = 0;

        private int _limitExitCount = 2;
        public int limitExitCount => _limitExitCount;
        public Sprite hudIcon => _hudIcon;

        public TrainingGameEndData trainingEndData;

        /// <summary>
        /// InitGameVar zeroes the counters before InitRecordStatistics replaces the list; GameGM
        /// calls this before any BasicSetup.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        /// <summary>
        /// SetTargetScore reads _twoStarScore, so it must run after the level load.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            //根據關卡設定相關資料
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }

        /// <summary>
        /// Returns currentTrainingProgress as it is, or null when it is unset.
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
        /// Also zeroes currentDataQ and currentStage, so every counter of a new session starts at
        /// zero.
        /// </summary>
        private void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;
            currentDataQ = 0;
            currentStage = 0;
        }

        private void InitRecordStatistics()
        {
            // Each call replaces the list with new records in a fixed order: best result counted
            // in goods, highest run of consecutive correct answers, and accuracy in percent. All
            // three treat larger values as better.
            stats = new List<GameStatisticRecord>();
            GameStatisticRecord gsr1 = new GameStatisticRecord();
            gsr1.type = "最佳成績";
            gsr1.unit = "件貨物";
            gsr1.isLargerBetter = true;
            stats.Add(gsr1);

            GameStatisticRecord gsr2 = new GameStatisticRecord();
            gsr2.type = "最高連對";
            gsr2.unit = "次";
            gsr2.isLargerBetter = true;
            stats.Add(gsr2);

            GameStatisticRecord gsr3 = new GameStatisticRecord();
            gsr3.type = "準確度";
            gsr3.unit = "%";
            gsr3.isLargerBetter = true;
            stats.Add(gsr3);
        }

        /// <summary>
        /// Each value is read as levelSetting[level as text][column], so level 7 reads columns
        /// under "7". int.Parse and float.Parse throw on text that is not a number, which stops the
        /// load partway and leaves the later fields unset.
        /// </summary>
        private void LoadLevelSettingData(int serverLevel)
        {
            // 讀取Level 資料
            currentLevel = serverLevel;
            // map generate
            _colorPoolNum = int.Parse(levelSetting[serverLevel.ToString()]["ColorPool"]);
            _doubleColorGoodsPool = int.Parse(levelSetting[serverLevel.ToString()]["DoubleColorGoodsPool"]);
            _goodsShapePool = int.Parse(levelSetting[serverLevel.ToString()]["GoodsShapePool"]);
            _bridgeNum = int.Parse(levelSetting[serverLevel.ToString()]["BridgeNum"]);
            _normalExitNum = int.Parse(levelSetting[serverLevel.ToString()]["NormalExitNum"]);
            _doubleColorExitNum = int.Parse(levelSetting[serverLevel.ToString()]["DoubleColorExitNum"]);
            _limitExitNum = int.Parse(levelSetting[serverLevel.ToString()]["LimitExitNum"]);
            // speed
            _goodsSpeed = float.Parse(levelSetting[serverLevel.ToString()]["GoodsSpeed"], CultureInfo.InvariantCulture);
            _expressGoodsNum = int.Parse(levelSetting[serverLevel.ToString()]["ExpressGoodsNum"]);
            _expressGoodsSpeed = float.Parse(levelSetting[serverLevel.ToString()]["ExpressGoodsSpeed"], CultureInfo.InvariantCulture);
            // generate time 
            _minSpawnTime = float.Parse(levelSetting[serverLevel.ToString()]["MinSpawnTimer"], CultureInfo.InvariantCulture);
            _maxSpawnTime = float.Parse(levelSetting[serverLevel.ToString()]["MaxSpawnTimer"], CultureInfo.InvariantCulture);
            // endpoint
            _totalExitNum = int.Parse(levelSetting[serverLevel.ToString()]["TotalExitNum"]);
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            // score
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // Star thresholds are floored fractions of maxScore: with MaxScore 1000, LevelDown 0.5
            // gives 500 and LevelUp 0.75 gives 750. _maxScore must be set above these lines,
            // because maxScore reads it.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore =
                Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _maxComboCount = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);
            // Double-color exits need at least one double-color goods type, so an empty pool that
            // has such exits is logged and raised to 1.
            if (_doubleColorGoodsPool == 0 && _doubleColorExitNum > 0)
            {
                Debug.LogError("data error , DoubleColorExitNum is more than 0 but DoubleColorGoodsPool equals 0");
                _doubleColorGoodsPool = 1;
            }

            // The exit total is forced to equal the sum of its parts: 3 normal, 1 double-color and
            // 1 limit exit with TotalExitNum 6 logs an error and sets the total to 5.
            if (_normalExitNum + _doubleColorExitNum + _limitExitNum != _totalExitNum)
            {
                Debug.LogError(
                    "data error , _totalExitNum is not equal to the sum of  _normalExitNum + _doubleColorExitNum + _limitExitNum");
                _totalExitNum = _normalExitNum + _doubleColorExitNum + _limitExitNum;
            }
        }

        /// <summary>
        /// Normal and replay both use the two-star threshold. Training takes
        /// currentTrainingProgress.target, which must hold a value. Any other mode gets 0.
        /// </summary>
        private void SetTargetScore()
        {
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.normal)
            {
                targetScore = _twoStarScore;
            }
            else if (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.replay)
            {
                targetScore = _twoStarScore;
            }
            else if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                //將 target score改爲 Training Target Score
                targetScore = currentTrainingProgress.target.Value;
            }
            else
            {
                targetScore = 0;
            }
        }
    }
}
