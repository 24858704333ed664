/*
 * Builds the play-session record as a tree. One GameRecord holds stage records, each stage holds
 * question records, and each question holds detail records; input records sit in a separate flat
 * list. CreateRecord must run first, because nearly every save method checks record for null and
 * returns without effect until then. Entries are addressed by stage and question index: the Set*
 * helpers add or replace entries, and the Get* helpers find them with FindIndex. When a Get*
 * helper finds no match, it logs a warning and returns a new object that is not added to record,
 * so values written to it are not kept.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ELLEVO;
using Newtonsoft.Json;
using System;

namespace f003_pietmondrianmansion
{
/// <summary>
/// Manage the datas required for recording
/// </summary>
    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        /// <summary>
        /// The session currently being filled. It is null until CreateRecord runs and is replaced
        /// on every CreateRecord call.
        /// </summary>
        public GameRecord record {get;set;}

        private void Start()
        {
            // Awake, Start and OnLevelWasLoaded each assign this component to the inherited
            // instance field.
            instance = this;
        }

        private void OnLevelWasLoaded(int level)
        {
            instance = this;
        }

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            
        }

        // set
        // Note FindIndex:
// -1 "not found".
        private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            // Matches on stage_index. CreateStartStageData passes stageIndex and
            // stageRec.stage_index from the same value, so the two agree.
            int findResultIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
            if (findResultIndex == -1)
            {
                /// the stage data not exit will proceed the following steps to add thqe stage data for the new record
                record.stageRecords.Add(stageRec);
            }
            else
            {
                // On a duplicate stage index, the old entry is replaced in place, but its
                // questionRecords list is moved onto the new record. Questions already started in
                // that stage therefore survive a restart of the stage, and the new record's own
                // empty list is dropped.
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                /// Copy prefilled data if exist
                stageRec.questionRecords = record.stageRecords[findResultIndex].questionRecords; 
                /// update value
                record.stageRecords[findResultIndex] = stageRec;
            }
        }

        private void SetStartQuestionRecord(int stageIndex ,int questionIndex, GameQuestionRecord qRec)
        {
            /// get the stage record
            GameStageRecord tempStageRec = GetStageRecord(stageIndex);
            // Callers have already checked record. If the stage index is missing, GetStageRecord
            // returns a detached stage, and the question below is added to a list that record does
            // not hold.
            List<GameQuestionRecord> tempQuestionRecords = tempStageRec.questionRecords;
            int findResultIndex = tempQuestionRecords.FindIndex(x => x.question_index == questionIndex);
            // not exit. Set and add a new question record.
            if (findResultIndex == -1)
            {
                tempQuestionRecords.Add(qRec);
            }
            // replace prefilled data
            else
            {
                // As with stages, a repeated question index replaces the entry but keeps its
                // questionDetailRecords.
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                /// Copy prefilled data if exist
                qRec.questionDetailRecords = tempQuestionRecords[findResultIndex].questionDetailRecords; 
                /// update value
                tempQuestionRecords[findResultIndex] = qRec;
            }
        }

        // get
        private GameStageRecord GetStageRecord(int stageIndex)
        {
            // Returns the stored stage for stageIndex, or a new unattached stage carrying only
            // that index when none matches, or null when there is no record. If indices repeat,
            // only the first match counts.
            GameStageRecord stageRecord = null;
            if(record != null)
            {
                int findResultIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if(findResultIndex != -1)
                {
                    stageRecord = record.stageRecords[findResultIndex];
                }
                // Not found
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    GameStageRecord tempStageRecord = new GameStageRecord();
                    tempStageRecord.stage_index = stageIndex;
                    stageRecord = tempStageRecord;
                }
                return stageRecord;
            }
            return null;
        }

        private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            // Two-step lookup: first the stage by stage_index, then the question inside it by
            // question_index. Either miss yields a new object, so a missing stage always ends in a
            // new detached question with both indices set.
            if(record != null)
            {
                GameStageRecord stageRecord = new GameStageRecord();
                GameQuestionRecord questionRecord = new GameQuestionRecord();
                // Get stage data
                int findResultIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if(findResultIndex != -1)
                {
                    stageRecord = record.stageRecords[findResultIndex];
                }
                // not found
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    GameStageRecord tempstage = new GameStageRecord();
                    tempstage.stage_index = stageIndex;
                    stageRecord = tempstage;
                }
                
                // Get question data
                findResultIndex = stageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if(findResultIndex != -1)
                {
                    questionRecord = stageRecord.questionRecords[findResultIndex];
                }
                // Not found
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    GameQuestionRecord tempQuestion = new GameQuestionRecord();
                    tempQuestion.stage_index = stageIndex;
                    tempQuestion.question_index = questionIndex;
                    questionRecord = tempQuestion;
                }
                return questionRecord;
            }
            return null;
        }

        /// <summary>
        /// Starts a fresh session and discards any previous record. isTraining is true only when
        /// GameGM's current engine is the training engine. marks starts at 0, and the constructor
        /// leaves the stage and input lists empty.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            GameRecord gRec = new GameRecord();
            gRec.scope = _scope;
            gRec.t_id = _tId;
            gRec.t_name = _tName;
            gRec.isTraining = (GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false);
            gRec.start_level = startLevel;
            gRec.marks = 0;
            record = gRec;
        }

        public void SaveStartGameTime(float gameTime)
        {
            if (record != null)
            {
                // Stores the TimeTool stamp next to the game-clock value passed in;
                // SaveEndGameTime does the same at the end.
                record.start_datetime = TimeTool.CurrentTime;
                record.start_time = gameTime;
            }
        }

        /// <summary>
        /// Create/saves the starting stage record and add into model
        /// </summary>
        /// <param name="stageIndex"></param>
        /// <param name="startTime"></param>
        public void CreateStartStageData(int stageIndex ,float startTime)
        {
            if (record != null)
            {
                // create stage record
                GameStageRecord stageRecord = new GameStageRecord();
                stageRecord.stage_index = stageIndex;
                stageRecord.start_time = startTime;
                // end_time stays null until CreateEndStageRecord fills it for the same index,
                // which marks the stage as still open.
                stageRecord.end_time = null;
                stageRecord.marks = 0;
                stageRecord.marks_cumulative = 0;
                stageRecord.marks_limit = 0;
                // add to record
                SetStartStageRecord(stageIndex, stageRecord);
            }
        }
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime)
        {
            if (record != null)
            {
                // create question record
                GameQuestionRecord questionRecord = new GameQuestionRecord();
                questionRecord.stage_index = stageIndex;
                questionRecord.question_index = questionIndex;
                questionRecord.start_time = startTime;
                // end_time stays null until CreateEndQuestionRecord runs. The stage must already
                // exist through CreateStartStageData, or the question lands in a detached stage.
                questionRecord.end_time = null;
                // add to record
                SetStartQuestionRecord(stageIndex ,questionIndex, questionRecord);
            }
        }

        /// <summary>
        /// Saves the ending time of the stage record
        /// </summary>
        /// <param name="stageIndex"></param>
        /// <param name="endTime"></param>
        public void CreateEndStageRecord(int stageIndex ,float endTime)
        {
            if (record != null)
            {
                // get stage record
                GameStageRecord stageRecord = GetStageRecord(stageIndex);
                // If stageIndex was never started, GetStageRecord returns a detached stage and
                // this end time is not kept.
                stageRecord.end_time = endTime;
            }
        }
        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
        {
            if (record != null)
            {
                // get question record
                GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
                // Both the stage and the question must have been started earlier, or the end time
                // goes to a detached object.
                questionRecord.end_time = endTime;
            }
        }

        public void SaveEndGameTime(float gameTime, float playTime)
        {
            if (record != null)
            {
                // play_time is stored as the caller gives it; it is not computed from the start
                // and end values.
                record.end_datetime = TimeTool.CurrentTime;
                record.end_time = gameTime;
                record.play_time = playTime;
            }
        }

        /// <summary>
        /// Saves the end game result.
        /// </summary>
        /// <param name="star">Star.</param>
        /// <param name="active">Active.</param>
        /// <param name="endLevel">End level.</param>
        public void SaveEndGameResult(int? star, bool active, int? endLevel = null)
        {
            if (record != null)
            {
                // Ensures marks holds a number, 0 if SaveGameMarks never set it; star and
                // end_level may stay null.
                if(record.marks == null)
                {
                    record.marks = 0;
                }
                record.star = star;
                record.active = active;
                record.end_level = endLevel;
            }
        }

        public void SaveStats(List<GameStatisticRecord> _stats)
        {
            // Unlike the other savers, this method does not check record, so CreateRecord must
            // have run. The caller's list reference is stored as is.
            record.stats = _stats;
            string stat = string.Empty;
            for (int i = 0; i < record.stats.Count; i++)
            {
                if(i < _stats.Count)
                {
                    stat += " " + record.stats[i].type + ":" + _stats[i].value;
                }
            }
        }

        /// <summary>
        /// Save totalMarks
        /// </summary>
        /// <param name="totalMarks"></param>
        public void SaveGameMarks(int totalMarks)
        {
            if (record != null)
            {
                // Overwrites the session total; nothing is summed here.
                record.marks = totalMarks;
            }
        }
        /// <summary>
        /// Save stage marks data
        /// </summary>
        /// <param name="marks"></param>
        /// <param name="totalMarks"></param>
        /// <param name="marksLimit"></param>
        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                // marks is the stage's own score, totalMarks the running total and marksLimit the
                // ceiling; all three are written to the matching stage as given.
                GameStageRecord stageRecord = GetStageRecord(stageIndex);
                stageRecord.marks = marks;
                stageRecord.marks_cumulative = totalMarks;
                stageRecord.marks_limit = marksLimit;
            }
        }
        /// <summary>
        /// Save question marks data
        /// </summary>
        /// <param name="marks"></param>
        /// <param name="totalMarks"></param>
        /// <param name="marksLimit"></param>
        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                // Same three values as for stages, written to the matching question; an unstarted
                // question receives them on a detached copy.
                GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
                questionRecord.marks = marks;
                questionRecord.marks_cumulative = totalMarks;
                questionRecord.marks_limit = marksLimit;
            }
        }

        public void SaveClick(int stageIndex, int questionIndex, float respTime, float reactTime, string element, bool? isCorrect, UnityEngine.Vector3 startWorldPos)
        {
            if (record != null) 
            {
                // Each call appends a new entry, so several clicks on one question produce several
                // input records in call order.
                GameInputRecord inputRecord = new GameInputRecord();
                // Save basic data input value
                inputRecord.stage_index = stageIndex;
                inputRecord.question_index = questionIndex;
                inputRecord.response_time = respTime;
                inputRecord.reaction_time = reactTime;
                // action holds the enum name as text, the same string GetInputRecord filters on.
                inputRecord.action = InputActions.click.ToString();
                inputRecord.element = element;
                inputRecord.is_correct = isCorrect;
                UnityEngine.Vector3 vertPos = startWorldPos;
                // A single touch sample: t is the response time, and p keeps only x and y of the
                // world position, dropping z.
                TouchRecord newTouch = new ELLEVO.TouchRecord()
                {
                    t = respTime,
                    p = new ELLEVO.Vector2(vertPos.x, vertPos.y)
                };
                inputRecord.action_detail = new List<TouchRecord>();
                inputRecord.action_detail.Add(newTouch);
                
                record.inputRecords.Add(inputRecord);
            }
        }

        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, UnityEngine.Vector2 worldPos)
        {
            Debug.Log("SaveAssortedInput: , _input = " + _input);

        }
        private GameInputRecord GetInputRecord(int? stageIndex, int? questionIndex)
        {
            if(record != null)
            {
                GameInputRecord inputRecord = new GameInputRecord();
                // Finds the first click entry for this stage and question. Nullable indices
                // compare equal when both are null.
                int findResultIndex = record.inputRecords.FindIndex(x => x.stage_index == stageIndex && x.question_index == questionIndex && x.action == InputActions.click.ToString());
                // exit
                if(findResultIndex != -1)
                {
                    inputRecord = record.inputRecords[findResultIndex];
                }
                // not found
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    GameInputRecord tempRecord = new GameInputRecord();
                    tempRecord.stage_index = stageIndex;
                    tempRecord.question_index = questionIndex;
                    tempRecord.action = InputActions.click.ToString();
                    inputRecord = tempRecord;
                }
                return inputRecord;
            }
            return null;
        }

        private GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex)
        {
            if(record != null)
            {
                // Three-step lookup: stage, then question, then detail. Each miss falls back to a
                // new detached object, as in GetQuestionRecord.
                GameStageRecord stageRecord = new GameStageRecord();
                GameQuestionRecord questionRecord = new GameQuestionRecord();
                GameQuestionDetailRecord detailRecord = new GameQuestionDetailRecord();
                // Get stage Data
                int findResultIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if(findResultIndex!= -1)
                {
                    stageRecord = record.stageRecords[findResultIndex];
                }
                // not exit
                else
                {    
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    GameStageRecord tempstage = new GameStageRecord();
                    tempstage.stage_index = stageIndex;
                    stageRecord = tempstage;
                }

                // Get question data
                findResultIndex = stageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if(findResultIndex!= -1)
                {
                    questionRecord = stageRecord.questionRecords[findResultIndex];
                }
                // not found
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    GameQuestionRecord tempQuestion = new GameQuestionRecord();
                    tempQuestion.stage_index = stageIndex;
                    tempQuestion.question_index = questionIndex;
                    questionRecord = tempQuestion;
                }

                // Get question detail record
                findResultIndex = questionRecord.questionDetailRecords.FindIndex(x => x.question_index== questionIndex);
                // Details are matched by question_index alone, so when a question holds several
                // details this returns the first one. For example, after two
                // SaveQuestionDetailRecords calls for question 4, the later save methods update
                // only the first detail.
                if(findResultIndex != -1)
                {
                    detailRecord = questionRecord.questionDetailRecords[findResultIndex];
                }
                // not found
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    GameQuestionDetailRecord tempDetail = new GameQuestionDetailRecord();
                    tempDetail.stage_index = stageIndex;
                    tempDetail.question_index = questionIndex;
                    detailRecord = tempDetail;
                }
                return detailRecord;
            }
            return null;
        }  
 	    public void SaveQuestionDetailRecords(int _stageIndex, int _questionIndex, LiftAttrRecord liftAttr)
        {
            if(record != null)
            {
                GameQuestionRecord questionRecord = GetQuestionRecord(_stageIndex, _questionIndex);
                // Appends rather than replaces, so each call adds a detail. player_ans, is_correct
                // and the marks stay null here; SaveQuestionDetailRemainData and
                // SaveQuestionDetailMarks fill them later.
                GameQuestionDetailRecord detailRecord = new GameQuestionDetailRecord();
                detailRecord.stage_index = _stageIndex;
                detailRecord.question_index = _questionIndex;
                detailRecord.lift_attr = liftAttr;
                questionRecord.questionDetailRecords.Add(detailRecord);
            }
        }
        public void SaveEndQuestionRemainData(int stageIndex, int questionIndex, QuestionData qData)
        {
            if(record != null)
            {
                GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
                // Copies each QuestionData field onto the question record; qData must not be null.
                questionRecord.correct_ans = qData.correctAns;
                questionRecord.player_ans = qData.playerAns;
                questionRecord.is_correct = qData.isCorrect;
                questionRecord.floor_index = qData.floorIndex;
                questionRecord.floor_attr = qData.floorAttr;
            }
        }
        public void SaveQuestionDetailRemainData(int stageIndex, int questionIndex, string userAns, bool? isCorrect)
        {
            if(record != null)
            {
                // get question detail record- we should only have 1 question detail record per question
                GameQuestionDetailRecord detailRecord = GetQuestionDetailRecord(stageIndex, questionIndex);
                detailRecord.player_ans = userAns;
                detailRecord.is_correct = isCorrect; // update from null to actual value
            }
        }
        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit, bool? isCorrect)
        {
            if(record != null)
            {
                // Writes onto the first detail of the question, the same one
                // SaveQuestionDetailRemainData updates, so is_correct holds whichever of the two
                // calls ran last.
                GameQuestionDetailRecord detailRecord = GetQuestionDetailRecord(stageIndex, questionIndex);
                detailRecord.marks = marks;
                detailRecord.marks_cumulative = totalMarks;
                detailRecord.marks_limit = marksLimit;
                detailRecord.is_correct = isCorrect;
            }
        }

    }


    /// <summary>
    /// One input event. The constructor creates action_detail so that a new instance never has a
    /// null list.
    /// </summary>
    public class GameInputRecord : GameInputRecordBase
    {
        public GameInputRecord() : base()
        {
            action_detail = new List<TouchRecord>();
        }
        /// <summary>
        /// Nullable values let a field stay unset instead of defaulting to 0 or false.
        /// </summary>
        public float? response_time { get; set; }
        public float? reaction_time { get; set; }

        public string action { get; set; }
        public string element { get; set; }
        public bool? is_correct { get; set; }
        public List<TouchRecord> action_detail { get; set; }

    }

    /// <summary>
    /// Per-question detail, filled in three passes: lift_attr at creation, then the answer and
    /// correctness, then the marks.
    /// </summary>
    public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
    {
        public int? marks {get;set;}
        public int? marks_cumulative {get;set;}
        public int? marks_limit {get;set;}
        public bool? is_correct {get;set;}
        public LiftAttrRecord lift_attr {get;set;}
        public string player_ans {get;set;}

    }
    /// <summary>
    /// Question result. The constructor creates an empty detail list so that lookups and Add calls
    /// on a new instance do not meet null. The result values here are public fields, unlike the
    /// property-based classes around it.
    /// </summary>
    public class GameQuestionRecord : GameQuestionRecordBase
    {
        public int? floor_index;
        public FloorAttrRecord floor_attr;
        public string correct_ans;
        public string player_ans;
        public bool? is_correct;

        public GameQuestionRecord() : base()
        {
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }

        public List<GameQuestionDetailRecord> questionDetailRecords {get;set;}
    }

    /// <summary>
    /// Root of the session tree; both lists start empty.
    /// </summary>
    public class GameRecord : TrainingGameRecord
    {
        public GameRecord() : base()
        {
            stageRecords = new List<GameStageRecord>();
            inputRecords = new List<GameInputRecord>();
        }
        public List<GameStageRecord> stageRecords {get;set;}
        public List<GameInputRecord> inputRecords {get;set;}
    }

    /// <summary>
    /// Stage node. Its questionRecords list starts empty and is carried over when
    /// SetStartStageRecord replaces the stage.
    /// </summary>
    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord() : base()
        {
            questionRecords = new List<GameQuestionRecord>();
        }

        public List<GameQuestionRecord> questionRecords {get;set;}
    }

    /// <summary>
    /// Carrier for a question's final answer data, copied field by field by
    /// SaveEndQuestionRemainData.
    /// </summary>
    public class QuestionData
    {
        public int? floorIndex;
        public bool? isCorrect;
        public string correctAns;
        public string playerAns;
        public FloorAttrRecord floorAttr;
    }
}
