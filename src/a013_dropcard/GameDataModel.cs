/*
 * Holds per-level settings and running counters for this game. InitGameData resets scores, combo
 * and lives to three, then builds three statistic records. BasicSetup reads one level's row from
 * levelSetting, keyed by the level number as a string, and derives the star thresholds. It then
 * picks targetScore from the current engine read through GameGM's static instance. GameGM calls
 * LoadDatas, InitGameData and BasicSetup in that order.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace a013_dropcard
{
    public class GameDataModel :GameDataModelBase<GameDataModel>
    {
		#region 變量

		#region 遊戲題庫相關
	    private int _lineCount = 0;
		public int lineCount {get{return _lineCount;}}
		
        private int _mode = 0;
		public int mode { get {return _mode;} }

		private int _colorPool = 0;
        public int colorPool {get{return _colorPool;}}
        
        private int _patternPool = 0;
        public int patternPool {get{return _patternPool;}}
        /// <summary>
        /// Public fields with no initialisation from level data in this class, unlike the read-only
        /// pools above.
        /// </summary>
        [Space]
        public  int colorAnsID = 0;
		public int patternAnsID = 0;



	    #endregion
		#region 遊戲難度數據
		private float _minSpeed = 0;
		public float minSpeed {get{ return _minSpeed;}}
		
		private float _maxSpeed = 0;
		public float maxSpeed {get{return _maxSpeed;}}
		
		private float _minInterval = 0;
		public float minInterval {get{ return _minInterval;}}
		
		private float _maxInterval = 0;
		public float maxInterval {get {return _maxInterval;}}
		
		private int _lineDownNum = 0; 
		public int lineDownNum {get{return _lineDownNum;}}
		
		private int _lineUpNum = 0;
		public int lineUpNum {get{return _lineUpNum;}}


		
		#endregion
		#region 遊戲計分與評量

		private int _maxScore = 0;
		public int maxScore {get {return _maxScore;}}
		
		private int _oneStarScore = 0;
		public int oneStarScore {get{ return _oneStarScore;}}
		
		private int _twoStarScore = 0;
		public int twoStarScore {get {return _twoStarScore;}}
		
		private int _threeStarScore = 0;
		public int threeStarScore {get{return _threeStarScore;}}

		private int _totalQuestion = 0;
		public int totalQuestion { get {return _totalQuestion;}}

		private int _baseScore = 0; 
		public int baseScore {get {return _baseScore;}}
		
		private int _maxComboCount = 0;
		public int maxComboCount {get {return _maxComboCount;}}
		
		private int _comboBaseBonus = 0;
		public int comboBaseBonus {get {return _comboBaseBonus;}}
		
		private int _comboPlusBonus = 0;
		public int comboPlusBonus {get{return _comboPlusBonus;}}

		private float _minReactTime = 0;
		public float minReactTime {get{return _minReactTime;}}
		private float _maxReactTime = 0;
		public  float maxReactTime {get {return _maxReactTime;}}
		private float _reactGap = 0;
		public float reactGap {get { return _reactGap; }}
		
		private int _reactGapBonus=0;
		public int reactGapBonus {get { return _reactGapBonus; }}
		
		
		
		private float _questionTime = 0;
		public float questionTime {get{ return _questionTime;}}
		
		/// <summary>
		/// Defaults to 1 and, unlike its neighbours, is not read from the level row.
		/// </summary>
		private float _redLineTime = 1;
		public float redLineTime {get{return _redLineTime;}}
		#endregion
		#region 遊戲過程中即時變化之數據

		/// <summary>
		/// Total cards in a game: TotalQuestion × LineCount, for example 10 questions on 3 lines
		/// give 30.
		/// </summary>
		private int _questionPoolTotalNum = 0;
		public int questionPoolTotalNum {get { return _questionPoolTotalNum; }}
	  
		public int currentDataQ = 0;
	    
	    public int currentLife = 0;




	    #endregion

		#region 更新物件之數據
		[SerializeField,Header("Drag Ref To Here")] private Sprite _hudIcon;
	    public Sprite hudIcon {get{return _hudIcon;}}
	    

		#endregion
		
		
		#endregion
		#region 方法
		
        /// <summary>
        /// 初始化遊戲數據
        /// </summary>
        public void InitGameData()
        {
            /// 設定 基本Data
            /// 設定 統計數據
            InitGameVar();
            // The statistic list is rebuilt on every call, so calling this again discards earlier
            // records.
            InitRecordStatistics();
        }

        /// <summary>
        /// levelSetting must already hold the level's row; GameGM ensures this by calling LoadDatas
        /// before this method.
        /// </summary>
        public void BasicSetup(int serverLevel)
        {
            /// 設定 遊戲關卡數據
            LoadLevelSettingData(serverLevel);
			// Must come after loading, because normal and replay targets use _twoStarScore.
			SetTargetScore();
        }

        #region 私有方法
        /// <summary>
        /// 遊戲執行變數的初始化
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

            // Every run starts with three lives.
            currentLife = 3;
        }
        
	    private void InitRecordStatistics()
	    {
		    // The three records are correct answers, highest streak and average reaction time.
		    // Reaction time is marked isLargerBetter false because a lower time ranks better.
		    stats = new List<GameStatisticRecord>();
            GameStatisticRecord record = new GameStatisticRecord();
		    record.type = "正確答案數";
		    record.unit = "個";
		    record.isLargerBetter = true;
            stats.Add(record);
            GameStatisticRecord record2 = new GameStatisticRecord();
            record2.type = "最高連對";
            record2.unit = "題";
            record2.isLargerBetter = true;
            stats.Add(record2);
            GameStatisticRecord record3 = new GameStatisticRecord();
            record3.type = "平均反應時間";
            record3.unit = "秒";
            record3.isLargerBetter = false;
			stats.Add(record3);
        }
        
        private void LoadLevelSettingData(int serverLevel)
        {
            // Assigned before any parsing, so currentLevel is already set even if a later key
            // lookup or parse throws.
            currentLevel = serverLevel;
            // Each key has to exist for the level, or the lookup throws. Decimals are read with a
            // dot, whatever the device's locale.
            _lineCount = int.Parse(levelSetting[serverLevel.ToString()]["LineCount"]);
            _mode = int.Parse(levelSetting[serverLevel.ToString()]["Mode"]);
            _colorPool = int.Parse(levelSetting[serverLevel.ToString()]["ColorPool"]);
            // The pattern pool comes from the key "TypePool".
            _patternPool = int.Parse(levelSetting[serverLevel.ToString()]["TypePool"]);
            _minSpeed = float.Parse(levelSetting[serverLevel.ToString()]["MinSpeed"], CultureInfo.InvariantCulture);
            _maxSpeed = float.Parse(levelSetting[serverLevel.ToString()]["MaxSpeed"], CultureInfo.InvariantCulture);
            _minInterval = float.Parse(levelSetting[serverLevel.ToString()]["MinInterval"], CultureInfo.InvariantCulture);
            _maxInterval = float.Parse(levelSetting[serverLevel.ToString()]["MaxInterval"], CultureInfo.InvariantCulture);
            _lineDownNum = int.Parse(levelSetting[serverLevel.ToString()]["LineDown"]);
            _lineUpNum = int.Parse(levelSetting[serverLevel.ToString()]["LineUp"]);

            _totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
            // Derived right after TotalQuestion, so LineCount must already be parsed.
            _questionPoolTotalNum = _totalQuestion * _lineCount;
            _baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
            _maxComboCount = int.Parse(levelSetting[serverLevel.ToString()]["MaxComboCount"]);
            _comboBaseBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboBaseBonus"]);
            _comboPlusBonus = int.Parse(levelSetting[serverLevel.ToString()]["ComboPlusBonus"]);
            _reactGapBonus = int.Parse(levelSetting[serverLevel.ToString()]["ReactGapBonus"]);
            _minReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MinReactTime"], CultureInfo.InvariantCulture);
            _maxReactTime = float.Parse(levelSetting[serverLevel.ToString()]["MaxReactTime"], CultureInfo.InvariantCulture);
            _reactGap = float.Parse(levelSetting[serverLevel.ToString()]["ReactGap"], CultureInfo.InvariantCulture);
            // Must be parsed before the thresholds below, which multiply by maxScore; otherwise
            // they would all be 0.
            _maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
            // Star thresholds are floored fractions of maxScore. Example: MaxScore 1000 with
            // LevelDown 0.35 gives 350, and LevelUp 0.675 gives 675.
            _oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
			_twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
			_threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore);
        }
		
		private void SetTargetScore(){
			// Normal and replay both aim for the two-star score; training takes its target from
			// currentTrainingProgress. Any other engine gets 0.
			if (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.normal){
                targetScore = _twoStarScore;
			}
			else if (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.replay) {
				targetScore = _twoStarScore;
			}
			else if  (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.training) {
                targetScore = currentTrainingProgress.target.Value;
			}
			else {
				targetScore = 0;
			}
		}
		#endregion
		
		#endregion
    }
}
