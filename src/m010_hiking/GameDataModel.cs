/*
 * Holds one session's counters and the numeric settings for the chosen level of the hiking game.
 * InitGameData resets the counters, the fixed prompt texts and the statistics list. BasicSetup
 * then copies one row of the inherited levelSetting table into read-only properties and picks the
 * target score. GameGM calls LoadDatas, InitGameData and BasicSetup in that order. BasicSetup must
 * come after InitGameData, because InitGameVar sets targetScore back to 0. SetTargetScore reads
 * GameGM.instance, so that singleton must already be assigned.
 */
using System.Collections.Generic;
using System.Globalization;
using PelraVio;
using UnityEngine;

namespace m010_hiking
{
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        /// <summary>
        /// Assigned in the inspector and exposed read-only through hudIcon.
        /// </summary>
        [Header("Drag Ref To Here")]
        [SerializeField] private Sprite _hudIcon;

        /// <summary>
        /// Per-session counters; InitGameVar sets all three back to 0.
        /// </summary>
        public int correctAnswer;
        public int wrongAnswerCombo;
        public int currentDataQ;

        /// <summary>
        /// These read-only settings are written only by LoadLevelSettingData, so each reads 0 until
        /// BasicSetup has run for a level.
        /// </summary>
        public int totalQuestion { get { return _totalQuestion; } }
        int _totalQuestion;
        public int itemPool { get { return _itemPool; } }
        int _itemPool;
        public int choiceNum { get { return _choiceNum; } }
        int _choiceNum;
        public int correctToLevelUp { get { return _correctToLevelUp; } }
        int _correctToLevelUp;
        public int wrongToLevelDown { get { return _wrongToLevelDown; } }
        int _wrongToLevelDown;
        public int maxComboCount { get { return _maxCombo; } }
        int _maxCombo;
        public int comboBaseBonus { get { return _comboBaseBonus; } }
        int _comboBaseBonus;
        public int comboPlusBonus { get { return _comboPlusBonus; } }
        int _comboPlusBonus;
        public int minTime { get { return _minTime; } }
        int _minTime;
        public int maxTime { get { return _maxTime; } }
        int _maxTime;
        public float timeGap { get { return _timeGap; } }
        float _timeGap;
        public int timeGapBouns { get { return _timeGapBouns; } }
        int _timeGapBouns;
        public int correctBouns { get { return _correctBouns; } }
        int _correctBouns;
        public float questionTime { get { return _questionTime; } }
        float _questionTime;
        public int maxScore { get { return _maxScore; } }
        int _maxScore;
        public int oneStarScore { get { return _oneStarScore; } }
        int _oneStarScore;
        public int twoStarScore { get { return _twoStarScore; } }
        int _twoStarScore;
        public int threeStarScore { get { return _threeStarScore; } }
        int _threeStarScore;
        public int baseScore { get { return _baseScore; } }
        int _baseScore;

        /// <summary>
        /// InitGameVar sets these bounds to 2 and 10 on every reset.
        /// </summary>
        public int minChoiceNum;
        public int maxChoiceNum;
        public string[] wordsToBeUsed;
        /// <summary>
        /// InitGameVar fills this with a fixed table of 20 entries.
        /// </summary>
        public int[] typeActualNum;

        /// <summary>
        /// Not set anywhere in this class.
        /// </summary>
        public TrainingGameEndData trainingEndData;
        public Sprite hudIcon { get { return _hudIcon; } }

        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }

        /// <summary>
        /// Both branches return currentTrainingProgress, so the result is null exactly when that
        /// field is null.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
                return currentTrainingProgress;
            return null;
        }

        void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;
            currentStage = 0;        
            currentDataQ = 0;       
            wrongAnswerCombo = 0;   
            minChoiceNum = 2;
            maxChoiceNum = 10;

            // Index 0 asks the player to memorise the items, and index 1 asks for the item that
            // was not on the previous page.
            wordsToBeUsed = new string[2];
            wordsToBeUsed[0] = "請記住這些物件";
            wordsToBeUsed[1] = "請選擇上一頁沒有出現的物品";
            typeActualNum = new int[20] { 5, 6, 11, 13, 14, 15, 16, 22, 19, 32, 18, 23, 28, 29, 30, 31, 20, 33, 4, 21 };
        }

        void InitRecordStatistics()
        {
            // A new list is built on every call, so records from an earlier session are dropped.
            // It always holds three entries in this order: correct answers, highest streak, and
            // accuracy in percent. All three count larger values as better.
            stats = new List<GameStatisticRecord>();

            GameStatisticRecord temp_stat = new GameStatisticRecord
            {
                type = "答對題數", unit = "題", isLargerBetter = true
            };
            stats.Add(temp_stat);

            temp_stat = new GameStatisticRecord
            {
                type = "最高連對", unit = "題", isLargerBetter = true
            };
            stats.Add(temp_stat);

            temp_stat = new GameStatisticRecord
            {
                type = "準確度", unit = "%", isLargerBetter = true
            };
            stats.Add(temp_stat);
        }

        void LoadLevelSettingData(int serverLevel)
        {
            currentLevel = serverLevel;
            // Every setting is read from the row keyed by the level number as text, for example
            // "7". int.Parse uses the device culture and throws FormatException on text that is
            // not a number.
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            _choiceNum = int.Parse(levelSetting[serverLevel.ToString()]["ChoiceNum"]);
            _correctToLevelUp = int.Parse(levelSetting[serverLevel.ToString()]["CorrectToLevelUp"]);
            _wrongToLevelDown = int.Parse(levelSetting[serverLevel.ToString()]["WrongToLevelDown"]);
            _itemPool = int.Parse(levelSetting[serverLevel.ToString()]["ItemPool"]);
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _minTime = int.Parse(levelSetting[serverLevel.ToString()]["MinReactTime"]);
            _maxTime = int.Parse(levelSetting[serverLevel.ToString()]["MaxReactTime"]);
            _maxCombo = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            // Parsed with a dot as the decimal separator, whatever the device's locale.
            _timeGap = float.Parse(levelSetting[serverLevel.ToString()]["ReactGap"], CultureInfo.InvariantCulture);
            _timeGapBouns = int.Parse(levelSetting[serverLevel.ToString()]["ReactGapBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
        }

        void SetTargetScore()
        {
            // Normal and replay both aim for the two-star threshold. Training takes its target
            // from the current training progress, which must be non-null there. Any other engine,
            // such as the interactive tutorial, gets 0.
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
                targetScore = 0;
        }
    }
}
