/*
 * Holds the per-level tuning values, score thresholds and run counters for the color-and-shape
 * game, filled from the inherited levelSetting table. GameGM calls InitGameData to zero the
 * counters and rebuild the statistics records. It then calls BasicSetup with the level, which
 * parses one row of settings and picks the target score from GameGM.instance.currentGameEngine.
 * The private fields are written only by LoadLevelSettingData and exposed read-only through
 * matching properties, so their values are meaningful only after BasicSetup has run.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace f008_colorshape
{
    public class GameDataModel : GameDataModelBase<GameDataModel>
    {
        #region 關卡參數:
        /// <summary>
        /// These fields are overwritten on each BasicSetup call; before that they hold their
        /// defaults, which are zero or false except for the two leakage position bounds.
        /// </summary>
        private int _colorPoolNum;      //顏色池數量
        private int _typePoolNum;       //形狀池數量
        private int _totalQuestion;
        private int _lineNum;           //線路數，能見度
        private float _speed;
        private float _objectTimer;     //訊號物件產生間隔，注意這個要等lineNum算出來才知道是多少
        private float _minLeakageTimer;
        private float _maxLeakageTimer;
        private int _leakageNum;        //漏斗池數量
        /// <summary>
        /// The leakage position bounds are not read from the level table, so every level uses 0.3
        /// to 0.6 unless these initializers are changed.
        /// </summary>
        private float _minLeakagePosition = 0.3f;
        private float _maxLeakagePosition = 0.6f;
        private bool _changeLine;       //是否會切換線路
        private bool _mustDifferent;
        private int _maxComboCount;     //連續答對最高的計分次數
        private float _questionTime;    //每題限時XXX秒
        private int _maxScore;          //上限給分
        private int _oneStarScore;      //一顆星Score
        private int _twoStarScore;      //兩顆星Score
        private int _threeStarScore;    //三顆星給分
        private int _baseScore;         //小於maxComboCount的給分方式
        private int _comboBaseBonus;    //連擊的基礎
        private int _comboPlusBonus;    //連擊每次的加成
        #endregion        

        #region 統計資訊(暫存):
        /// <summary>
        /// Reset to 0 by InitGameVar; nothing in this class updates it during play.
        /// </summary>
        public int wrongQuestion;
        #endregion

        #region Public Var 遊戲模板:
        public int gameDataQ;
        #endregion

        #region Properties:
        public int colorPoolNum { get { return _colorPoolNum; } }
        public int typePoolNum { get { return _typePoolNum; } }
        public int totalQuestion { get { return _totalQuestion; } }
        public int lineNum { get { return _lineNum; } }
        public float speed { get { return _speed; } }
        public float objectTimer { get { return _objectTimer; } }
        public float minLeakageTimer { get { return _minLeakageTimer; } }
        public float maxLeakageTimer { get { return _maxLeakageTimer; } }
        public int leakageNum { get { return _leakageNum; } }
        public bool changeLine { get { return _changeLine; } }
        public bool mustDifferent { get { return _mustDifferent; } }
        public int maxComboCount { get { return _maxComboCount; } }
        public float questionTime { get { return _questionTime; } }
        public int maxScore { get { return _maxScore; } }
        public int oneStarScore { get { return _oneStarScore; } }
        public int twoStarScore { get { return _twoStarScore; } }
        public int threeStarScore { get { return _threeStarScore; } }
        public int baseScore { get { return _baseScore; } }
        public int comboBaseBonus { get { return _comboBaseBonus; } }
        public int comboPlusBonus { get { return _comboPlusBonus; } }
        public float minLeakagePosition { get { return _minLeakagePosition; } }
        public float maxLeakagePosition { get { return _maxLeakagePosition;  } }
        #endregion

        #region Inspector assign 
            /// <summary>
            /// Sprite assigned in the Unity Inspector; the hudIcon property only returns it.
            /// </summary>
            [Header("Drag Ref To Here")]
            [SerializeField] private Sprite _hudIcon;
        #endregion

        #region Public Var(遊戲回傳體):
        public TrainingGameEndData trainingEndData;
        #endregion

        #region Main Method
        public Sprite hudIcon { get { return _hudIcon; } }

        /// <summary>
        /// Resets before any level data is loaded: it zeroes every counter, including the inherited
        /// score and combo fields, then replaces the statistics list with fresh records.
        /// </summary>
        public void InitGameData()
        {
            InitGameVar();
            InitRecordStatistics();
        }

        /// <summary>
        /// Settings must be loaded first because SetTargetScore reads _twoStarScore, which
        /// LoadLevelSettingData derives from MaxScore.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            LoadLevelSettingData(serverLevel);

            SetTargetScore();
        }

        /// <summary>
        /// Hands back the inherited currentTrainingProgress, or null when none is set.
        /// </summary>
        public TrainingProgress GetTrainingProgress()
        {
            if(currentTrainingProgress != null) { return currentTrainingProgress; }
            else { return null; }
        }
        #endregion

        #region Private Method:
        /// <summary>
        /// targetScore is set to 0 here and only gets a real value once BasicSetup calls
        /// SetTargetScore.
        /// </summary>
        private void InitGameVar()
        {
            currentScore = 0;
            targetScore = 0;
            currentQuestion = 0;
            correctQuestion = 0;
            combo = 0;
            highestCombo = 0;
            gameDataQ = 0;
            wrongQuestion = 0;
        }

        /// <summary>
        /// 設定紀錄單
        /// </summary>
        private void InitRecordStatistics()
        {
            // A new list is created on each call, so earlier records are dropped rather than
            // appended to.
            stats = new List<GameStatisticRecord>();
            // Three records are added in a fixed order, correct answers, highest streak, then
            // accuracy, and for each of them a larger value is better.
            GameStatisticRecord correctQ = new GameStatisticRecord();
            correctQ.type = "答對題數";
            correctQ.unit = "題";
            correctQ.isLargerBetter = true;
            stats.Add(correctQ);

            GameStatisticRecord highestCQ = new GameStatisticRecord();
            highestCQ.type = "最高連對";
            highestCQ.unit = "題";
            highestCQ.isLargerBetter = true;
            stats.Add(highestCQ);

            GameStatisticRecord accuracy                = new GameStatisticRecord();
            accuracy.type                               = "準確度";
            accuracy.unit                               = "%";
            accuracy.isLargerBetter                     = true;
            stats.Add(accuracy);
        }
        /// <summary>
        /// 載入關卡設定
        /// </summary>
        /// <param name="serverLevel"></param>
        private void LoadLevelSettingData(int serverLevel)
        {
            // Stored before parsing so that the inherited currentLevel matches the row being read.
            currentLevel = serverLevel;

            // Each value is looked up by the level number as text and then by column name, so
            // level 5 reads row "5"; text that cannot be parsed makes Parse throw and stops the
            // load partway.
            _lineNum            =   int.Parse(levelSetting[serverLevel.ToString()]["LineNum"]);
            // Floats use the invariant culture so a value such as 1.5 reads the same on devices
            // whose locale uses a comma decimal separator; the int and bool parses use the current
            // culture.
            _speed              =   float.Parse(levelSetting[serverLevel.ToString()]["Speed"], CultureInfo.InvariantCulture);
            _objectTimer        =   float.Parse(levelSetting[serverLevel.ToString()]["ObjectTimer"], CultureInfo.InvariantCulture);
            // bool.Parse accepts True or False in any letter case and throws on anything else,
            // such as 1 or 0.
            _changeLine         =   bool.Parse(levelSetting[serverLevel.ToString()]["ChangeLine"]);
            _typePoolNum        =   int.Parse(levelSetting[serverLevel.ToString()]["TypePool"]);
            _colorPoolNum       =   int.Parse(levelSetting[serverLevel.ToString()]["ColorPool"]);
            _mustDifferent      =   bool.Parse(levelSetting[serverLevel.ToString()]["MustDifferent"]);
            _leakageNum         =   int.Parse(levelSetting[serverLevel.ToString()]["LeakageNum"]);
            _minLeakageTimer      =   float.Parse(levelSetting[serverLevel.ToString()]["MinLeakageTimer"], CultureInfo.InvariantCulture);
            _maxLeakageTimer    =   float.Parse(levelSetting[serverLevel.ToString()]["MaxLeakageTimer"], CultureInfo.InvariantCulture);
            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            // MaxScore must be parsed before the three star thresholds, since they multiply the
            // maxScore property, which reads this field.
            _maxScore      = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // Each star threshold is a fraction of the maximum rounded down, e.g. LevelDown 0.35
            // with MaxScore 1000 gives 350, and 0.333 with MaxScore 100 gives 33.
            _oneStarScore = Mathf.FloorToInt( float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore );
            _twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore );
            _threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
            _maxComboCount = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);
        }

        /// <summary>
        /// Normal and replay measure the player against the two-star threshold, training uses the
        /// target in the inherited currentTrainingProgress, and any other engine gets 0.
        /// </summary>
        private void SetTargetScore()
        {
            //判斷遊戲流程是否是normal、replay或者training：
            if(GameGM.instance.currentGameEngine == GameController.GameEngine.normal)
            {
                //Normal時設成2星票數:
                targetScore = _twoStarScore;
            }
            else if(GameGM.instance.currentGameEngine == GameController.GameEngine.replay)
            {
                targetScore = _twoStarScore;
            }
            else if(GameGM.instance.currentGameEngine == GameController.GameEngine.training)
            {
                //Training設成訓練進度的票數要求:
                targetScore = currentTrainingProgress.target.Value;
            }
            else
            {
                // GameGM.Init does not call BasicSetup for the interactive tutorial, so the
                // tutorial engine does not reach this method from that path.
                targetScore = 0;
            }
        }
        #endregion
    }
}
