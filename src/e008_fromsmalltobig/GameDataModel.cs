/*
 * Holds one level's settings and the session counters for the game. BasicSetup parses the level's
 * row from levelSetting into private fields, which are exposed through read-only properties. It
 * then derives absolute star thresholds and the target score from those fields. InitGameData
 * resets the session counters and rebuilds the three statistic records. GameGM calls InitGameData
 * before BasicSetup, so the targetScore that InitGameVar zeroes is then set from the level.
 * SetTargetScore reads GameGM.instance, so the engine must already be chosen when BasicSetup runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using Newtonsoft.Json;
using PelraVio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace e008_fromsmalltobig
{
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        #region constValue

        /// <summary>
        /// These level settings are written only by LoadLevelSettingData and stay 0 until
        /// BasicSetup has run.
        /// </summary>
        private int _totalQuestion;
        private int _totalEleType;
        private int _pickEleType;
        private int _cardNum;
        private int _minStart;
        private int _maxStart;
        private int _spaceRange;
        private float _questionTime;

        private int _baseScore;
        private int _minTime;
        private int _maxTime;
        private float _timeGap;
        private int _timeGapBouns;
        private int _correctBouns;

        /// <summary>
        /// The star thresholds are absolute scores, each derived from maxScore and a per-level
        /// fraction rather than read directly.
        /// </summary>
        private int _maxScore;
        private int _oneStarScore;
        private int _twoStarScore;
        private int _threeStarScore;

        #endregion

        #region PublicValue

        public int totalQuestion => _totalQuestion;
        public int totalEleType => _totalEleType;
        public int pickEleType => _pickEleType;
        public int cardNum => _cardNum;
        public int minStart => _minStart;
        public int maxStart => _maxStart;
        public int spaceRange => _spaceRange;
        public float questionTime=> _questionTime ;

        public int baseScore => _baseScore;
        public int minTime => _minTime;
        public int maxTime => _maxTime;
        public float timeGap => _timeGap;
        public int timeGapBouns => _timeGapBouns;
        public int correctBouns => _correctBouns;
        public int maxScore => _maxScore;
        public int oneStarScore => _oneStarScore;
        public int twoStarScore => _twoStarScore;
        public int threeStarScore => _threeStarScore;

        [Header("Drag Ref To Here")]
        [SerializeField]
        private Sprite _hudIcon;

        #endregion

        #region Private Value

        /// <summary>
        /// These session counters are public fields that can be written from outside this class,
        /// and InitGameVar sets them back to zero on every InitGameData.
        /// </summary>
        public int correctLabelCount = 0;
        public int totalLabelClicked = 0;
        public float totalReactionTime = 0.0f;
        public string[,] chineseWords;

        #endregion

        #region JsonData

        public Sprite hudIcon => _hudIcon;

        public TrainingGameEndData trainingEndData;

        /// <summary>
        /// Only counters and statistic records are reset here; the level settings are loaded
        /// separately by BasicSetup.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        #endregion

        /// <summary>
        /// The order matters because SetTargetScore reads _twoStarScore, so the level row must be
        /// parsed first.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }

        /// <summary>
        /// Returns the inherited currentTrainingProgress as it is, which is null when none has been
        /// set.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
                return currentTrainingProgress;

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
            currentStage = 0;
            // A table of two rows with ten columns each, read as chineseWords[row 0 or 1, column 0
            // to 9].
            chineseWords = new string[,]
            {
                { "", "一", "二", "三", "四", "五", "六", "七", "八", "九" },
                { "", "十", "二十", "三十", "四十", "五十", "六十", "七十", "八十", "九十" }
            };
            correctLabelCount = 0;
            totalReactionTime = 0.0f;
            totalLabelClicked = 0;
        }

        /// <summary>
        /// Replaces the whole list, so records from an earlier session are dropped. The records are
        /// added in a fixed order at positions 0, 1 and 2, and only the third is marked
        /// smaller-is-better.
        /// </summary>
        private void InitRecordStatistics()
        {
            stats = new List<GameStatisticRecord>();
            GameStatisticRecord stats1 = new GameStatisticRecord();
            stats1.type = "答對題數";
            stats1.unit = "題";
            stats1.isLargerBetter = true;
            stats.Add(stats1);
            GameStatisticRecord stats2 = new GameStatisticRecord();
            stats2.type = "正確答案數";
            stats2.unit = "張標籤";
            stats2.isLargerBetter = true;
            stats.Add(stats2);
            GameStatisticRecord stats3 = new GameStatisticRecord();
            stats3.type = "平均反應時間";
            stats3.unit = "秒";
            stats3.isLargerBetter = false;
            stats.Add(stats3);
        }


        /// <summary>
        /// Every value is looked up under the level number as a string, so level 7 reads key "7".
        /// int.Parse uses the current culture and throws FormatException on a value that is not an
        /// integer.
        /// </summary>
        private void LoadLevelSettingData(int serverLevel)
        {
            currentLevel = serverLevel;
            #region 題數設定
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            _totalEleType = int.Parse(levelSetting[serverLevel.ToString()]["ElementTypeNum"]);
            _pickEleType = int.Parse(levelSetting[serverLevel.ToString()]["ElementPickNum"]);
            #endregion

            #region 分數與時間相關
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            _minStart = int.Parse(levelSetting[serverLevel.ToString()]["MinStartPoint"]);
            _cardNum = int.Parse(levelSetting[serverLevel.ToString()]["CardNum"]);
            _maxStart = int.Parse(levelSetting[serverLevel.ToString()]["MaxStartPoint"]);
            _spaceRange = int.Parse(levelSetting[serverLevel.ToString()]["SpacingRange"]);

            // Uses the maxScore property, so _maxScore must be assigned above first. The fractions
            // parse with InvariantCulture, so "0.75" reads the same under any device locale; with
            // maxScore 1000 it gives FloorToInt(750.0) = 750.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);

            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _minTime = int.Parse(levelSetting[serverLevel.ToString()]["MinTime"]);
            _maxTime = int.Parse(levelSetting[serverLevel.ToString()]["MaxTime"]);
            // TimeGap also parses with InvariantCulture, while the int fields around it use the
            // current culture.
            _timeGap = float.Parse(levelSetting[serverLevel.ToString()]["TimeGap"], CultureInfo.InvariantCulture);
            _timeGapBouns = int.Parse(levelSetting[serverLevel.ToString()]["TimeGapBonus"]);

            _correctBouns = int.Parse(levelSetting[serverLevel.ToString()]["CorrectBonus"]);
            #endregion
        }

        /// <summary>
        /// Normal and replay both target the two-star score. Training takes the target from
        /// currentTrainingProgress, so that object and its target must be set. Any other engine,
        /// such as interactiveTutorial, gets a target of 0.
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
