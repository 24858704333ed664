/*
 * Holds one level's tuning for the quick-eye game and exposes it read-only: number range, grid
 * size and cell counts, honey and bird speeds, score and star thresholds, reaction-time bonus and
 * combo settings. It also resets the run counters and statistic slots that the base model keeps.
 * GameGM calls LoadDatas, then InitGameData, then BasicSetup with a level. InitGameData zeroes the
 * counters, including targetScore. BasicSetup then parses the level's string settings into the
 * private fields and picks the target score from them, so reversing the two calls would wipe the
 * target. The private fields are written only by this class's own methods.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace a016_quickeye
{
    public class GameDataModel : GameDataModelBase<GameDataModel> 
    {

        #region Setting Private Vars
        /// <summary>
        /// Level settings are filled by LoadLevelSettingData from the levelSetting table, which is
        /// keyed by level and then by setting name. They keep their previous values until
        /// BasicSetup runs again for another level.
        /// </summary>
        int _minNum;
        int _maxNum;
        int _height;
        int _width;
        int _cell;
        int _disableCell;
        int _emptyCell;
        float _questionTime;
        int _totalQuestion;

        float _honeyRefillAmout;
        float _birdAppearSpeed;
        float _birdStealSpeed;
        float _honeyDecreaseSpeed;
        float _startHoney;

        int _maxScore;
        /// <summary>
        /// Star thresholds are stored as absolute scores, already multiplied out from the fractions
        /// in the level table.
        /// </summary>
        int _oneStarScore;
        int _twoStarScore;
        int _threeStarScore;
        int _baseScore;
        int _reactGapBonus;

        /// <summary>
        /// The reaction-time range and gap come straight from the table as seconds-style floats.
        /// Nothing here checks that the minimum is below the maximum.
        /// </summary>
        float _minReactTime;
        float _maxReactTime;
        float _reactGap;

        int _comboBaseBonus;
        int _maxCombo;
        int _comboPlusBonus;

        #endregion

        #region Setting
        public int minNum { get { return _minNum; } }
        public int maxNum { get { return _maxNum; } }
        public int height { get { return _height; } }
        public int width { get { return _width; } }
        public int cell { get { return _cell; } }
        public int disableCell { get { return _disableCell; } }
        public int emptyCell { get { return _emptyCell; } }
        public float questionTime { get { return _questionTime; } }
        public int totalQuestion { get { return _totalQuestion; } }
        public float honeyRefillAmout { get { return _honeyRefillAmout; } }
        public float birdAppearSpeed { get { return _birdAppearSpeed; } }
        public float birdStealSpeed { get { return _birdStealSpeed; } }
        public float honeyDecreaseSpeed { get { return _honeyDecreaseSpeed; } }
        public float startHoney { get { return _startHoney; } }
        public int maxScore { get { return _maxScore; } }
        public int oneStarScore { get { return _oneStarScore; } }
        public int twoStarScore { get { return _twoStarScore; } }
        public int threeStarScore { get { return _threeStarScore; } }
        public int baseScore { get { return _baseScore; } }

        public int reactGapBonus { get { return _reactGapBonus; } }

        public float minReactTime { get { return _minReactTime; } }
        public float maxReactTime { get { return _maxReactTime; } }
        public float reactGap { get { return _reactGap; } }

        public int comboBaseBonus { get { return _comboBaseBonus; } }
        public int maxCombo { get { return _maxCombo; } }
        public int comboPlusBonus { get { return _comboPlusBonus; } }
        #endregion



        /// <summary>
        /// Assigned in the Unity inspector rather than from level data.
        /// </summary>
        [Header("Drag Ref To Here")]
        [SerializeField] Sprite _hudIcon;


        public Sprite hudIcon { get { return _hudIcon; } }

        public TrainingGameEndData trainingEndData;
        /// <summary>
        /// Call this before BasicSetup, because it sets targetScore back to 0 and would erase a
        /// target already chosen.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }
        /// <summary>
        /// Parsing has to come first, because the target step reads the two-star score that the
        /// parse computes.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }
        /// <summary>
        /// Returns currentTrainingProgress exactly as it is, so callers get null whenever no
        /// training progress has been set.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
            {
                return currentTrainingProgress;
            }
            return null;
        }


        #region Set Protected Vars

        /// <summary>
        /// Zeroes score, target, question and combo counters. This is the only place _questionTime
        /// is written, and it is set to 0; the level table never supplies it.
        /// </summary>
        void InitGameVar()
        {
            this.currentScore = 0;
            this.targetScore = 0;
            this.currentQuestion = 0;
            this.correctQuestion = 0;

            this.combo = 0;
            this.highestCombo = 0;

            this._questionTime = 0.0f ;
        }

        void InitRecordStatistics() //回傳結果 (依照答對題數, 平均反應時間, 準確度)
        {
            // A new list is built on every call, so a fresh run carries over no values. The
            // records are added in a fixed order. The reaction-time record is the only one where a
            // smaller value counts as better.
            this.stats = new List<GameStatisticRecord>();
            this.stats.Add(new GameStatisticRecord()
            {
                type = "答對題數",
                unit = "題",
                isLargerBetter = true
            });
            
            this.stats.Add(new GameStatisticRecord()
            {
                type = "平均反應時間",
                unit = "秒",
                isLargerBetter = false
            });
            
            this.stats.Add(new GameStatisticRecord()
            {
                type = "準確度",
                unit = "%",
                isLargerBetter = true
            });
        }

        private void LoadLevelSettingData(int serverLevel)
        {
            // currentLevel is set before any parsing. If a later key throws, the level number is
            // already updated while the fields are only partly updated.
            this.currentLevel = serverLevel;

            // Every key must be present and parse, or this throws. Decimals are read with a dot,
            // whatever the device's locale.
            this._minNum                = int.Parse(this.levelSetting[serverLevel.ToString()]["MinNum"]);
            this._maxNum                = int.Parse(this.levelSetting[serverLevel.ToString()]["MaxNum"]);

            // Lookups use serverLevel.ToString(), so level 5 reads the row keyed "5". int.Parse
            // accepts whole numbers only, so a cell value written as "7.0" throws.
            this._height                = int.Parse(this.levelSetting[serverLevel.ToString()]["Height"]);
            this._width                 = int.Parse(this.levelSetting[serverLevel.ToString()]["Width"]);
            this._cell                  = int.Parse(this.levelSetting[serverLevel.ToString()]["Cell"]);
            this._disableCell           = int.Parse(this.levelSetting[serverLevel.ToString()]["DisableCell"]);
            this._emptyCell             = int.Parse(this.levelSetting[serverLevel.ToString()]["EmptyCell"]);
            this._totalQuestion         = int.Parse(this.levelSetting[serverLevel.ToString()]["TotalQuestion"]);


            this._startHoney            = float.Parse(this.levelSetting[serverLevel.ToString()]["StartHoney"], CultureInfo.InvariantCulture);
            this._honeyRefillAmout      = float.Parse(this.levelSetting[serverLevel.ToString()]["HoneyRefillAmout"], CultureInfo.InvariantCulture);
            this._birdAppearSpeed       = float.Parse(this.levelSetting[serverLevel.ToString()]["BirdAppearSpeed"], CultureInfo.InvariantCulture);
            this._birdStealSpeed        = float.Parse(this.levelSetting[serverLevel.ToString()]["BirdStealSpeed"], CultureInfo.InvariantCulture);
            this._honeyDecreaseSpeed    = float.Parse(this.levelSetting[serverLevel.ToString()]["HoneyDecreaseSpeed"], CultureInfo.InvariantCulture);

            this._maxScore              = int.Parse(this.levelSetting[serverLevel.ToString()]["MaxScore"]);
            // Each fraction is multiplied by _maxScore, which must already be parsed on the line
            // above. For example, MaxScore 1000 with LevelDown 0.4 gives floor(400.0) = 400. A
            // fraction of 0.3337 gives 333, because FloorToInt rounds down.
            this._oneStarScore          = Mathf.FloorToInt(float.Parse(this.levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * this.maxScore);
            this._twoStarScore          = Mathf.FloorToInt(float.Parse(this.levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * this.maxScore);
            this._threeStarScore        = Mathf.FloorToInt(float.Parse(this.levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * this.maxScore);
            this._baseScore             = int.Parse(this.levelSetting[serverLevel.ToString()]["BaseScore"]);

            this._maxCombo              = int.Parse(this.levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            this._comboBaseBonus        = int.Parse(this.levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            this._comboPlusBonus        = int.Parse(this.levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);

            this._reactGapBonus         = int.Parse(this.levelSetting[serverLevel.ToString()]["ReactGapBonus"]);

            this._minReactTime          = float.Parse(this.levelSetting[serverLevel.ToString()]["MinReactTime"], CultureInfo.InvariantCulture);
            this._maxReactTime          = float.Parse(this.levelSetting[serverLevel.ToString()]["MaxReactTime"], CultureInfo.InvariantCulture);
            this._reactGap              = float.Parse(this.levelSetting[serverLevel.ToString()]["ReactGap"], CultureInfo.InvariantCulture);  
        }

        /// <summary>
        /// Reads the engine from GameGM.instance, so GameGM must exist and its engine must already
        /// be chosen. Normal and replay both aim for the two-star score. Training takes the target
        /// from currentTrainingProgress, which must be set before BasicSetup. Any other engine,
        /// such as the interactive tutorial, gets 0.
        /// </summary>
        private void SetTargetScore()
        {
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.normal)
            {
                this.targetScore = this._twoStarScore;
            }
            else if (GameGM.instance.currentGameEngine == GameController.GameEngine.replay)
            {
                this.targetScore = this._twoStarScore;
            }
            else if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                this.targetScore = this.currentTrainingProgress.target.Value;
            }
            else
            {
                this.targetScore = 0;
            }
        }
        #endregion
    }
}
