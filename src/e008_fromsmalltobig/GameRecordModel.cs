/*
 * Collects one play session's results into a nested GameRecord tree held by a scene-level
 * singleton. The record holds stage records, each stage holds question records, and each question
 * holds detail records for its cards, while input records sit in a flat list beside the stages.
 * CreateRecord must run first: until then record is null and the guarded Create and Save methods
 * do nothing. Start methods add or replace entries keyed by stage and question index, and the
 * later end, marks and detail methods look those entries up by the same keys and edit them in
 * place. The classes after the model are the record shapes, whose constructors create their lists
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable 0219  // Disable warning: variable assigned but never used.

namespace e008_fromsmalltobig
{
    public class GameRecordModel : GameRecordModelBase<GameRecordModel> {

        /// <summary>
        /// Root of the tree for the current session; CreateRecord replaces it wholesale.
        /// </summary>
        public GameRecord record {get;set;}

        /// <summary>
        /// Start, Awake and OnLevelWasLoaded each point the inherited instance at this object.
        /// Unity calls Awake before Start, and OnLevelWasLoaded after a scene load, so the model in
        /// the newly loaded scene becomes the one other code reaches.
        /// </summary>
        private void Start() {
            instance = this;
        }

        void OnLevelWasLoaded(int level) {
            instance = this;
        }

        void Awake() {
            instance = this;
        }

        void OnDestroy() {
        }

        /// <summary>
        /// Keyed by stage_index. When that stage is already present, the new record replaces it but
        /// inherits the old questionRecords list. Restarting stage 2, for example, resets its times
        /// and marks but keeps the questions already logged under it. record is used without a null
        /// check, so callers check it first.
        /// </summary>
        private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec) {
            int stageRecordIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
            if (stageRecordIndex == -1) {
                record.stageRecords.Add(stageRec);
            } else {//Already known, So such case should not happen. Put Warning.
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! " +
                    "Please make sure if you really want to change such datas------</color>");

                stageRec.questionRecords = record.stageRecords[stageRecordIndex].questionRecords;
                record.stageRecords[stageRecordIndex] = stageRec;
            }
        }

        /// <summary>
        /// The same replace-but-keep rule applies one level down: a duplicate question_index keeps
        /// the old questionDetailRecords. The stage comes from GetStageRecord, so the question only
        /// reaches record if CreateStartStageData already added that stage.
        /// </summary>
        private void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec) {
            GameStageRecord stageRecord = GetStageRecord(stageIndex);

            List<GameQuestionRecord> questionRecList = stageRecord.questionRecords;
            int questionRecordIndex = questionRecList.FindIndex(x => x.question_index == questionIndex);

            if (questionRecordIndex == -1) {
                questionRecList.Add(qRec);
            } else {//Already known, So such case should not happen. Put Warning.
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! " +
                    "Please make sure if you really want to change such datas------</color>");

                qRec.questionDetailRecords = questionRecList[questionRecordIndex].questionDetailRecords;
                questionRecList[questionRecordIndex] = qRec;
            }
        }

        /// <summary>
        /// Returns the stored stage with that index, or null while record is null. When no stage
        /// matches, it logs a warning and returns a new GameStageRecord that is not added to
        /// stageRecords, so edits made through it do not appear in record.
        /// </summary>
        private GameStageRecord GetStageRecord(int stageIndex) {
            if (record != null) {
                GameStageRecord gameStageRecod;

                int stageRecordIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (stageRecordIndex != -1) {
                    gameStageRecod = record.stageRecords[stageRecordIndex];
                } else {//Such case should not happen. Put Warning.
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    gameStageRecod = new GameStageRecord() {stage_index = stageIndex};
                }
                return gameStageRecod;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Walks stage, then question, by index. Each miss logs a warning and substitutes a new
        /// object that is not linked into the tree. For stage 1, question 4, with no question 4
        /// logged, the caller gets a standalone GameQuestionRecord with stage_index 1 and
        /// question_index 4.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex) {
            if (record != null) {
                GameStageRecord stageRecord =  new GameStageRecord();
                GameQuestionRecord questionRecord = new GameQuestionRecord();

                int stageRecordIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (stageRecordIndex != -1) {
                    stageRecord = record.stageRecords[stageRecordIndex];
                } else {//Such case should not happen. Put Warning.
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord() {stage_index = stageIndex};
                }

                stageRecordIndex = stageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (stageRecordIndex != -1) {
                    questionRecord = stageRecord.questionRecords[stageRecordIndex];
                } else {//Such case should not happen. Put Warning.
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    questionRecord = new GameQuestionRecord() {stage_index = stageIndex, question_index = questionIndex};
                }
                return questionRecord;
            } else {
                return null;
            }
        }

        //const part
        public void CreateRecord (string _scope, int _tId, string _tName, int? startLevel)
        {
            // Builds a fresh record and only then assigns it, replacing any earlier session; its
            // stage and input lists start empty. isTraining is true only when GameGM reports the
            // training engine, and start_level may be null.
            GameRecord _record = new GameRecord();
            _record.scope = _scope;
            _record.t_id = _tId; 
            _record.t_name = _tName;
            _record.isTraining = (GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false);
            _record.start_level = startLevel;
            _record.marks = 0;
            this.record = _record;
        }

        ///start game record
        public void SaveStartGameTime(float gameTime) {
            // Stores both TimeTool.CurrentTime and the gameTime float passed in; SaveEndGameTime
            // fills the matching end fields.
            if (record != null) {
                record.start_datetime = TimeTool.CurrentTime;
                record.start_time = gameTime;
            }
        }

        /// <summary>
        /// Opens a stage with no end_time and all three marks at zero. SaveStageMarks and
        /// CreateEndStageRecord later find it by the same stageIndex.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime) {
            if (record != null) {
                GameStageRecord stageRec = new GameStageRecord();
                stageRec.stage_index = stageIndex;
                stageRec.start_time = startTime;
                stageRec.end_time = null;
                stageRec.marks = 0;
                stageRec.marks_cumulative = 0;
                stageRec.marks_limit = 0;
                SetStartStageRecord(stageIndex, stageRec);
            }
        }

        /// <summary>
        /// Opens a question under an existing stage. CreateStartStageData for the same stageIndex
        /// must come first, or the question is added to a stage object outside record.
        /// </summary>
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime) {
            if (record != null) {
                GameQuestionRecord qRec = new GameQuestionRecord();
                qRec.stage_index = stageIndex;
                qRec.question_index = questionIndex;
                qRec.start_time = startTime;
                qRec.end_time = null;

                SetStartQuestionRecord(stageIndex, questionIndex, qRec);
            }
        }

        ///end stage
        public void CreateEndStageRecord(int stageIndex, float endTime) {
            if (record != null) {
                // end_time is written in place, because GetStageRecord returns the list entry
                // itself when the stage exists.
                GameStageRecord stageRecord = GetStageRecord(stageIndex);
                stageRecord.end_time = endTime;
            }
        }

        ///end question
        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime) {
            if (record != null) {
                // Same in-place write as for stages; it only reaches record if both the stage and
                // the question were started earlier.
                GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
                questionRecord.end_time = endTime;
            }
        }

        ///end game record
        public void SaveEndGameTime(float gameTime, float playTime) {
            if (record != null) {
                // play_time is stored as given, not derived from the start and end times.
                record.end_datetime = TimeTool.CurrentTime;
                record.end_time = gameTime;
                record.play_time = playTime;
            }
        }

        public void SaveEndGameResult(int? star, bool active, int? endLevel = null) {
            if (record != null) {
                // A null marks becomes 0 so the finished record carries a number; a value already
                // set by SaveGameMarks is left as it is.
                if (record.marks == null) {
                    record.marks = 0;
                }
                record.star = star;
                record.active = active;
                record.end_level = endLevel;
            }
        }

        //interchangeable part

        public void SaveStats(List<GameStatisticRecord> _stats) {
			// The caller's list object becomes the record's stats.
			record.stats = _stats;

            string s = string.Empty;
            for (int i = 0; i < record.stats.Count; i ++) {
                if (i < _stats.Count) {
                    s += " " + record.stats[i].type + ":" + _stats[i].value;
                }
            }
		}

        public void SaveGameMarks(int totalMarks) {
            if(record != null) {
                record.marks = totalMarks;
            }
        }

        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit) {
            if(record != null) {
                // The three values are stored as given; none is derived here. They reach record
                // only when the stage was started with CreateStartStageData.
                GameStageRecord stageRecord = GetStageRecord(stageIndex);
                stageRecord.marks = marks;
                stageRecord.marks_cumulative = totalMarks;
                stageRecord.marks_limit = marksLimit;
            }
        }

        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit) {
            if (record != null) {
                GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
                questionRecord.marks = marks;
                questionRecord.marks_cumulative = totalMarks;
                questionRecord.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Appends one input record per call, even for a repeated click. element is
        /// posIndex.ToString(), so posIndex 3 becomes "3", which is the key SaveInputMarks later
        /// matches.
        /// </summary>
        public void SaveClick(int stageIndex, int questionIndex, float startTime, float reactTime, bool? isCorrect, int? posIndex, Vector3 inGamePos) {
            if (record != null) {
                GameInputRecord _input = new GameInputRecord();
                _input.response_time = startTime;
                _input.reaction_time = reactTime;
                _input.stage_index = stageIndex;
                _input.question_index = questionIndex;
                _input.is_correct = isCorrect;
                _input.action = InputActions.click.ToString();
                _input.element = posIndex.ToString();

                //For logging touch screen position info
                Vector3 v = inGamePos;
                // The touch sample keeps startTime and only the x and y of inGamePos; the
                // two-value ELLEVO.Vector2 drops z.
                ELLEVO.TouchRecord t = new ELLEVO.TouchRecord();
                t.t = startTime;
                t.p = new ELLEVO.Vector2(v.x, v.y);

                _input.action_detail = new List<ELLEVO.TouchRecord>();
                _input.action_detail.Add(t);

                record.inputRecords.Add(_input);
            }
        }

        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, Vector2 worldPos) {
        }

        /// <summary>
        /// Matches stage, question and element together. FindIndex returns the first match, so when
        /// the same element was clicked twice in one question, marks go to the earliest click. A
        /// miss returns a new record outside inputRecords.
        /// </summary>
        private GameInputRecord GetInputRecord(int? stageIndex, int? questionIndex, string ElementIndex) {
            if (record != null) {
                GameInputRecord inputRecord = new GameInputRecord();

                int stageRecordIndex = record.inputRecords.FindIndex(x => (x.stage_index == stageIndex && x.question_index == questionIndex && x.element == ElementIndex));
                if (stageRecordIndex != -1) {
                    inputRecord = record.inputRecords[stageRecordIndex];
                } else {//Such case should not happen. Put Warning.
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    inputRecord = new GameInputRecord() {stage_index = stageIndex, question_index = questionIndex};
                }
                return inputRecord;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Three-level walk: stage, then question, then a detail whose question_index and
        /// element_index both match. Any miss logs a warning and substitutes a new unlinked object.
        /// Only a detail added by SaveQuestionDetailRecords under a started stage and question can
        /// be edited through it.
        /// </summary>
        private GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex, string ElementIndex) {
            if (record != null) {
                GameStageRecord stageRec = new GameStageRecord();
                GameQuestionRecord questionRec =  new GameQuestionRecord();
                GameQuestionDetailRecord detailRec = new GameQuestionDetailRecord();

                int stageRecordIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (stageRecordIndex != -1) {
                    stageRec = record.stageRecords[stageRecordIndex];
                } else {//Such case should not happen. Put Warning.
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRec = new GameStageRecord() {stage_index = stageIndex};
                }

                stageRecordIndex = stageRec.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (stageRecordIndex != -1) {
                    questionRec = stageRec.questionRecords[stageRecordIndex];
                } else {//Such case should not happen. Put Warning.
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    questionRec = new GameQuestionRecord() {stage_index = stageIndex, question_index = questionIndex};
                }

                stageRecordIndex = questionRec.questionDetailRecords.FindIndex(x =>
                    x.question_index == questionIndex && x.element_index == ElementIndex);
                if (stageRecordIndex != -1) {
                    detailRec = questionRec.questionDetailRecords[stageRecordIndex];
                } else {//Such case should not happen. Put Warning.
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    detailRec = new GameQuestionDetailRecord() 
                        {stage_index = stageIndex, question_index = questionIndex, element_index = ElementIndex};
                }
                return detailRec;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Adds one detail per card without checking for duplicates, keyed by the card's pos_index
        /// as text. A CardAttrRecord left at its defaults gives element_index "-999". The question
        /// comes from GetQuestionRecord, so it must have been started first.
        /// </summary>
        public void SaveQuestionDetailRecords(int _stageIndex, int _questionIndex, float startTime, CardAttrRecord _attr) {
            if (record != null) {
                GameQuestionRecord questionRec = GetQuestionRecord(_stageIndex, _questionIndex);

                GameQuestionDetailRecord detailRec = new GameQuestionDetailRecord();
                detailRec.start_time = startTime;
                detailRec.stage_index = _stageIndex;
                detailRec.question_index = _questionIndex;
                detailRec.element_index = _attr.pos_index.ToString();
                detailRec.card_attr = _attr;

                questionRec.questionDetailRecords.Add(detailRec);
            }
        }

        public void SaveQuestionDetailDisappear(int stageIndex, int questionIndex, int positionIndex, float endTime) {
            if (record != null) {
                // positionIndex goes through ToString so it matches the element_index written from
                // pos_index, for example 5 and "5".
                GameQuestionDetailRecord detailRec = GetQuestionDetailRecord(stageIndex, questionIndex, positionIndex.ToString());
                detailRec.end_time = endTime;
            }
        }

        /// <summary>
        /// The list references from qData are assigned directly, so later changes to qData's lists
        /// also show in the record.
        /// </summary>
        public void SaveEndQuestionRemainData(int stageIndex, int questionIndex, QuestionData qData) {
            if (record != null) {
                GameQuestionRecord questionRec = GetQuestionRecord(stageIndex, questionIndex);
                questionRec.correct_ans = qData.correctAns;
                questionRec.player_ans = qData.playerAns;
                questionRec.is_correct = qData.isCorrect;
            }
        }

        /// <summary>
        /// stageIndex and questionIndex are nullable here and compared as int? with the stored
        /// values, so a null only matches an input whose index is also null.
        /// </summary>
        public void SaveInputMarks(int? stageIndex, int? questionIndex, int posIndex, int marks, int totalMarks, int marksLimit) {
            if (record != null) {
                GameInputRecord inputRecord = GetInputRecord(stageIndex, questionIndex, posIndex.ToString());
                inputRecord.marks = marks;
                inputRecord.marks_cumulative = totalMarks;
                inputRecord.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Sets is_touched to true and stores correctness along with the scores. insectIndex is
        /// turned into text to match element_index.
        /// </summary>
        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, int? insectIndex, 
            int marks, int totalMarks, int marksLimit, bool isCorrect) {
            if (record != null) {
                GameQuestionDetailRecord detailRec = GetQuestionDetailRecord(stageIndex, questionIndex, insectIndex.ToString());
                detailRec.marks = marks;
                detailRec.marks_cumulative = totalMarks;
                detailRec.marks_limit = marksLimit;
                detailRec.is_correct = isCorrect;
                detailRec.is_touched = true;
            }
        }
    }

    /// <summary>
    /// Marked Serializable. Numeric fields start at -999 rather than 0, and
    /// SaveQuestionDetailRecords turns pos_index into the detail's element_index.
    /// </summary>
    [Serializable]
    public class CardAttrRecord {
        public int pos_index;
        public int type;
        public int value;
        public int color_index;
        public string display_value; //This is for the fraction type when using the puzzle panel. Format "a/b"

        public CardAttrRecord() {
            display_value = string.Empty;
            pos_index   = -999;    
            type        = -999;    
            value       = -999;    
            color_index = -999;    
        }
    }

    /// <summary>
    /// Flat input entry kept in GameRecord.inputRecords; the constructor creates action_detail so
    /// the list is not null on a new record.
    /// </summary>
    public class GameInputRecord : GameInputRecordBase {
        public GameInputRecord()
        {
            action_detail = new List<ELLEVO.TouchRecord>();
        }

        public float? response_time{ get ; set ;}
        public float? reaction_time{ get ; set ;}
        public string action{ get ; set ;}
        public string element{ get ; set ;}
        public bool? is_correct{ get ; set ;}
        public int? marks { get; set; }
        public int? marks_cumulative { get; set; }
        public int? marks_limit { get; set; }
        public List<ELLEVO.TouchRecord> action_detail{ get ; set ;}
    }

    /// <summary>
    /// Starts every field neutral: indices 0, element_index empty, nullable values null, and
    /// is_touched false until SaveQuestionDetailMarks sets it.
    /// </summary>
    public class GameQuestionDetailRecord : GameQuestionDetailRecordBase {
        public GameQuestionDetailRecord() {
            stage_index = 0;
            question_index = 0;
            element_index =string.Empty;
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
        public bool? is_touched { get; set; }
        public CardAttrRecord card_attr { get; set; }
    }

    /// <summary>
    /// Lists start empty so the model's FindIndex and Add calls work on a freshly created question.
    /// </summary>
    public class GameQuestionRecord : GameQuestionRecordBase {
        public GameQuestionRecord() {
            questionDetailRecords = new List<GameQuestionDetailRecord>();
            correct_ans = new List<int>();
            player_ans = new List<int>();
            is_correct = null;
        }

        public bool? is_correct { get; set; }
        public List<int> correct_ans { get; set; }
        public List<int> player_ans { get; set; }
        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
    }

    /// <summary>
    /// Both lists start empty so lookups and appends work right after CreateRecord.
    /// </summary>
    public class GameRecord : TrainingGameRecord {
        public GameRecord()
        {
            stageRecords = new List<GameStageRecord>();
            inputRecords = new List<GameInputRecord>();
        }

        public List<GameStageRecord> stageRecords {get;set;}
        public List<GameInputRecord> inputRecords {get;set;}
    }

    public class GameStageRecord : GameStageRecordBase {
        public GameStageRecord() {
            questionRecords = new List<GameQuestionRecord>();
        }

        public List<GameQuestionRecord> questionRecords { get; set; }
    }

    /// <summary>
    /// Answer data handed to SaveEndQuestionRemainData; isCorrect stays null until the caller sets
    /// it.
    /// </summary>
    public class QuestionData {
        public List<int> correctAns;
        public List<int> playerAns;
        public bool? isCorrect;

        public QuestionData() {
            isCorrect = null;
            correctAns = new List<int>();
            playerAns = new List<int>();
        }
    }
}
