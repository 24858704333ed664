/*
 * Holds data for the antonym game: BubbleAttr stores one bubble's attributes, two UnityEvent types
 * carry bubble clicks and deadline hits, and GameDataModel holds level settings, word lists and
 * scores. GameGM calls LoadDatas, then InitGameData to reset counters and the three result
 * statistics, then BasicSetup with a level. BasicSetup parses that level's row of levelSetting,
 * loads the word lists from Resources and sets targetScore from the current engine mode. Setting
 * fields are private with read-only properties, so only LoadLevelSettingData writes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using PelraVio;



/// <summary>
/// Declared outside the namespace; plain data with public setters and no logic.
/// </summary>
[Serializable]
public class BubbleAttr{
    public int index{ set; get;}
    public int wordIndex{ set; get;}
    public int colorIndex{ set; get;}
    public int scaleIndex{ set; get;}
    public float spawnTime{ set; get;}
    public string word{ set; get;}
    public float scale{ set; get;}
    public BubbleAttr(){
        
    }
}

namespace l002_antonym
{
    /// <summary>
    /// The click event passes the clicked BubbleView together with a Vector3.
    /// </summary>
    [Serializable] public class OnBubbleClickedEvent : UnityEngine.Events.UnityEvent<BubbleView, UnityEngine.Vector3>{}
    [Serializable] public class OnBubbleTouchedDeadlineEvent : UnityEngine.Events.UnityEvent{}

    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        private int _startNum;
        public int startNum
        {
            get { return _startNum; }
        }

        private int _maxComboCount;
        public int maxComboCount
        {
            get { return _maxComboCount; }
        }

        private int _comboBaseBonus;
        public int comboBaseBonus
        {
            get { return _comboBaseBonus; }
        }

        private float _bubbleTimer;
        public float bubbleTimer
        {
            get { return _bubbleTimer; }
        }

        private int _comboPlusBonus;
        public int comboPlusBonus
        {
            get { return _comboPlusBonus; }
        }

        private int _totalQuestion;
        public int totalQuestion
        {
            get { return _totalQuestion; }
        }

        private int _maxScore;
        public int maxScore
        {
            get { return _maxScore; }
        }

        private int _oneStarScore;
        public int oneStarScore
        {
            get { return _oneStarScore; }
        }

        private int _twoStarScore;
        public int twoStarScore
        {
            get { return _twoStarScore; }
        }

        private int _threeStarScore;
        public int threeStarScore
        {
            get { return _threeStarScore; }
        }

        private int _baseScore;
        public int baseScore
        {
            get { return _baseScore; }
        }

        private float _minScale;
        public float minScale
        {
            get { return _minScale; }
        }

        private float _maxScale;
        public float maxScale
        {
            get { return _maxScale; }
        }

        private float _enlargeScale;
        public float enlargeScale
        {
            get { return _enlargeScale; }
        }

        /// <summary>
        /// allWords holds one list per level from the words file, and currentLevelWords holds the
        /// chosen level's entries, each split into a group.
        /// </summary>
        public List<List<string>> allWords;
        public List<List<string>> currentLevelWords;

        public int amtOfStep;

        public int wrongCount;
        public int currentDataQ;

        /// <summary>
        /// InitGameData resets this to 0.8 and amtOfStep to 4.
        /// </summary>
        public float chanceOfNormalBubble;

        [UnityEngine.Header("Drag Ref To Here")]

        [UnityEngine.SerializeField]
        private UnityEngine.Sprite _hudIcon;
        public UnityEngine.Sprite hudIcon
        {
            get
            {
                return _hudIcon;
            }
        }

        public TrainingGameEndData trainingEndData;

        /// <summary>
        /// Must run after LoadDatas and before BasicSetup, as GameGM does.
        /// </summary>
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
        /// Returns currentTrainingProgress, or null when it is not set.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if (currentTrainingProgress != null)
            {
                return currentTrainingProgress;
            }
            return null;
        }

        // ---
        private void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;
            currentStage = 0;
            currentDataQ = 0;
            wrongCount = 0;

            chanceOfNormalBubble = 0.8f;
            amtOfStep = 4;
        }

        /// <summary>
        /// Rebuilds stats as three entries in a fixed order: best result and highest streak,
        /// counted in questions (題), then accuracy in percent. All three treat larger values as
        /// better.
        /// </summary>
        private void InitRecordStatistics()
        {
            stats = new List<GameStatisticRecord>();
            GameStatisticRecord stat1 = new GameStatisticRecord();
            stat1.type = "最佳成績";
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

        /// <summary>
        /// Every value comes from the levelSetting row keyed by the level as text, so level 3 reads
        /// levelSetting["3"]. A missing key or text that does not parse makes this throw.
        /// </summary>
        private void LoadLevelSettingData(int serverLevel)
        {
            currentLevel = serverLevel;
            _startNum = int.Parse(levelSetting[serverLevel.ToString()]["StartNum"]);
            _bubbleTimer = int.Parse(levelSetting[serverLevel.ToString()]["BubbleTimer"]);
            _maxComboCount = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // Star thresholds are fractions of maxScore, floored. With MaxScore 1000 and LevelDown
            // 0.45, oneStarScore is 450. InvariantCulture makes "0.45" parse the same on any
            // device locale.
            _oneStarScore = UnityEngine.Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
            _twoStarScore = UnityEngine.Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
            _threeStarScore = UnityEngine.Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);

            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);

            _minScale = float.Parse(levelSetting[serverLevel.ToString()]["MinScale"], CultureInfo.InvariantCulture);
            _maxScale = float.Parse(levelSetting[serverLevel.ToString()]["MaxScale"], CultureInfo.InvariantCulture);
            _enlargeScale = float.Parse(levelSetting[serverLevel.ToString()]["EnlargeScale"], CultureInfo.InvariantCulture);

            // The path is built from this type's namespace, giving GameFolders/l002_antonym/words
            // inside a Resources folder, and the JSON is read as a list of string lists.
            UnityEngine.TextAsset file = UnityEngine.Resources.Load<UnityEngine.TextAsset>("GameFolders/" + this.GetType().Namespace.ToString() + "/words");
            allWords = JsonHandler.Deserialize<List<List<string>>>(file.text);

            // Level N takes entry N - 1. Each string in that entry is split on commas into one
            // group, so "a,b" becomes ["a", "b"].
            List<string> listOfWords = allWords[serverLevel - 1];
            currentLevelWords = new List<List<string>>();
            foreach (String word in listOfWords)
            {
                List<string> singleWord = word.Split(',').ToList<string>();
                currentLevelWords.Add(singleWord);
            }
        }

        /// <summary>
        /// Normal and replay aim for the two-star score, training for the target in
        /// currentTrainingProgress, which must be set because .Value is read, and any other mode
        /// aims for 0. The mode is read through the GameGM singleton, so GameGM.Awake must already
        /// have run.
        /// </summary>
        private void SetTargetScore()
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
