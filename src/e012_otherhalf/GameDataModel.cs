/*
 * Stores one level's settings, the current game's counters and the state used to build questions,
 * and exposes the settings through read-only properties. The expected call order is InitGameData,
 * which resets counters and rebuilds the statistics list, then BasicSetup. BasicSetup parses the
 * level's row from levelSetting into the private fields. It then derives targetScore from those
 * fields and the engine currently running. SetTargetScore reads _twoStarScore, so it is only
 * meaningful after LoadLevelSettingData has filled that field for the same level.
 */
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;
using UnityEngine.UI;

namespace e012_otherhalf {
	public class GameDataModel : GameDataModelBase <GameDataModel> {
		// Setting variable
		private int _colorPoolNum;
		private int _rotateFishGroupNum;
		private int _shiftFishGroupNum;
		private int _freeFishGroupNum;
		private int _lockedFishGroupNum;
		private int _requiredConnectPoints;

		private int _totalQuestion;
		private float _questionTime;
		private int _maxScore;
		private int _oneStarScore;
		private int _twoStarScore;
		private int _threeStarScore;

		private int _baseScore;
		private int _timeGapBonus;
		private float _minTime;
		private float _maxTime;
		private float _timeGap;

		// Question Generation variable
		[Header("Question Generation Variables")]
		public int gridRowNum;
		public int gridColumnNum;
		public GridAttr[,] gridAttrPosArray;
		public List<FishGroupAttr> totalFishGroupList;
		public FishAttr[][] totalFishArray;
		public int totalCorrectPairs;
		/// <summary>
		/// Defaults to 30 and has no setter in this class; it is read through maxFishGroupNum.
		/// </summary>
		private int _maxFishGroupNum = 30;

		//Drag Ref To Here
		[Header("Drag Ref To Here")]
		[SerializeField] private Sprite _hudIcon;

		public int colorPoolNum {
			get { return _colorPoolNum; }
		}

		public int rotateFishGroupNum {
			get { return _rotateFishGroupNum; }
		}

		public int shiftFishGroupNum {
			get { return _shiftFishGroupNum; }
		}

		public int freeFishGroupNum {
			get { return _freeFishGroupNum; }
		}

		public int lockedFishGroupNum {
			get { return _lockedFishGroupNum; }
		}

		public int requiredConnectPoints {
			get { return _requiredConnectPoints; }
		}

		public int totalQuestion {
			get { return _totalQuestion; }
		}

		public float questionTime {
			get { return _questionTime; }
		}

		public int maxScore {
			get { return _maxScore; }
		}

		public int oneStarScore {
			get { return _oneStarScore; }
		}

		public int twoStarScore {
			get { return _twoStarScore; }
		}

		public int threeStarScore {
			get { return _threeStarScore; }
		}

		public int baseScore {
			get { return _baseScore; }
		}

		public int timeGapBonus {
			get { return _timeGapBonus; }
		}

		public float minTime {
			get { return _minTime; }
		}

		public float maxTime {
			get { return _maxTime; }
		}

		public float timeGap {
			get { return _timeGap; }
		}

		public int maxFishGroupNum {
			get { return _maxFishGroupNum; }
		}

		public Sprite hudIcon {
			get { return _hudIcon; }
		}

		//---------------------------------- Workflow Functions ----------------------------------

		public void InitGameData() {
			// Only resets counters and statistics; level values stay untouched until BasicSetup
			// runs.
			InitGameVar();
			InitRecordStatistics();
		}

		public void BasicSetup(int serverLevel) {
			// Order matters: SetTargetScore copies _twoStarScore, which LoadLevelSettingData has
			// just set for this level.
			LoadLevelSettingData(serverLevel);
			SetTargetScore();
		}

		//---------------------------------- Inner Functions ----------------------------------

		private void InitGameVar() {
			this.currentScore = 0;
			this.targetScore = 0;
			this.currentQuestion = 0;
			this.correctQuestion = 0;
			this.combo = 0;
			this.highestCombo = 0;
			this.totalCorrectPairs = 0;
		}

