/*
 * Holds one level's settings, its word list and the run counters for this game. GameGM calls the
 * inherited LoadDatas, then InitGameData to zero the counters and rebuild the statistic records,
 * then BasicSetup with a level number. BasicSetup reads that level's row from the inherited
 * levelSetting table, loads and splits the level's words, and only then picks the target score.
 * That order matters because SetTargetScore reads the two-star threshold computed during loading.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using PelraVio;

namespace l003_sailboat
{
	public class GameDataModel : GameDataModelBase<GameDataModel>
	{
		// Level Setting
		private int 	_totalQuestion;
		private float 	_questionTime;
		private int 	_maxScore;
		private int 	_oneStarScore;
		private int 	_twoStarScore;
		private int 	_threeStarScore;
		private int		_maxComboCount;
		private int 	_comboBaseBonus;
		private int 	_comboPlusBonus;
		private int 	_baseScore;

		/// <summary>
		/// These four are exposed as timeGapBonus, minTime, maxTime and timeGap, whose names differ
		/// from the fields.
		/// </summary>
		private int		_reactGapBonus;
		private float	_minReactTime;
		private float 	_maxReactTime;
		private float	_reactGap;

		// Get Word List
		public List<List<string>> allWords;
		/// <summary>
		/// Holds one inner list per entry of the chosen level's word list, each holding the
		/// comma-separated pieces of that entry.
		/// </summary>
		public List<List<string>> currentLevelWords;

		// See if is wrong ans
		public int wrongAns;
		public int playerAnsIndex;

		// UI
		[Header("Drag Ref To Here")]
		[SerializeField] private Sprite _hudIcon;

		//Training
		public TrainingGameEndData trainingEndData;


		public int totalQuestion{ get { return _totalQuestion; } }
		public float questionTime{ get { return _questionTime; } }
		public int maxScore{ get { return _maxScore; } }
		public int oneStarScore{ get { return _oneStarScore; } }
		public int twoStarScore{ get { return _twoStarScore; } }
		public int threeStarScore{ get { return _threeStarScore; } }
		public int maxComboCount{ get { return _maxComboCount; } }
		public int comboBaseBonus{ get { return _comboBaseBonus; } }
		public int comboPlusBonus{ get { return _comboPlusBonus; } }
		public int baseScore{ get { return _baseScore; } }

		public int timeGapBonus{ get { return _reactGapBonus; } }
		public float minTime{ get { return _minReactTime; } }
		public float maxTime{ get { return _maxReactTime; } }
		public float timeGap{ get { return _reactGap; } }
		public Sprite hudIcon{ get { return _hudIcon; } }

		/// <summary>
		/// Resets the counters and statistic records only; level data is loaded separately by
		/// BasicSetup.
		/// </summary>
		public void InitGameData()
		{
			InitGameVar ();
			InitRecordStatistics ();
		}

		public void BasicSetup(int serverLevel)
		{
			LoadLevelSettingData (serverLevel);
			SetTargetScore ();
		}

		/// <summary>
		/// Returns the inherited training progress, which is null when none has been set.
		/// </summary>
		public TrainingProgress GetTrainingProgress()
		{
			if (currentTrainingProgress != null) {
				return currentTrainingProgress;
			}
			else return null;
		}

		//======================= Private Functions Below =======================

		private void InitGameVar()
		{
			// Each counter, including the inherited score and combo fields, starts a run at 0.
			currentScore = 0;
			targetScore = 0;

			currentQuestion = 0;
			correctQuestion = 0;
			combo = 0;
			highestCombo = 0;
			currentStage = 0;

			wrongAns = 0;
			playerAnsIndex = 0;
		}

		/// <summary>
		/// Builds a new list on every call, so records from an earlier run are dropped. The three
		/// records keep a fixed order: the first two are counted in questions and rank higher as
		/// better, and the third is in seconds and ranks lower as better.
		/// </summary>
		private void InitRecordStatistics()
		{
			stats = new List<GameStatisticRecord> ();
			GameStatisticRecord stat_1 = new GameStatisticRecord ();
			stat_1.type = "答對題數";
			stat_1.unit = "題";
			stat_1.isLargerBetter = true;

			GameStatisticRecord stat_2 = new GameStatisticRecord ();
			stat_2.type = "最高連對";
			stat_2.unit = "題";
			stat_2.isLargerBetter = true;

			GameStatisticRecord stat_3 = new GameStatisticRecord ();
			stat_3.type = "平均反應時間";
			stat_3.unit = "秒";
			stat_3.isLargerBetter = false;

			stats.Add (stat_1);
			stats.Add (stat_2);
			stats.Add (stat_3);
		}

		/// <summary>
		/// Every key is looked up under the level number as a string, so level 3 reads
		/// levelSetting["3"]. A missing level or key, or text that does not parse, throws.
		/// </summary>
		private void LoadLevelSettingData(int serverLevel)
		{
			currentLevel = serverLevel;

			_totalQuestion 	= int.Parse (levelSetting [serverLevel.ToString ()] ["TotalQuestion"]);
			// Floats are parsed with the invariant culture, so "0.75" reads the same on devices
			// whose locale uses a decimal comma.
			_questionTime 	= float.Parse (levelSetting [serverLevel.ToString ()] ["QuestionTimeLimit"], CultureInfo.InvariantCulture);
			_maxScore 		= int.Parse (levelSetting [serverLevel.ToString ()] ["MaxScore"]);
			// Star thresholds are fractions of the max score, rounded down. For example, MaxScore
			// 1000 and LevelDown 0.655 give 655. They read maxScore through its property, so
			// MaxScore must be parsed before them.
			_oneStarScore 	= Mathf.FloorToInt(float.Parse (levelSetting [serverLevel.ToString ()] ["LevelDown"], CultureInfo.InvariantCulture) * maxScore);
			_twoStarScore 	= Mathf.FloorToInt(float.Parse (levelSetting [serverLevel.ToString ()] ["LevelUp"], CultureInfo.InvariantCulture) * maxScore);
			_threeStarScore = Mathf.FloorToInt(float.Parse (levelSetting [serverLevel.ToString ()] ["Excellent"], CultureInfo.InvariantCulture) * maxScore);
			_baseScore 		= int.Parse (levelSetting [serverLevel.ToString ()] ["BaseScore"]);
			_maxComboCount 	= int.Parse (levelSetting [serverLevel.ToString ()] ["MaxComboCount"]);
			_comboBaseBonus = int.Parse (levelSetting [serverLevel.ToString ()] ["ComboBaseBonus"]);
			_comboPlusBonus = int.Parse (levelSetting [serverLevel.ToString ()] ["ComboPlusBonus"]);

			_reactGapBonus 	= int.Parse (levelSetting [serverLevel.ToString ()] ["ReactGapBonus"]);
			_minReactTime 	= float.Parse (levelSetting [serverLevel.ToString ()] ["MinReactTime"], CultureInfo.InvariantCulture);
			_maxReactTime 	= float.Parse (levelSetting [serverLevel.ToString ()] ["MaxReactTime"], CultureInfo.InvariantCulture);
			_reactGap 		= float.Parse (levelSetting [serverLevel.ToString ()] ["ReactGap"], CultureInfo.InvariantCulture);

			// The path is built from the namespace and becomes "GameFolders/l003_sailboat/words".
			TextAsset answerData = Resources.Load<TextAsset> ("GameFolders/" + GetType ().Namespace.ToString () + "/words");
			allWords = JsonHandler.Deserialize<List<List<string>>>(answerData.text);

			// Levels count from 1, so level 1 takes allWords[0], and a level past the end of the
			// list throws.
			List<string> currentLevelAnswerString = allWords [serverLevel - 1];
			currentLevelWords = new List<List<string>> ();
			// Splitting "a,b,c" gives ["a","b","c"], and an entry with no comma gives a list of
			// one item.
			foreach (string todo_ans in currentLevelAnswerString) {
				// Split Words
				List<string> __qna = todo_ans.Split (new char[]{ ',' }).ToList();
				currentLevelWords.Add (__qna);
			}

		}

		/// <summary>
		/// Reads the active engine through the GameGM singleton, so GameGM.Awake must already have
		/// run. Normal and replay aim for the two-star score. Training uses the target stored in
		/// the current training progress, which must exist and hold a value. Any other engine gets
		/// 0.
		/// </summary>
		private void SetTargetScore()
		{
			if (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.normal) {
				targetScore = _twoStarScore;
			} else if (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.replay) {
				targetScore = _twoStarScore;
			} else if (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.training) {
				targetScore = currentTrainingProgress.target.Value;
			}else {
				targetScore = 0;
			}
		}
	}
}
