/*
 * Builds an in-memory record of one play session: a GameRecord holding stage records, each holding
 * question records, each holding per-element detail records, plus a flat list of input records.
 * CreateRecord must be called first; apart from it and SaveStats, the public methods do nothing
 * while record is null. Lookups by stage, question and element go through private getters that
 * return the stored entry or, when none matches, a new object that is never added, so writes to a
 * missing entry are logged and dropped. Start records are upserted: new ones are appended,
 * existing ones are replaced but keep their child list.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using ELLEVO;

namespace m010_hiking
{
	public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        public GameRecord record { get; set; }

		/// <summary>
		/// Start, Awake and every level load each register this component as the base's shared
		/// instance, so the most recent of these hooks decides which GameRecordModel the instance
		/// points to.
		/// </summary>
		private void Start()
		{
			GameRecordModelBase<GameRecordModel>.instance = this;
		}
		
		private void OnLevelWasLoaded(int level) {
			GameRecordModelBase<GameRecordModel>.instance = this;
		}

		private void Awake() {
			GameRecordModelBase<GameRecordModel>.instance = this;
		}

		private void OnDestroy() {
		}

//=============================================================================================================================================
// Internal functions
//=============================================================================================================================================
        private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec) 
        {
            // Upsert by stage_index. FindIndex gives -1 when nothing matches, and the record is
            // then appended. Otherwise the first match is replaced, but the new record inherits
            // its questionRecords, so questions already saved for that stage survive a restarted
            // stage. Example: CreateStartStageData(2, 1f) and later CreateStartStageData(2, 5f)
            // leave one stage-2 entry with start_time 5 and the earlier questions.
            int _i = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);

            if (_i == -1) 
            {
                record.stageRecords.Add(stageRec);
            }
            else 
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                stageRec.questionRecords = record.stageRecords[_i].questionRecords;
                record.stageRecords[_i] = stageRec;
            }
        }

        private void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec) 
        {
            // Goes through GetStageRecord, so if the stage was never started the question is added
            // to a new stage object that is not in record.stageRecords and is lost. An existing
            // question is replaced but keeps its questionDetailRecords.
            GameStageRecord _sRec = GetStageRecord(stageIndex);
            List<GameQuestionRecord> _qRec = _sRec.questionRecords;
            int _i = _qRec.FindIndex(x => x.question_index == questionIndex);

            if (_i == -1) 
            {
                _qRec.Add(qRec);
            }
            else 
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords = _qRec[_i].questionDetailRecords;
                _qRec[_i] = qRec;
            }
        }

        /// <summary>
        /// Returns the first stored stage with a matching stage_index. When none matches, it logs a
        /// warning and returns a new GameStageRecord that is not added to the record, so any change
        /// made to it is discarded. It returns null only when record is null.
        /// </summary>
        private GameStageRecord GetStageRecord(int stageIndex)
		{
			if (this.record != null)
			{
				GameStageRecord _sRec;
				int stageIdx = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);

				if (stageIdx != -1) {
					_sRec = record.stageRecords [stageIdx];
				} else {
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					_sRec = new GameStageRecord() { stage_index = stageIndex };

				}
				return _sRec;
			}
			else return null;
		}

        /// <summary>
        /// Performs the same lookup over two levels, stage and then question within that stage. A
        /// missing stage or a missing question each produces a new object that is not added. The
        /// result is therefore part of the record only when both indexes match stored entries.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex) 
		{
			if (this.record != null) 
			{
				GameStageRecord _sRec = new GameStageRecord();
				GameQuestionRecord _qRec = new GameQuestionRecord();
				int stageIdx = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);

				if (stageIdx != -1) {
					_sRec = record.stageRecords [stageIdx];
				} else {
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					_sRec = new GameStageRecord() { stage_index = stageIndex };

				}

				int qIdx = _sRec.questionRecords.FindIndex(x => x.question_index == questionIndex);

				if (qIdx != -1) {
					_qRec = _sRec.questionRecords [qIdx];
				} else {
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					_qRec = new GameQuestionRecord() { stage_index = stageIndex, question_index = questionIndex };
				}
				return _qRec;
			}
			else return null;
		}
//=============================================================================================================================================
// Convinient functions
//=============================================================================================================================================
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            // Replaces any previous record wholesale, so stages and inputs from an earlier session
            // are dropped.
            GameRecord _rec = new GameRecord();

            _rec.scope = _scope;
            _rec.t_id = _tId;
            _rec.t_name = _tName;
            // isTraining is true only when GameGM's current engine is the training engine.
            _rec.isTraining = GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false;
            _rec.start_level = startLevel;
            _rec.marks = 0;

            this.record = _rec;
        }

        public void SaveStartGameTime(float gameTime) {
            if (this.record != null) {
                // start_datetime is wall-clock time from TimeTool, while start_time stores the
                // game-clock value passed in; SaveEndGameTime pairs them the same way.
                this.record.start_datetime = TimeTool.CurrentTime;
                this.record.start_time = gameTime;
            }
        }

        /// <summary>
        /// Opens a stage entry with end_time null and all marks 0. A repeated call for the same
        /// stage overwrites it through SetStartStageRecord.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime) 
        {
            if (this.record != null) 
            {
                GameStageRecord _sRec = new GameStageRecord();

                _sRec.stage_index = stageIndex;
                _sRec.start_time = startTime;
                _sRec.end_time = null;
                _sRec.marks = 0;
                _sRec.marks_cumulative = 0;
                _sRec.marks_limit = 0;

                SetStartStageRecord(stageIndex, _sRec);
            }
        }

        /// <summary>
        /// Call this after CreateStartStageData for the same stage; otherwise the question lands on
        /// a stage object that is never stored.
        /// </summary>
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime) 
        {
            if (this.record != null) 
            {
                GameQuestionRecord _qRec = new GameQuestionRecord();

                _qRec.stage_index = stageIndex;
                _qRec.question_index = questionIndex;
                _qRec.start_time = startTime;
                _qRec.end_time = null;

                SetStartQuestionRecord(stageIndex, questionIndex, _qRec);
            }
        }

        public void CreateEndStageRecord(int stageIndex, float endTime) 
        {
            if (this.record != null) 
            {
                // For an unknown stage, end_time is set on a throwaway object and only the warning
                // from GetStageRecord remains.
                GameStageRecord _eRec = GetStageRecord(stageIndex);
                _eRec.end_time = endTime;
            }
        }

        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime) 
        {
            if (this.record != null) 
            {
                // end_time is kept only if both the stage and the question were started earlier.
                GameQuestionRecord _eRec = GetQuestionRecord(stageIndex, questionIndex);
                _eRec.end_time = endTime;
            }
        }

        public void SaveEndGameTime(float gameTime, float playTime) 
        {
            if (this.record != null) 
            {
                this.record.end_datetime = TimeTool.CurrentTime;
                this.record.end_time = gameTime;
                this.record.play_time = playTime;
            }
        }

        public void SaveEndGameResult(int? star, bool active, int? endLevel = null) 
        {
            if (this.record != null) 
            {
                // marks is set to 0 only when it is null, so a total written earlier by
                // SaveGameMarks is kept. endLevel stays null when it is omitted.
                if (record.marks == null) {
					record.marks = 0;
				}

                this.record.star = star;
                this.record.active = active;
                this.record.end_level = endLevel;
            }
        }

		/// <summary>
		/// Uses record without a null check, so CreateRecord must have run first. The list is
		/// stored by reference, so later changes to _stats show up in the record.
		/// </summary>
		public void SaveStats(List<GameStatisticRecord> _stats) {
            record.stats = _stats;

            string _stString = string.Empty;
            for (int _i = 0; _i < record.stats.Count; _i++) {
                if (_i < _stats.Count) {
                    _stString += " " + record.stats[_i].type + ":" + _stats[_i].value;
                }
            }
		}

        public void SaveGameMarks(int totalMarks) 
        {
            if (this.record != null) 
            {
                this.record.marks = totalMarks;
            }
        }

        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit) 
        {
            if (this.record != null) 
            {
                // Marks, running total and limit go onto the stored stage; an unknown stage
                // receives them on a discarded object.
                GameStageRecord _eRec = GetStageRecord(stageIndex);

                _eRec.marks = marks;
                _eRec.marks_cumulative = totalMarks;
                _eRec.marks_limit = marksLimit;
            }
        }

        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit) 
        {
            if (this.record != null) 
            {
                // Same as SaveStageMarks, but for the question found through both indexes.
                GameQuestionRecord _eRec = GetQuestionRecord(stageIndex, questionIndex);

                _eRec.marks = marks;
                _eRec.marks_cumulative = totalMarks;
                _eRec.marks_limit = marksLimit;
            }
        }

        public void SaveClick(int stageIndex, int questionIndex, float startTime, float reactTime, bool? isCorrect, int posIndex, UnityEngine.Vector3 inGamePos) 
        {
            if (this.record != null) 
            {
                // Appends a new input record on every call, with no lookup, so repeated clicks on
                // one element produce separate entries. response_time receives startTime.
                GameInputRecord _inputRec = new GameInputRecord();

                _inputRec.response_time = startTime;
                _inputRec.reaction_time = reactTime;
                _inputRec.stage_index = stageIndex;
                _inputRec.question_index = questionIndex;
                _inputRec.is_correct = isCorrect;

                // action is the name of InputActions.click, and element is the position index as
                // text, which is the key GetInputRecord later matches.
                _inputRec.action = InputActions.click.ToString();
                _inputRec.element = posIndex.ToString();

                // create step data
                UnityEngine.Vector3 _inGamePos = inGamePos;
                // The single TouchRecord keeps the click time and only the x and y of inGamePos; z
                // is dropped. It replaces the list the constructor created.
                TouchRecord _tRec = new TouchRecord();
                _tRec.t = startTime;
                _tRec.p = new ELLEVO.Vector2(_inGamePos.x, _inGamePos.y);
                _inputRec.action_detail = new List<TouchRecord>();
                _inputRec.action_detail.Add(_tRec);

                this.record.inputRecords.Add(_inputRec);
            }
        }

        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, UnityEngine.Vector2 worldPos) 
        {
        }

		private GameInputRecord GetInputRecord(int? stageIndex, int? questionIndex, int? posIndex) {
			if (this.record != null)
			{
				GameInputRecord _sRec;
				// Returns the first input whose element text, stage and question match, so after
				// repeated clicks on one element only the earliest entry is found. A null posIndex
				// gives the empty string and matches only elements stored as empty.
				int inputIdx = record.inputRecords.FindIndex(x => x.element == posIndex.ToString() && x.stage_index == stageIndex && x.question_index == questionIndex);

				if (inputIdx != -1) {
					_sRec = record.inputRecords [inputIdx];
				} else {
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					_sRec = new GameInputRecord() { element = posIndex.ToString() };

				}
				return _sRec;
			}
			else return null;
		}

        /// <summary>
        /// Looks up three levels: stage, question, then the detail with matching question_index and
        /// element_index. A missing level at any step yields a new object that is not stored.
        /// Element indexes are compared as text; for example, position 3 is saved as "3" by
        /// SaveQuestionDetailRecords, and callers must look it up with posIndex.ToString() to get
        /// "3" back.
        /// </summary>
        private GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex, string ElementIndex)
		{
			if (this.record != null) 
			{
				GameStageRecord _sRec = new GameStageRecord();
				GameQuestionRecord _qRec = new GameQuestionRecord();
				GameQuestionDetailRecord _qdRec = new GameQuestionDetailRecord();

				int stageIdx = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);

				if (stageIdx != -1) {
					_sRec = record.stageRecords [stageIdx];
				} else {
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					_sRec = new GameStageRecord() { stage_index = stageIndex };

				}

				int qIdx = _sRec.questionRecords.FindIndex(x => x.question_index == questionIndex);

				if (qIdx != -1) {
					_qRec = _sRec.questionRecords [qIdx];
				} else {
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					_qRec = new GameQuestionRecord() { stage_index = stageIndex, question_index=questionIndex };
				}

				int qdIdx = _qRec.questionDetailRecords.FindIndex(x => x.question_index == questionIndex && x.element_index == ElementIndex);

				if (qdIdx != -1) {
					_qdRec = _qRec.questionDetailRecords [qdIdx];
				} else {
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					_qdRec = new GameQuestionDetailRecord() { stage_index = stageIndex, question_index=questionIndex, element_index=ElementIndex};
				}

				return _qdRec;
			}
			else return null;
		}

        public void SaveQuestionDetailRecords(int _stageIndex, int _questionIndex, float startTime, ItemAttrRecord _attr)
        {
            if (this.record != null) 
            {
                // Appends a detail entry without checking for an existing one for the same
                // element, so duplicates are possible, and lookups return only the first. If the
                // question was not started, the entry goes onto a discarded object.
                GameQuestionRecord _qRec = GetQuestionRecord(_stageIndex, _questionIndex);
                GameQuestionDetailRecord _tempRecord = new GameQuestionDetailRecord();

                _tempRecord.start_time = startTime;
                _tempRecord.stage_index = _stageIndex;
                _tempRecord.question_index = _questionIndex;
                // A null pos_index becomes an empty element_index. The attribute object is stored
                // by reference, not copied.
                _tempRecord.element_index = _attr.pos_index.ToString();
                _tempRecord.item_attr = _attr;

                _qRec.questionDetailRecords.Add(_tempRecord);
            }
        }

		public void SaveQuestionDetailDisappear(int stageIndex, int questionIndex, float endTime, ItemAttrRecord _tempRecord)
		{
			if (this.record != null) 
			{
				// Sets end_time on the first detail entry stored for this element's position text.
				GameQuestionDetailRecord _qdrec = GetQuestionDetailRecord(stageIndex, questionIndex, _tempRecord.pos_index.ToString());

				_qdrec.end_time = endTime;
			}
		}

        public void SaveEndQuestionRemainData(int stageIndex, int questionIndex, QuestionData qData)
		{
			if (this.record != null) 
			{
				GameQuestionRecord _qrec = GetQuestionRecord(stageIndex, questionIndex);
                _qrec.level = qData.level;
                // player_ans_index receives qData.questionIndex, and player_ans receives the
                // player's answer position.
                _qrec.player_ans_index = qData.questionIndex;
                _qrec.correct_ans = qData.correctAnswerPosition;
                _qrec.player_ans = qData.playerAnswerPosition;
                _qrec.is_memorization = qData.isMemorize;
                _qrec.is_correct = qData.isCorrect;
			}
		}

        public void SaveInputMarks(int? stageIndex, int? questionIndex, int? posIndex, int marks, int totalMarks, int marksLimit) 
        {
            if (this.record != null) 
            {
                // Writes onto the earliest input record matching stage, question and element (see
                // GetInputRecord); without a match the values are discarded.
                GameInputRecord _rec = GetInputRecord(stageIndex, questionIndex, posIndex);

                _rec.marks = marks;
                _rec.marks_cumulative = totalMarks;
                _rec.marks_limit = marksLimit;
            }
        }

        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, int posIndex, int marks, int totalMarks, int marksLimit, bool isCorrect) 
        {
            if (this.record != null) 
            {
                // Also records correctness on the detail entry, which SaveQuestionDetailRecords
                // leaves null.
                GameQuestionDetailRecord _rec = GetQuestionDetailRecord(stageIndex, questionIndex, posIndex.ToString());

                _rec.marks = marks;
                _rec.marks_cumulative = totalMarks;
                _rec.marks_limit = marksLimit;
                _rec.is_correct = isCorrect;
            }
        }
    }

    /// <summary>
    /// One player input. action_detail starts empty so the record can be serialized or extended
    /// without a null check.
    /// </summary>
    public class GameInputRecord : GameInputRecordBase
    {
        public GameInputRecord()
        {
            this.action_detail = new List<TouchRecord> { };
        }

        public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public string action { get; set; }
        public string element { get; set; }
		public bool? is_correct { get; set; }
        public int? marks { get; set; }
        public int? marks_cumulative { get; set; }
		public int? marks_limit { get; set; }
        public List<TouchRecord> action_detail { get; set; }
    }

    /// <summary>
    /// Times, marks and correctness start null until set; item_attr starts as an empty attribute
    /// object instead of null.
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
			item_attr = new ItemAttrRecord();
			is_correct = null;
			marks = null;
			marks_limit = null;
			marks_cumulative = null;
		}

        public int? marks { get; set; }
        public int? marks_limit { get; set; }
        public int? marks_cumulative { get; set; }
		public float? start_time { get; set; }
		public float? end_time { get; set; }
		public string element_index { get; set; }
		public bool? is_correct { get; set; }

        public ItemAttrRecord item_attr { get; set; }
    }

    /// <summary>
    /// questionDetailRecords starts empty because the lookups call FindIndex on it with no null
    /// check.
    /// </summary>
    public class GameQuestionRecord : GameQuestionRecordBase
    {
        public GameQuestionRecord()
        {
            this.questionDetailRecords = new List<GameQuestionDetailRecord> { };
        }

        public int? level { get; set; }
        public int? player_ans_index { get; set; }
        public int? correct_ans { get; set; }
        public int? player_ans { get; set; }
        public bool? is_correct { get; set; }
        public bool is_memorization { get; set; }
        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
    }

    /// <summary>
    /// Both lists start empty because every lookup and Add in GameRecordModel uses them directly.
    /// </summary>
    public class GameRecord : TrainingGameRecord
    {
        public GameRecord()
        {
            this.inputRecords = new List<GameInputRecord> { };
            this.stageRecords = new List<GameStageRecord> { };
        }
        public List<GameInputRecord> inputRecords { get; set; }
        public List<GameStageRecord> stageRecords { get; set; }
    }

    /// <summary>
    /// questionRecords starts empty for the same reason: GetQuestionRecord and
    /// SetStartQuestionRecord call FindIndex on it directly.
    /// </summary>
    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord()
        {
            this.questionRecords = new List<GameQuestionRecord> { };
        }

        public List<GameQuestionRecord> questionRecords { get; set; }
    }
}