		private void InitRecordStatistics() {
			// A new list is created on each call, so repeated initialisation never stacks records.
			// It always holds three entries, in this order: questions answered correctly, correct
			// answers counted in carp groups, and total play time in seconds. Play time is the
			// only entry where a smaller value is better.
			this.stats = new List<GameStatisticRecord>();
			//answerStreak
			GameStatisticRecord answerStreak = new GameStatisticRecord();
			answerStreak.type = "答對題數";
			answerStreak.unit = "題";
			answerStreak.isLargerBetter = true;
			this.stats.Add(answerStreak);

			//correct answers
			GameStatisticRecord correctAnswers = new GameStatisticRecord();
			correctAnswers.type = "正確答案數";
			correctAnswers.unit = "組鯉魚";
			correctAnswers.isLargerBetter = true;
			this.stats.Add(correctAnswers);

			//total time spent
			GameStatisticRecord totalTimeSpent = new GameStatisticRecord();
			totalTimeSpent.type = "總遊玩時間";
			totalTimeSpent.unit = "秒";
			totalTimeSpent.isLargerBetter = false;
			this.stats.Add(totalTimeSpent);
		}

		//"Setting" Sheet Update: 经过比对发现，我们游戏的难度变化是按基础的16关（1-10，12，14，17）来扩展，这中间关卡增加的部分，就是比例性质的，比方说随着关卡的上涨，格子、颜色的总数等等
		private void LoadLevelSettingData(int serverLevel) {
			// Set before parsing, so currentLevel holds the requested level even if a later parse
			// throws.
			this.currentLevel = serverLevel;

			//這裡是設計表格的欄位，沒有「.」
			_colorPoolNum = int.Parse(levelSetting[serverLevel.ToString()]["ColorPool"]);
			_freeFishGroupNum = int.Parse(levelSetting[serverLevel.ToString()]["NormalCircle"]);
			_rotateFishGroupNum = int.Parse(levelSetting[serverLevel.ToString()]["RotateCircle"]);
			_shiftFishGroupNum = int.Parse(levelSetting[serverLevel.ToString()]["MoveCircle"]);
			_lockedFishGroupNum = int.Parse(levelSetting[serverLevel.ToString()]["FixedCircle"]);
			_requiredConnectPoints = int.Parse(levelSetting[serverLevel.ToString()]["ConnectPoint"]);

			_totalQuestion = int.Parse(levelSetting[serverLevel.ToString()]["TotalQuestion"]);
			// Decimal cells are parsed with InvariantCulture, so "1.5" reads as 1.5 on any device
			// locale.
			_questionTime = float.Parse(levelSetting[serverLevel.ToString()]["QuestionTimeLimit"], CultureInfo.InvariantCulture);
			_maxScore = int.Parse(levelSetting[serverLevel.ToString()]["MaxScore"]);
			// Each star threshold is a fraction of maxScore, rounded down. For example, maxScore
			// 1000 with LevelDown 0.555 gives 555. This line reads maxScore, so _maxScore must be
			// assigned first, as it is just above.
			_oneStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelDown"], CultureInfo.InvariantCulture) * maxScore); //Level Down: Stage Min Score
			_twoStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["LevelUp"], CultureInfo.InvariantCulture) * maxScore); //Level Up: Stage Target Score
			_threeStarScore = Mathf.FloorToInt(float.Parse(levelSetting[serverLevel.ToString()]["Excellent"], CultureInfo.InvariantCulture) * maxScore); //Excellent: Stage Perfect Score

			_baseScore = int.Parse(levelSetting[serverLevel.ToString()]["BaseScore"]);
			_timeGapBonus = int.Parse(levelSetting[serverLevel.ToString()]["TimeGapBonus"]);
			_minTime = float.Parse(levelSetting[serverLevel.ToString()]["MinTime"], CultureInfo.InvariantCulture); //基本上用不到 依照程式碼
			_maxTime = float.Parse(levelSetting[serverLevel.ToString()]["MaxTime"], CultureInfo.InvariantCulture); //基本上用不到 依照程式碼
			_timeGap = float.Parse(levelSetting[serverLevel.ToString()]["TimeGap"], CultureInfo.InvariantCulture);
		}

		//设定设定通关门槛
		private void SetTargetScore() {
			// Normal and replay both aim for the two-star score. Training takes its target from
			// the training progress. Any other engine, such as the tutorial, gets 0.
			if (GameGM.instance.currentGameEngine == GameController.GameEngine.normal) {
				targetScore = _twoStarScore;
			} else if (GameGM.instance.currentGameEngine == GameController.GameEngine.replay) {
				targetScore = _twoStarScore;
			} else if (GameGM.instance.currentGameEngine == GameController.GameEngine.training) {
				targetScore = currentTrainingProgress.target.Value;
			} else {
				targetScore = 0;
			}
		}
	}
}
