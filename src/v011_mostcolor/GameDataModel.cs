/*
 * Holds the settings and running counters for one session of a color-grid quiz game. InitGameData
 * resets the counters, records the preset stage count, fills the end-game sequence table and
 * rebuilds the statistic records. BasicSetup then reads the row for the server level, derives the
 * star thresholds from it, loads the grid settings for the starting stage and picks the target
 * score for the current game engine. Call InitGameData first: the stage clamp in
 * UpdateStageLevelData depends on the count it records.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

namespace v011_mostcolor
{
    /// <summary>
    /// The class is not partial, so the score counters, stats, currentLevel,
    /// currentTrainingProgress and both level setting tables used below come from the generic base
    /// class, which takes this class as its own type argument.
    /// </summary>
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        /*(In-Game) Original MWO Variation*/
        int _colorNum;
        /// <summary>
        /// The number of colors to place on the grid. UpdateStageLevelData lowers it to width times
        /// height when the stage row asks for more colors than there are cells.
        /// </summary>
        int _colorPool;
        int _width;
        int _height;

        /*(In-Game) Game Flow Setting*/
        int _totalQuestion;
        int _correctToLevelUp;
        int _maxComboCount;
        int _comboBaseBonus;
        int _comboPlusBonus;
        /// <summary>
        /// This is the only setting that is both public and writable. It starts at the StartLevel
        /// column, and later callers can change it and pass it back to UpdateStageLevelData.
        /// </summary>
        public int stageLevel;
        int _maxLevel;
        float _questionTime;

        /*(In-Game) Score Setting*/
        int _maxScore;
        int _oneStarScore;
        int _twoStarScore;
        int _threeStarScore;
        int _baseScore;
        int _reactGapBonus;
        float _minReactTime;
        float _maxReactTime;
        float _reactGap;

        /*(Internal) Level Max*/
        int maxPresetStageLevel;

        /*(Internal) End Game Animation*/
        [System.Serializable]
        public class EndGameAnim
        {
            /// <summary>
            /// Every value in the tables built by InitGameVar lies between 0 and 5, and the lists
            /// differ in length.
            /// </summary>
            public List<int> endGameAni = new List<int>();
        }
        /// <summary>
        /// InitGameVar replaces this list with a new one each time it runs, so any change made to
        /// it at runtime is lost on the next InitGameData.
        /// </summary>
        public List<EndGameAnim> endGameAnim;

        /// <summary>
        /// Only this sprite is set in the Unity inspector. Every other setting in the class is
        /// filled at runtime from the level tables.
        /// </summary>
        [Header("Drag Ref To Here")]
        [SerializeField] Sprite _hudIcon;

        /// <summary>
        /// These read-only accessors expose the private fields. The fields change only inside
        /// LoadLevelSettingData and UpdateStageLevelData, so the values are meaningful only after
        /// BasicSetup has run.
        /// </summary>
        public int colorNum
        {
            get
            {
                return _colorNum;
            }
        }

        public int colorPool
        {
            get
            {
                return _colorPool;
            }
        }

        public int width
        {
            get
            {
                return _width;
            }
        }

        public int height
        {
            get
            {
                return _height;
            }
        }

        public int totalQuestion
        {
            get
            {
                return _totalQuestion;
            }
        }

        public int correctToLevelUp
        {
            get
            {
                return _correctToLevelUp;
            }
        }

        public int maxComboCount
        {
            get
            {
                return _maxComboCount;
            }
        }

        public int comboBaseBonus
        {
            get
            {
                return _comboBaseBonus;
            }
        }

        public int comboPlusBonus
        {
            get
            {
                return _comboPlusBonus;
            }
        }

        public int maxLevel
        {
            get
            {
                return _maxLevel;
            }
        }

        public float questionTime
        {
            get
            {
                return _questionTime;
            }
        }

        /// <summary>
        /// Each of the three star thresholds is a fraction of this value. It is parsed before them
        /// so the multiplication sees the new value and not the previous level's.
        /// </summary>
        public int maxScore
        {
            get
            {
                return _maxScore;
            }
        }

        /// <summary>
        /// This is the floor of the LevelDown fraction times maxScore. For example, with MaxScore
        /// 1000 and LevelDown "0.55" it is 550.
        /// </summary>
        public int oneStarScore
        {
            get
            {
                return _oneStarScore;
            }
        }

        /// <summary>
        /// SetTargetScore uses this threshold as the target in normal and replay games.
        /// </summary>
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

        public int reactGapBonus
        {
            get
            {
                return _reactGapBonus;
            }
        }

        public float minReactTime
        {
            get
            {
                return _minReactTime;
            }
        }

        public float maxReactTime
        {
            get
            {
                return _maxReactTime;
            }
        }

        public float reactGap
        {
            get
            {
                return _reactGap;
            }
        }

        public Sprite hudIcon
        {
            get
            {
                return _hudIcon;
            }
        }
        public TrainingGameEndData trainingEndData;

        /// <summary>
        /// Call this before BasicSetup. InitGameVar sets maxPresetStageLevel, which the stage clamp
        /// inside BasicSetup uses as its upper bound.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        /// <summary>
        /// The level settings load before SetTargetScore runs, because the target in normal and
        /// replay games is the two-star score computed while loading.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);
            SetTargetScore();
        }

        /// <summary>
        /// Both branches return the same value: the inherited training progress, or null when none
        /// is set.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if(currentTrainingProgress != null)
            {
                return currentTrainingProgress;
            } else
            {
                return null;
            }
        }

        /// <summary>
        /// Zeroes the score, question, combo and target counters for a fresh session, then reads
        /// the stage count while the stage table is already available.
        /// </summary>
        void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;
            // The count of stage rows becomes the upper bound for stage numbers. It is 0 when the
            // table is null.
            maxPresetStageLevel = DetermineMaxStageLevel();
            // Builds the full table of integer sequences again on every call. The lists are not
            // all the same length, so code that reads them should use each list's own count.
            endGameAnim = new List<EndGameAnim>
            {
                new EndGameAnim()
                {
                    // The first sequence has 20 values. Later ones reach up to 53.
                    endGameAni = new List<int>
                    {
                    5,5,2,5,5,
                    5,2,2,2,5,
                    2,5,2,5,2,
                    5,5,2,5,5
                        }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,0,0,5,
                    5,5,0,0,0,
                    0,5,5,1,1,
                    1,1,5,5,5,
                    1,1,5,5
                        }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,3,4,5,
                    5,5,3,3,4,
                    4,5,5,5,3,
                    4,5,5,5,3,
                    3,4,4,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,0,3,5,
                    5,5,0,5,5,
                    3,5,5,5,0,
                    3,5,5,5,5,
                    0,3,5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,2,4,5,
                    5,5,5,2,4,
                    5,5,5,2,5,
                    5,4,5,2,5,
                    5,5,5,4
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    1,1,1,1,1,
                    1,5,5,0,0,
                    5,5,5,5,0,
                    0,5,5,5,5,
                    0,0,5,5,
                    1,1,1,1,
                    1,1
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    2,5,5,5,5,
                    1,5,2,5,5,
                    1,5,5,5,2,
                    1,5,5,5,2,
                    5,5,1,5,
                    2,5,5,5,
                    5,1
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,0,5,5,1,
                    5,5,5,0,1,
                    5,5,5,5,0,
                    1,5,5,5,5,
                    0,1,5,5,5,
                    0,5,5,1,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,5,5,
                    5,5,5,4,1,
                    5,5,5,4,4,
                    1,1,5,4,5,
                    4,1,5,1,5,
                    5,4,1,5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,0,1,5,
                    5,5,5,0,1,
                    5,5,0,0,5,
                    5,1,1,5,5,
                    0,1,5,5,
                    5,5,0,1,
                    5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    1,5,1,5,1,
                    5,5,1,5,1,
                    5,1,1,5,1,
                    5,1,5,5,1,
                    5,1,5,1,1,
                    5,1,5,1,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,1,5,5,5,
                    1,5,5,5,1,
                    5,1,5,5,5,
                    5,5,2,5,5,
                    5,5,5,1,5,
                    1,5,5,5,1,
                    5,5,5,1,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,2,5,
                    5,5,5,5,4,
                    5,2,5,5,4,
                    4,4,5,2,2,
                    2,5,5,4,5,
                    2,5,5,5,5,
                    5,4,5,5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,1,1,1,
                    5,5,5,2,5,
                    5,5,2,5,5,
                    2,5,0,5,2,
                    5,5,2,5,5,
                    5,2,5,5,5,
                    1,1,1,5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,0,5,
                    5,5,5,5,0,
                    0,0,5,5,5,
                    0,0,4,2,2,
                    5,5,5,2,2,
                    2,5,5,5,5,
                    5,2,5,5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,0,5,2,
                    5,5,5,0,0,
                    5,2,2,5,0,
                    0,0,1,2,2,
                    2,5,5,0,1,
                    2,5,5,5,5,
                    5,1,5,5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,0,5,
                    5,5,5,5,0,
                    1,0,5,5,5,
                    0,1,2,1,0,
                    5,5,5,0,1,
                    0,5,5,5,5,
                    5,0,5,5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    1,5,1,5,1,
                    5,1,5,2,5,
                    2,5,2,5,1,
                    5,1,5,1,5,
                    1,5,2,5,2,
                    5,2,5,1,5,
                    1,5,1,5,1
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,0,5,
                    5,5,5,5,0,
                    4,0,5,5,5,
                    0,4,4,4,0,
                    5,5,5,0,4,
                    0,5,5,5,5,
                    5,0,5,5,5,
                    5,5,5,0,5,
                    5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    2,5,5,4,5,
                    5,2,5,2,5,
                    0,5,2,5,5,
                    5,2,0,2,5,
                    5,5,2,5,0,
                    5,2,5,2,5,
                    5,0,5,5,2,
                    5,5,5,0,5,
                    5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,5,5,
                    5,5,5,5,5,
                    2,5,5,5,5,
                    5,2,0,2,5,
                    5,5,2,0,2,
                    0,2,5,2,5,
                    5,0,5,5,2,
                    5,5,5,2,5,
                    5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,2,5,
                    5,5,5,5,2,
                    0,2,5,5,5,
                    1,5,2,5,4,
                    5,1,0,1,5,
                    4,0,4,5,1,
                    5,5,5,4,5,
                    5,5,5,5,5,
                    5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,5,5,
                    5,5,5,4,4,
                    4,5,4,5,5,
                    4,5,4,5,4,
                    5,5,4,5,5,
                    5,4,5,5,4,
                    4,4,4,4,5,
                    5,5,5,5,5,
                    5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,5,5,
                    5,5,5,5,5,
                    2,0,0,2,5,
                    5,5,5,2,0,
                    0,2,5,5,5,
                    5,2,2,2,2,
                    5,5,5,5,5,
                    2,2,5,5,5,
                    5,5,2,2,2,
                    2,5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,4,4,5,
                    5,5,5,5,4,5,
                    5,4,5,5,5,4,
                    4,0,0,4,4,5,
                    5,2,2,3,3,2,
                    2,5,5,5,2,5,
                    5,2,5,5,5,5,
                    5,2,2,5,5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,5,5,5,
                    5,5,5,5,5,5,
                    1,2,2,5,5,0,
                    0,5,5,5,4,5,
                    5,4,5,0,0,5,
                    4,5,5,4,5,5,
                    5,0,0,5,5,2,
                    2,1,5,5,5,5,
                    5,5,5,5,5,5,
                    5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,2,2,2,2,2,
                    2,5,5,5,5,5,
                    5,2,2,5,5,5,
                    5,5,2,2,5,5,
                    5,5,5,2,2,5,
                    5,5,5,5,2,2,
                    5,5,5,5,5,2,
                    2,5,5,5,5,5,
                    5,2,2,2,2,2,
                    2,2
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,2,2,2,
                    5,5,5,5,5,2,
                    3,3,3,2,5,5,
                    5,2,3,4,4,4,
                    3,2,5,5,2,3,
                    4,0,4,3,2,5,
                    5,5,2,3,4,3,
                    2,5,5,5,5,5,
                    2,3,2,5,5,5,
                    5,5,5,5,2,5,
                    5,5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,5,5,1,5,
                    5,5,5,5,0,5,
                    5,1,5,5,0,5,
                    5,5,5,1,2,1,
                    5,5,5,0,5,1,
                    2,2,2,1,5,0,
                    5,5,5,1,2,1,
                    5,5,5,5,0,5,
                    5,1,5,5,0,5,
                    5,5,5,5,1,5,
                    5,5,5
                    }
                },
                new EndGameAnim()
                {
                    endGameAni = new List<int>
                    {
                    5,5,3,5,5,5,
                    4,5,5,5,5,3,
                    5,5,5,4,5,5,
                    2,2,3,2,2,2,
                    4,2,2,5,5,3,
                    5,5,5,4,5,5,
                    1,1,3,1,1,1,
                    4,1,1,5,5,3,
                    5,5,5,4,5,5,
                    5,5,3,5,5,5,
                    4,5,5
                    }
                }
            };


        }

        /// <summary>
        /// Defines the three statistics shown for a session: questions answered correctly and
        /// longest correct streak, both counted in questions, and average reaction time in seconds.
        /// </summary>
        void InitRecordStatistics()
        {
            // A new list each call drops any records left over from an earlier session.
            stats = new List<GameStatisticRecord>();
            stats.Add(
                new GameStatisticRecord
                {
                    type = "答對題數",
                    unit = "題",
                    isLargerBetter = true
                }
            );

            stats.Add(
                new GameStatisticRecord
                {
                    type = "最高連對",
                    unit = "題",
                    isLargerBetter = true
                }
            );

            // Reaction time is the only statistic where a smaller value ranks better, so
            // isLargerBetter is false here.
            stats.Add(
                new GameStatisticRecord
                {
                    type = "平均反應時間",
                    unit = "秒",
                    isLargerBetter = false
                }
            );
        }

        /// <summary>
        /// Looks up the row keyed by the server level as a string, for example 3 becomes "3", and
        /// parses each named column. A value that does not parse makes int.Parse or float.Parse
        /// throw, which stops the load partway through.
        /// </summary>
        void LoadLevelSettingData(int serverLevel)
        {
            // Keeps the server level so the base class knows which level the session was loaded
            // for.
            currentLevel = serverLevel;
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // This relies on _maxScore from the line above through the maxScore property.
            // FloorToInt rounds down, so with MaxScore 1000 and LevelDown "0.6" the threshold is
            // 600, and "0.6666" gives 666, not 667.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _reactGapBonus = int.Parse(levelSetting[serverLevel.ToString()]["ReactGapBonus"]);
            // The fractional columns parse with the invariant culture so that text such as "1.5"
            // reads the same on devices whose locale uses a comma as the decimal separator. The
            // int.Parse calls pass no culture.
            _minReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MinReactTime"], CultureInfo.InvariantCulture);
            _maxReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MaxReactTime"], CultureInfo.InvariantCulture);
            _reactGap = float.Parse(levelSetting[serverLevel.ToString()]["ReactGap"], CultureInfo.InvariantCulture);

            // These four combo and level-up settings come from the same server level row as the
            // scores above.
            _correctToLevelUp = int.Parse(levelSetting[serverLevel.ToString()]["CorrectToLevelUp"]);
            _maxComboCount = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);

            // The starting stage is stored in the public field as read. UpdateStageLevelData
            // clamps only its own parameter, so stageLevel keeps any out-of-range value from the
            // table.
            stageLevel = int.Parse(levelSetting[serverLevel.ToString()]["StartLevel"]);
            _maxLevel = int.Parse(levelSetting[serverLevel.ToString()]["MaxLevel"]);

            // Loads the grid settings for the starting stage now, so colorNum, colorPool, width
            // and height are ready once BasicSetup returns.
            UpdateStageLevelData(stageLevel);
        }

        /// <summary>
        /// The clamp in UpdateStageLevelData treats this count as the highest valid key. That holds
        /// only when the stage rows are keyed "1" through the count without gaps.
        /// </summary>
        int DetermineMaxStageLevel()
        {
            if (inGameLevelSetting != null)
            {
                return inGameLevelSetting.Count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// This is public so the stage can change during play. Each call overwrites the four grid
        /// settings for the given stage and leaves the score settings alone.
        /// </summary>
        public void UpdateStageLevelData(int _stageLevel)
        {
            // An out-of-range stage logs an error and is pulled into 1 to maxPresetStageLevel. For
            // example, with 10 stages, 0 becomes 1 and 12 becomes 10.
            if (_stageLevel <= 0 || _stageLevel > maxPresetStageLevel)
            {
                Debug.LogError("Error on StageLevel, Auto Clamped to prevent error!");
                _stageLevel = Mathf.Clamp(_stageLevel, 1, maxPresetStageLevel);
            }

            // Each value is parsed from text in the row keyed by the clamped stage number.
            _colorNum = int.Parse(inGameLevelSetting[_stageLevel.ToString()]["ColorNum"]);
            _colorPool = int.Parse(inGameLevelSetting[_stageLevel.ToString()]["ColorPool"]);
            _width = int.Parse(inGameLevelSetting[_stageLevel.ToString()]["Width"]);
            _height = int.Parse(inGameLevelSetting[_stageLevel.ToString()]["Height"]);
            // The grid needs at least one cell per pooled color. For example, a 3 by 2 grid has 6
            // cells, so a pool of 8 is lowered to 6 and an error is logged.
            if(_width * _height < _colorPool) {
                Debug.LogError("Impossible for amount of cell to be lesser than colorPool! Increase Width or height to fit MinColor");
                _colorPool = _width * _height;
            }
        }

        /// <summary>
        /// Sets the score the player must reach, based on the engine type read from the GameGM
        /// singleton. That singleton instance must exist when BasicSetup runs.
        /// </summary>
        void SetTargetScore()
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
                // Training games use the target stored in the current training progress instead of
                // a threshold from the level table, so that progress must be set before
                // BasicSetup.
                targetScore = currentTrainingProgress.target.Value;
            }
            else
            {
                // Any other engine type gets a target of 0.
                targetScore = 0;
            }
        }

    }
}
