/*
 * Keeps the per-level settings and run counters for this game. InitGameData resets the counters,
 * rebuilds the direction and action lists and creates the statistic records. BasicSetup(level)
 * then parses one row of the inherited levelSetting table into private fields, adds a few fixed
 * constants, and sets targetScore from the engine that GameGM.instance is running. Everything is
 * exposed through read-only properties, so other code can change these values only by calling the
 * two setup methods again.
 */
using PelraVio;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace f009_darumaotoshi
{
    /// <summary>
    /// GameGM calls InitGameData before BasicSetup in the normal, training and replay paths, and
    /// never calls either in the interactive tutorial.
    /// </summary>
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        /// <summary>
        /// The fields from here through _reactGap are read from the level table in
        /// LoadLevelSettingData; _maxRepeatAnsInput and the fields below it are fixed constants set
        /// in the same method.
        /// </summary>
        private int _boardColorPool;
        private int _rhombusColorPool;
        private int _arrowPool;
        private int _minBoardToBomb;
        private int _maxBoardToBomb;
        private bool _randomSwitchMode;

        private int _totalQuestion;
        private float _questionTime;
        private int _maxScore;
        private int _oneStarScore;
        private int _twoStarScore;
        private int _threeStarScore;
        private int _baseScore;
        private int _maxComboCount;
        private int _comboBaseBonus;
        private int _comboPlusBonus;
        private int _reactGapBonus;
        private float _minReactTime;
        private float _maxReactTime;
        private float _reactGap;
        private int _maxRepeatAnsInput;

        /// <summary>
        /// These stay null until InitGameData runs and are rebuilt as new lists on every call.
        /// </summary>
        private List<ArrowDirection> _totalPossibleDirection;
        private List<CorrectAction> _totalPossibleAction;

        private int _remainBoardsToGenDaruma;

        private int _maxShowingBoard;
        private float _validDragDistance;
        private float _spawnInterval;

        /// <summary>
        /// The HUD icon is assigned in the Inspector and is not changed by code.
        /// </summary>
        [Header("Drag Ref To Here")]
        [SerializeField]
        private Sprite _hudIcon;
        public TrainingGameEndData trainingEndData;

        public int boardColorPool { get { return _boardColorPool; } }
        public int rhombusColorPool { get { return _rhombusColorPool; } }
        public int arrowPool { get { return _arrowPool; } }
        public int minBoardToBomb { get { return _minBoardToBomb; } }
        public int maxBoardToBomb { get { return _maxBoardToBomb; } }
        public bool randomSwitchMode { get { return _randomSwitchMode; } }

        public int totalQuestion { get { return _totalQuestion; } }
        public float questionTime { get { return _questionTime; } }
        public int maxScore { get { return _maxScore; } }
        public int oneStarScore { get { return _oneStarScore; } }
        public int twoStarScore { get { return _twoStarScore; } }
        public int threeStarScore { get { return _threeStarScore; } }
        public int baseScore { get { return _baseScore; } }
        public int maxComboCount { get { return _maxComboCount; } }
        public int comboBaseBonus { get { return _comboBaseBonus; } }
        public int comboPlusBonus { get { return _comboPlusBonus; } }
        public int reactGapBonus { get { return _reactGapBonus; } }
        public float minReactTime { get { return _minReactTime; } }
        public float maxReactTime { get { return _maxReactTime; } }
        public float reactGap { get { return _reactGap; } }
        public int maxRepeatAnsInput { get { return _maxRepeatAnsInput; } }

        public List<ArrowDirection> totalPossibleDirection { get { return _totalPossibleDirection; } }
        public List<CorrectAction> totalPossibleAction { get { return _totalPossibleAction; } }

        public int remainBoardsToGenDaruma { get { return _remainBoardsToGenDaruma; } }

        public int maxShowingBoards { get { return _maxShowingBoard; } }
        public float validDragDistance { get { return _validDragDistance; } }
        public float spawnInterval { get { return _spawnInterval; } }

        public Sprite hudIcon { get { return _hudIcon; } }

        /// <summary>
        /// The counter reset runs before the statistic records are created; neither step reads the
        /// level settings, so this can run before BasicSetup.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }
        /// <summary>
        /// The level must be loaded first, because SetTargetScore reads _twoStarScore, which
        /// LoadLevelSettingData computes.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }

        private void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;

            // The enum lists are rebuilt on each reset, so any earlier list reference held
            // elsewhere is left unchanged.
            InitEnumLists();
        }

        private void InitEnumLists()
        {
            _totalPossibleDirection = new List<ArrowDirection>();
            // Only the underlying values 0 to 3 are cast and added, so an ArrowDirection member
            // with any other value never appears in this list.
            for (var i = 0; i < 4; i++)
            {
                _totalPossibleDirection.Add((ArrowDirection)i);
            }

            _totalPossibleAction = new List<CorrectAction>();
            // Likewise only CorrectAction values 0 to 2 are included.
            for (var i = 0; i < 3; i++)
            {
                _totalPossibleAction.Add((CorrectAction)i);
            }
        }

        private void InitRecordStatistics()
        {
            // A new list replaces any previous one, so each run starts with exactly three records
            // in this fixed order.
            stats = new List<GameStatisticRecord>();

            var gameStatisticRecord = new GameStatisticRecord();
            gameStatisticRecord.type = "答對題數";
            gameStatisticRecord.unit = "題";
            gameStatisticRecord.isLargerBetter = true;
            stats.Add(gameStatisticRecord);

            var gameStatisticRecord2 = new GameStatisticRecord();
            gameStatisticRecord2.type = "最高連對";
            gameStatisticRecord2.unit = "題";
            gameStatisticRecord2.isLargerBetter = true;
            stats.Add(gameStatisticRecord2);

            var gameStatisticRecord3 = new GameStatisticRecord();
            gameStatisticRecord3.type = "平均反應時間";
            gameStatisticRecord3.unit = "秒";
            // This third record is the only one where a smaller value counts as better.
            gameStatisticRecord3.isLargerBetter = false;
            stats.Add(gameStatisticRecord3);
        }

        /// <summary>
        /// Every lookup indexes levelSetting by the level number as a string, then by column name;
        /// a value that cannot be parsed makes int.Parse or float.Parse throw a FormatException.
        /// </summary>
        private void LoadLevelSettingData(int serverLevel)
        {
            // currentLevel is set to the level exactly as passed in.
            currentLevel = serverLevel; //temp

            _boardColorPool = int.Parse(levelSetting[serverLevel.ToString()]["BoardColorPool"]);
            // The WoodColorPool column fills the rhombus color pool.
            _rhombusColorPool = int.Parse(levelSetting[serverLevel.ToString()]["WoodColorPool"]);
            _arrowPool = int.Parse(levelSetting[serverLevel.ToString()]["ArrowPool"]);
            _minBoardToBomb = int.Parse(levelSetting[serverLevel.ToString()]["MinBoardToBomb"]);
            _maxBoardToBomb = int.Parse(levelSetting[serverLevel.ToString()]["MaxBoardToBomb"]);
            // bool.Parse accepts True or False in any letter case.
            _randomSwitchMode = bool.Parse(levelSetting[serverLevel.ToString()]["RandomMode"]);
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            // The floats are parsed with the invariant culture so a dot decimal separator works
            // whatever the device locale is.
            _questionTime = float.Parse(levelSetting[serverLevel.ToString()]["QuestionTimeLimit"], CultureInfo.InvariantCulture);
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // _maxScore must already be set above, because the maxScore property is read here; for
            // example, a LevelDown of 0.4 with a maxScore of 1000 gives Mathf.FloorToInt(400.0) =
            // 400, and 0.333 gives 333.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _maxComboCount = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);
            _minReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MinReactTime"], CultureInfo.InvariantCulture);
            _maxReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MaxReactTime"], CultureInfo.InvariantCulture);
            _reactGap = float.Parse(levelSetting[serverLevel.ToString()]["ReactGap"], CultureInfo.InvariantCulture);
            _reactGapBonus = int.Parse(levelSetting[serverLevel.ToString()]["ReactGapBonus"]);

            // These values are fixed in code for every level, not read from the table.
            _maxRepeatAnsInput = 2;

            _remainBoardsToGenDaruma = 6;

            _maxShowingBoard = 14;

            _spawnInterval = 0.25f;

            _validDragDistance = 0.4f;

        }

        /// <summary>
        /// The result depends on the engine chosen in GameGM.Init, so that choice must be made
        /// before BasicSetup is called.
        /// </summary>
        private void SetTargetScore()
        {
            if (GameGM.instance.currentGameEngine == GameController.GameEngine.normal)
            {
                // Normal and replay runs both aim for the two-star score.
                targetScore = _twoStarScore;
            }
            else if(GameGM.instance.currentGameEngine == GameController.GameEngine.replay)
            {
                targetScore = _twoStarScore;
            }
            else if (GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                // A training run takes its goal from the current training progress, not from the
                // level table.
                targetScore = currentTrainingProgress.target.Value;
            }
            else
            {
                // Any other engine gets a target of 0.
                targetScore = 0;
            }
        }
    }
}
