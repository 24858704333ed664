/*
 * Builds an in-memory play record for one game session as a tree. A GameRecord holds a flat list
 * of input records and a list of stage records; each stage holds question records, and each
 * question holds per-card detail records. CreateRecord must be called first, and most writers do
 * nothing while record is null. Start methods create and insert nodes keyed by stage, question and
 * card position index, and later save methods look those nodes up by the same keys to fill in end
 * times, marks and results. The component also makes itself the shared instance on Awake, Start
 * and scene load.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelraVio;
using ELLEVO;

namespace m006_memorycard
{
	public class GameRecordModel : GameRecordModelBase<GameRecordModel>
	{
		public GameRecord record { get; set; }
		/// <summary>
		/// Each of these callbacks reassigns instance, so whichever copy last ran Awake, Start or a
		/// scene load becomes the shared one.
		/// </summary>
		void Start()
		{
			instance = this;
		}
		void OnLevelWasLoaded(int level)
		{
			instance = this;
		}
		void Awake()
		{
			instance = this;
		}
		void OnDestroy()
		{
		}

        /// <summary>
        /// Inserts a stage record unless one with the same stage_index exists. In that case the new
        /// record replaces it at the same position but inherits the old question list, so
        /// restarting stage 2 resets its times and marks while keeping its earlier questions.
        /// </summary>
        private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            int stageIndexPos = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
            if (stageIndexPos == -1)
            {
                record.stageRecords.Add(stageRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                stageRec.questionRecords = record.stageRecords[stageIndexPos].questionRecords;
                record.stageRecords[stageIndexPos] = stageRec;
            }
        }

        /// <summary>
        /// Applies the same insert-or-replace rule one level down, keeping the old question's
        /// detail records. The stage comes from GetStageRecord, so if that stage was never started,
        /// the question lands in a fresh stage object that is not part of record.
        /// </summary>
        private void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            GameStageRecord stageRec = GetStageRecord(stageIndex);
            List<GameQuestionRecord> questionList = stageRec.questionRecords;
            int questionIndexPos = questionList.FindIndex(x => x.question_index == questionIndex);
            if (questionIndexPos == -1)
            {
                questionList.Add(qRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords = questionList[questionIndexPos].questionDetailRecords;
                questionList[questionIndexPos] = qRec;
            }
        }

        /// <summary>
        /// Returns the first stage with a matching stage_index, or null when no record exists. When
        /// no stage matches, a new stage with only stage_index set is returned without being added
        /// to stageRecords, so values written to it do not appear in record.
        /// </summary>
        private GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRec;
                int stageIndexPos = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (stageIndexPos != -1)
                    stageRec = record.stageRecords[stageIndexPos];
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRec = new GameStageRecord()
                    {
                        stage_index = stageIndex,
                    };
                }
                return stageRec;
            }
            return null;
        }

        /// <summary>
        /// Performs a two-level lookup: it finds the stage, then the first question in it with a
        /// matching question_index. Missing levels are replaced by fresh objects that are never
        /// inserted, so callers only update a question that CreateStartQuestionData created
        /// earlier.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRec = new GameStageRecord();
                GameQuestionRecord qRec = new GameQuestionRecord();
                int stageIndexPos = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (stageIndexPos != -1)
                    stageRec = record.stageRecords[stageIndexPos];
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRec = new GameStageRecord()
                    {
                        stage_index = stageIndex,
                    };
                }
                stageIndexPos = stageRec.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (stageIndexPos != -1)
                    qRec = stageRec.questionRecords[stageIndexPos];
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    qRec = new GameQuestionRecord()
                    {
                        stage_index = stageIndex,
                        question_index = questionIndex
                    };
                }
                return qRec;
            }
            return null;
        }

		/// <summary>
		/// Starts a new session record and replaces any earlier one; isTraining is true only when
		/// the game controller reports the training engine.
		/// </summary>
		public void CreateRecord(string _scope,int _tId,string _tName, int? startLevel)
		{
			GameRecord record = new GameRecord ();
			record.scope 		= _scope;
			record.t_id 		= _tId;
			record.t_name 		= _tName;
			record.isTraining = (GameGM.instance.currentGameEngine == GameController.GameEngine.training) ? true : false;
			record.start_level 	= startLevel;
			record.marks 		= 0;// default value
			// The local variable shadows the property, so the new record only becomes visible to
			// the other methods at this assignment.
			this.record 		= record;
		}

		public void SaveStartGameTime(float gameTime)
		{
			if (record != null) {
				// start_datetime takes wall-clock time from TimeTool, while start_time keeps the
				// game-clock value passed in.
				record.start_datetime = TimeTool.CurrentTime;
				record.start_time = gameTime;
			}
		}

		public void CreateStartStageData(int stageIndex, float startTime)
		{
			if (record != null) 
			{
				GameStageRecord newStage = new GameStageRecord ();
				newStage.stage_index 		= stageIndex;
				newStage.start_time 		= startTime;
                // end_time stays null until CreateEndStageRecord fills it in; all marks start at
                // zero.
                newStage.end_time = null;
				newStage.marks 				= 0;
				newStage.marks_cumulative 	= 0;
				newStage.marks_limit 		= 0;

				SetStartStageRecord (stageIndex, newStage);
			}
		}

		public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime)
		{
			if (record != null) 
			{
                GameQuestionRecord qRecord = new GameQuestionRecord();
                qRecord.stage_index = stageIndex;
                qRecord.question_index = questionIndex;
                qRecord.start_time = startTime;
                qRecord.end_time = null;
                SetStartQuestionRecord(stageIndex, questionIndex, qRecord);
			}

		}

        /// <summary>
        /// Stamps the end time on the stage found by GetStageRecord; a stage that was never started
        /// gets no end time in record.
        /// </summary>
        public void CreateEndStageRecord(int stageIndex, float endTime)
        {
            if(record != null)
            {
                GameStageRecord stageRec = GetStageRecord(stageIndex);
                stageRec.end_time = endTime;
            }
        }

        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
        {
            Debug.Log("Create End Question Record");
            if (record != null)
            {
                GameQuestionRecord qRecord = GetQuestionRecord(stageIndex, questionIndex);
                qRecord.end_time = endTime;
            }
        }

		public void SaveEndGameTime(float gameTime, float playTime)
		{
			if (record != null) {
				record.end_datetime = TimeTool.CurrentTime;
				record.end_time = gameTime;
				record.play_time = playTime;
			}
		}
		/// <summary>
		/// marks is defaulted to zero only if it is still null, so a total already saved by
		/// SaveGameMarks is kept.
		/// </summary>
		public void SaveEndGameResult(int? star, bool active, int? endLevel = null)
		{	
			if (record != null) {
				if (record.marks == null)
					record.marks = 0;
				record.star = star;
				record.active = active;
				record.end_level = endLevel;
			}
		}
		/// <summary>
		/// Stores the caller's list itself as record.stats, so later changes to that list show up
		/// in the record; unlike most writers, it needs record to exist already.
		/// </summary>
		public void SaveStats(List<GameStatisticRecord>  _stats)
		{
			record.stats = _stats;
			string statsInputText = string.Empty;
			for (int i = 0; i < record.stats.Count; i++) {
				if (i < _stats.Count) {
					statsInputText += " " + record.stats [i].type + ":" + _stats [i].value;
				}
			}
		}
		public void SaveGameMarks(int totalMarks)
		{
			if (record != null) {
				record.marks = totalMarks;
			}		
		}

		/// <summary>
		/// Writes the stage's own marks, the running total and the limit onto the stage found by
		/// GetStageRecord, storing each value as given.
		/// </summary>
		public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit)
		{
			if (record != null) {
				GameStageRecord stageRec = GetStageRecord (stageIndex);
				stageRec.marks = marks;
				stageRec.marks_cumulative = totalMarks;
				stageRec.marks_limit = marksLimit;
			}
		}

        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                qRec.marks = marks;
                qRec.marks_cumulative = totalMarks;
                qRec.marks_limit = marksLimit;
            }
        }

		/// <summary>
		/// Appends one click to the flat inputRecords list. posIndex is stored as text in element,
		/// which is the key GetInputRecord later matches on. The screen position is converted to
		/// world space with the main camera, and only its x and y are kept.
		/// </summary>
		public void SaveClick(
			int stageIndex, 
			int questionIndex, 
			float startTime, 
			float reactTime, 
			bool? isCorrect, 
			bool? isCombo, 
			bool? isComboAvailable, 
			int? posIndex,
			UnityEngine.Vector3 inGamePos
		){
			if (record != null) {
				GameInputRecord input = new GameInputRecord ();
				// response_time and the touch timestamp both take startTime, so for clicks they
				// always agree.
				input.response_time = startTime;
				input.reaction_time = reactTime;
				input.action = InputActions .click.ToString() ;
				input.stage_index = stageIndex;
				input.question_index = questionIndex;
				input.is_correct = isCorrect;
				input.is_combo = isCombo;
				input.is_combo_available = isComboAvailable;
                input.element = posIndex.ToString();
				UnityEngine.Vector3 worldPos = Camera.main.ScreenToWorldPoint (inGamePos);
				TouchRecord tRec = new ELLEVO.TouchRecord ();
				tRec.t = startTime;
				tRec.p = new ELLEVO.Vector2 (worldPos.x, worldPos.y);
				input.action_detail = new List<TouchRecord> ();
				input.action_detail.Add (tRec);

				record.inputRecords.Add (input);
			}
		}

		/// <summary>
		/// Records a tap on the screen rather than on a card, with action fast_start and no
		/// correctness or combo values. Both timestamps come from the game manager's scaled clock
		/// at the time of the call, and element holds the world position serialized as JSON instead
		/// of a card index.
		/// </summary>
		public void SaveScreenClick(int stageIndex, int questionIndex, float reactTime, UnityEngine.Vector2 _inGamePos)
		{
			if (record != null) {
				GameInputRecord input 	= new GameInputRecord ();

				input.response_time 		= GameGM.instance.GetScaledGameTime ();
				input.reaction_time 		= reactTime;
				input.stage_index 			= stageIndex;
				input.question_index 		= questionIndex;
				input.action 				= InputActions.fast_start.ToString ();
				input.is_combo 				= null;
				input.is_combo_available 	= null;
				input.is_correct 			= null;
				UnityEngine.Vector2 worldPos 	= Camera.main.ScreenToWorldPoint (_inGamePos);
				TouchRecord tRec 			= new ELLEVO.TouchRecord ();
                tRec.t = GameGM.instance.GetScaledGameTime ();
				tRec.p 						= new ELLEVO.Vector2 (worldPos.x, worldPos.y);
				ELLEVO.Vector2 v2 				= new ELLEVO.Vector2 (worldPos.x, worldPos.y);
				input.element 				= JsonHandler.Serialize<ELLEVO.Vector2> (v2);
				input.action_detail = new List<TouchRecord> ();
				input.action_detail.Add (tRec);
				record.inputRecords.Add (input);
			}
		}

		/// <summary>
		/// Only logs the input; nothing is added to record.
		/// </summary>
		public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input,float startTime,UnityEngine.Vector2 worldPos)
		{		
			Debug.Log ("SaveAssortedInput: , _input = " + _input);
		}
			
		/// <summary>
		/// Finds the first input record whose element equals cardIndex as text and whose stage and
		/// question indices match. If the same card was clicked several times in one question, the
		/// earliest click is returned. When none matches, a new record outside inputRecords is
		/// returned.
		/// </summary>
		private GameInputRecord GetInputRecord(
			int? stageIndex, 
            int? questionIndex,
			int? cardIndex
		){
			if (record != null) {
				GameInputRecord input = new GameInputRecord ();

				int inputIndexPos = record.inputRecords.FindIndex (x => x.element == cardIndex.ToString() 
					&& x.stage_index == stageIndex && x.question_index == questionIndex);
				if (inputIndexPos != -1) 
					input = record.inputRecords [inputIndexPos];
				else {
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					input = new GameInputRecord () {
                        element = cardIndex.ToString(),
                    };
				}
				return input;
			}
			return null;
		}

        /// <summary>
        /// Walks the stage, question and detail records in turn, matching the detail on
        /// question_index and on element_index equal to cardIndex as text. Each missing level
        /// yields a fresh object that is not inserted, so the result is part of record only when
        /// CreateStartCardsDetails already added that card.
        /// </summary>
        private GameQuestionDetailRecord GetQuestionDetailRecord(
			int stageIndex, 
			int questionIndex, 
			int? cardIndex
		){
			if (record != null) {
                GameStageRecord stageRec = new GameStageRecord();
                GameQuestionRecord qRec = new GameQuestionRecord();
                GameQuestionDetailRecord qDetailRec = new GameQuestionDetailRecord();
                int stageIndexPos = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (stageIndexPos != -1) 
					stageRec = record.stageRecords[stageIndexPos];
				else {
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					stageRec = new GameStageRecord () {
						stage_index = stageIndex,
					};
				}
                stageIndexPos = stageRec.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (stageIndexPos != -1)
                    qRec = stageRec.questionRecords[stageIndexPos];
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    qRec = new GameQuestionRecord()
                    {
                        stage_index = stageIndex,
                        question_index = questionIndex
                    };
                }
                stageIndexPos = qRec.questionDetailRecords.FindIndex (x => x.question_index == questionIndex 
					&& x.element_index == cardIndex.ToString());
                
				if (stageIndexPos != -1) 
					qDetailRec = qRec.questionDetailRecords[stageIndexPos];
				else {
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					qDetailRec = new GameQuestionDetailRecord () {
						stage_index = stageIndex,
						question_index = questionIndex,
						element_index = cardIndex.ToString()
					};
				}
				return qDetailRec;
			}
			return null;
		}

		/// <summary>
		/// Adds a detail record for one card, keyed by its pos_index as text, to the question found
		/// by GetQuestionRecord; the question must have been started with CreateStartQuestionData
		/// for the detail to reach record. is_touched starts false and is_correct takes the given
		/// default. Calling this twice for the same card adds two entries, and later lookups find
		/// the first.
		/// </summary>
		public void CreateStartCardsDetails(int _stageIndex, int _questionIndex, CardAttr _attr, bool defaultIsCorrect)
		{
			if (record != null) {
				GameQuestionRecord qDetail = GetQuestionRecord (_stageIndex, _questionIndex);
				GameQuestionDetailRecord newDetailRec 	= new GameQuestionDetailRecord ();
				newDetailRec.start_time 				= GameGM.instance.GetScaledGameTime ();
				newDetailRec.stage_index 				= _stageIndex;
				newDetailRec.question_index 			= _questionIndex;
				newDetailRec.element_index 				= _attr.pos_index.ToString();
				newDetailRec.card_attr 					= _attr;
				newDetailRec.is_touched 				= false;
				newDetailRec.is_correct 				= defaultIsCorrect;

				qDetail.questionDetailRecords.Add 		(newDetailRec);
			}
		}
		/// <summary>
		/// Finds the card's detail by its pos_index and stores touch state, correctness and end
		/// time; like SaveStats, it needs record to exist already.
		/// </summary>
		public void SaveCardsDisappear(
			int stageIndex, 
			int questionIndex, 
            CardAttr _tempRecord,
			bool isCorrect, 
			bool isTouched, 
			float endTime
		){
            GameQuestionDetailRecord qDetailRec = GetQuestionDetailRecord(stageIndex, questionIndex, _tempRecord.pos_index);
			qDetailRec.is_touched = isTouched;
			qDetailRec.is_correct = isCorrect;
			qDetailRec.end_time = endTime;
		}

		/// <summary>
		/// Marks for a click are written onto the input record matched by card position, so they
		/// land on the earliest click on that card in the question.
		/// </summary>
		public void SaveInputMarks(int? stageIndex, int? questionIndex, int? cardPosIndex,
			int marks, int totalMarks, int marksLimit)
		{
			if (record != null) {
				GameInputRecord inputRec = GetInputRecord (stageIndex, questionIndex, cardPosIndex);
				inputRec.marks = marks;
				inputRec.marks_cumulative = totalMarks;
				inputRec.marks_limit = marksLimit;
			}
		}
			
        /// <summary>
        /// Writes the marks onto the card's detail record, located by stage, question and card
        /// position.
        /// </summary>
        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, int cardPosIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                GameQuestionDetailRecord qDetailRec = GetQuestionDetailRecord(stageIndex, questionIndex, cardPosIndex);
                qDetailRec.marks = marks;
                qDetailRec.marks_cumulative = totalMarks;
                qDetailRec.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Copies QuestionData onto the question record, mapping correctAns and playerAns to their
        /// snake_case fields; the lists are assigned by reference, not copied.
        /// </summary>
        public void SaveQuestionRecordRemainData(int stageIndex, int questionIndex, QuestionData data, bool? isCorrect)
        {
            if (record != null)
            {
                GameQuestionRecord qRecord = GetQuestionRecord(stageIndex, questionIndex);
                qRecord.fires = data.fires;
                qRecord.correct_ans = data.correctAns;
                qRecord.level = data.level;
                qRecord.player_ans = data.playerAns;
                qRecord.is_correct = isCorrect;
            }
        }
	}

    /// <summary>
    /// Represents one input event. The constructor creates an empty action_detail list, but
    /// SaveClick and SaveScreenClick replace it with a new list before adding their single touch.
    /// </summary>
    public class GameInputRecord : GameInputRecordBase
    {
        public GameInputRecord()
        {
            action_detail = new List<TouchRecord>();
        }
        public float? response_time { get; set; }
		public float? reaction_time { get; set; }
        public string action { get; set; }
        public string element { get; set; }
        public bool? is_correct { get; set; }
        public bool? is_combo { get; set; }
        public bool? is_combo_available { get; set; }
        public int? marks { get; set; }
        public int? marks_cumulative { get; set; }
        public int? marks_limit { get; set; }
		public List<TouchRecord> action_detail { get; set; }
    }

    /// <summary>
    /// Holds the per-card detail of a question. The constructor nulls every nullable field, zeroes
    /// both indices and sets is_touched to false, so an unfilled detail reads as untouched with no
    /// result.
    /// </summary>
    public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
    {
        public GameQuestionDetailRecord()
        {
            stage_index = 0;
            question_index = 0;
            element_index = string.Empty;
            start_time = null;
            end_time = null;
            is_correct = null;
            marks = null;
            marks_limit = null;
            marks_cumulative = null;
            is_touched = false;
        }
        public int? marks { get; set; }
        public int? marks_limit { get; set; }
        public int? marks_cumulative { get; set; }
        public float? start_time { get; set; }
        public float? end_time { get; set; }
        public string element_index { get; set; }
        public bool? is_correct { get; set; }
        public bool is_touched { get; set; }
        public CardAttr card_attr { get; set; }
    }

    /// <summary>
    /// Question node; the constructor creates its detail list so FindIndex and Add can be called on
    /// a fresh instance.
    /// </summary>
    public class GameQuestionRecord : GameQuestionRecordBase
    {
        public GameQuestionRecord()
        {
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }
        public int level { get; set; }
        public List<int> fires { get; set; }
        public List<List<int>> correct_ans { get; set; }
        public List<int> player_ans { get; set; }
        public bool? is_correct { get; set; }
        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
    }

    /// <summary>
    /// Session root; both lists are created here so lookups on a new record find nothing rather
    /// than failing.
    /// </summary>
    public class GameRecord : TrainingGameRecord
    {
        public GameRecord()
        {
            inputRecords = new List<GameInputRecord>();
            stageRecords = new List<GameStageRecord>();
        }
        public List<GameInputRecord> inputRecords { get; set; }
        public List<GameStageRecord> stageRecords { get; set; }
    }

    /// <summary>
    /// Stage node whose question list starts empty.
    /// </summary>
    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord()
        {
            questionRecords = new List<GameQuestionRecord>();
        }
        public List<GameQuestionRecord> questionRecords { get; set; }
    }

    /// <summary>
    /// Plain carrier that SaveQuestionRecordRemainData copies into a question record; level starts
    /// at 0 and each list starts empty.
    /// </summary>
    public class QuestionData
    {
        public QuestionData()
        {
            level = 0;
            fires = new List<int>();
            playerAns = new List<int>();
            correctAns = new List<List<int>>();
        }
        public int level { get; set; }
        public List<int> fires { get; set; }
        public List<List<int>> correctAns { get; set; }
        public List<int> playerAns { get; set; }
    }

    /// <summary>
    /// Has the same shape as QuestionData with snake_case names, plus a question list of CardAttr.
    /// </summary>
    public class QuestionRecord
    {
        public QuestionRecord()
        {
            level = 0;
            question = new List<CardAttr>();
            fires = new List<int>();
            correct_ans = new List<List<int>>();
        }
        public int level { get; set; }
        public List<int> fires { get; set; }
        public List<List<int>> correct_ans { get; set; }
        public List<CardAttr> question { get; set; }
    }
}
