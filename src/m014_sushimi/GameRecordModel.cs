/*
 * Collects one play session's analytics into a GameRecord tree held by a single model component.
 * The record owns a flat list of input records and a list of stage records; each stage owns
 * question records, and each question owns per-sushi detail records. CreateRecord has to run
 * first: most public methods do nothing while record is null, and SaveStats reads it directly. The
 * start methods add or replace entries, and lookup helpers find entries by stage, question or
 * sushi index. The end, marks and result methods then write into whatever entry a lookup returns,
 * and the serializable classes at the end define the saved shape.
 */
using System;
using System.Collections.Generic;
using ELLEVO;
using UnityEngine;
using UnityEngine.UI;

namespace m014_sushimi
{
    #region Model
    /// <summary>
    /// Component acting as the scene's record model; the instance reference it assigns comes from
    /// the base class.
    /// </summary>
    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        #region Field
        #endregion

        #region Constructor
        public GameRecordModel(){}
        #endregion
        #region Properties

        /// <summary>
        /// The whole session's data: null until CreateRecord runs, and replaced wholesale by every
        /// later CreateRecord call.
        /// </summary>
        public GameRecord record { get; set; }
        #endregion

        #region UnityMethods
        /// <summary>
        /// Awake, Start and OnLevelWasLoaded all point instance at this component, so it is set as
        /// early as Awake and set again after each scene load; if several copies exist, whichever
        /// assigned last is the one instance refers to.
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
        #endregion

        #region Method

        /// <summary>
        /// Adds a stage entry keyed by stage_index, or replaces the existing one with the same key.
        /// </summary>
        void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
            if (index == -1)
            {
                record.stageRecords.Add(stageRec);
            }
            else
            {
                UnityEngine.Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                // On replace, the new entry takes over the old entry's question list, so
                // restarting stage 2 resets its times and marks but keeps the questions already
                // logged under it.
                stageRec.questionRecords = record.stageRecords[index].questionRecords;
                record.stageRecords[index] = stageRec;
            }
        }

        /// <summary>
        /// Adds or replaces a question under the stage found by GetStageRecord; on replace, the
        /// detail list carries over in the same way as questions do for stages.
        /// </summary>
        void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            // If the stage is not stored yet, GetStageRecord returns a new stage that no list
            // holds, and the question added below is not reachable from record.
            GameStageRecord stageRec = GetStageRecord(stageIndex);
            List<GameQuestionRecord> qrecs =  stageRec.questionRecords;

            int index = qrecs.FindIndex(x => x.question_index == questionIndex);
            if (index == -1)
            {
                qrecs.Add(qRec);
            }
            else
            {
                UnityEngine.Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords = qrecs[index].questionDetailRecords;
                qrecs[index] = qRec;
            }

        }

        /// <summary>
        /// Returns the stored stage whose stage_index matches, so callers change the live entry in
        /// place. When none matches, it logs a warning and returns a fresh GameStageRecord that is
        /// not added to stageRecords, so writes to it are not kept in record. It returns null only
        /// when no record exists.
        /// </summary>
        GameStageRecord GetStageRecord(int stageIndex)
        {
            if(record != null)
            {
                GameStageRecord stageRecord;
                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (index != -1)
                {
                    stageRecord = record.stageRecords[index];
                }
                else
                {
                    UnityEngine.Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord() { stage_index = stageIndex };
                }
                return stageRecord;
            }
            return null;
        }

        /// <summary>
        /// Looks up the stage and then the question inside it, with the same unstored-fallback rule
        /// at each level. For example, if stage 1 exists but has no question 3, the result is a new
        /// question tagged stage 1, question 3 that no list holds.
        /// </summary>
        GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRecord = new GameStageRecord();
                GameQuestionRecord qRecord = new GameQuestionRecord();
                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (index != -1)
                {
                    stageRecord = record.stageRecords[index];
                }
                else
                {
                    UnityEngine.Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord() { stage_index = stageIndex };
                }

                index = stageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (index != -1)
                {
                    qRecord = stageRecord.questionRecords[index];
                }
                else
                {
                    UnityEngine.Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    qRecord = new GameQuestionRecord() { stage_index = stageIndex, question_index = questionIndex };
                }
                
                return qRecord;
            }
            return null;
        }
        #endregion
        
        #region Desc: Create Record
        /// <summary>
        /// Starts a new session record and drops any previous one together with its stages and
        /// inputs; startLevel may be null.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            GameRecord gr = new GameRecord();
            gr.scope = _scope;
            gr.t_id = _tId;
            gr.t_name = _tName;
            // isTraining is true only when GameGM's current engine is the training engine.
            gr.isTraining = GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false;
            gr.start_level = startLevel;
            // Marks start at 0, so the record has a number even if no total is saved later.
            gr.marks = 0;
            record = gr;
        }

        /// <summary>
        /// Stamps both the wall-clock start from TimeTool and the in-game clock value passed by the
        /// caller.
        /// </summary>
        public void SaveStartGameTime(float gameTime)
        {
            if(record != null)
            {
                record.start_datetime = TimeTool.CurrentTime;
                record.start_time = gameTime;
            }
        }
        #endregion

        #region Desc; Analytic
        /// <summary>
        /// Opens a stage. end_time stays null until CreateEndStageRecord runs, and the three marks
        /// fields stay 0 until SaveStageMarks overwrites them.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime)
        {
            if(record != null)
            {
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
        /// Opens a question. The stage should already have been opened with CreateStartStageData,
        /// because otherwise the question is attached to an unstored stage from GetStageRecord.
        /// </summary>
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = new GameQuestionRecord();
                qRec.stage_index = stageIndex;
                qRec.question_index = questionIndex;
                qRec.start_time = startTime;
                qRec.end_time = null;
                SetStartQuestionRecord(stageIndex, questionIndex, qRec);
            }
        }

        /// <summary>
        /// Closes a stage by writing endTime into the stored entry; for a stage that was never
        /// opened, only a warning is logged and the time is not kept.
        /// </summary>
        public void CreateEndStageRecord(int stageIndex, float endTime)
        {
            if (record != null)
            {
                GameStageRecord stageRecord = GetStageRecord(stageIndex);
                stageRecord.end_time = endTime;
            }
        }

        /// <summary>
        /// Closes a question in the same way, through GetQuestionRecord's stage-then-question
        /// lookup.
        /// </summary>
        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
        {
            if (record != null)
            {
                GameQuestionRecord qRecord = GetQuestionRecord(stageIndex, questionIndex);
                qRecord.end_time = endTime;
            }
        }

        /// <summary>
        /// Records the wall-clock end, the game clock at the end and the caller's play time, which
        /// this method stores as given rather than deriving.
        /// </summary>
        public void SaveEndGameTime(float gameTime, float playTime)
        {
            if (record != null)
            {
                record.end_datetime = TimeTool.CurrentTime;
                record.end_time = gameTime;
                record.play_time = playTime;
            }
        }

        /// <summary>
        /// star and endLevel are nullable and stored as given, null included; active records
        /// whether the player survived.
        /// </summary>
        public void SaveEndGameResult(int? star, bool active, int? endLevel = null)
        {
            if (record != null)
            {
                // marks becomes 0 only when nothing set it, so a total already written by
                // SaveGameMarks is kept.
                if (record.marks == null)
                {
                    record.marks = 0;
                }

                //Record the number of stars, survival status, next question level
                record.star = star;
                record.active = active;
                record.end_level = endLevel;
            }
        }

        /// <summary>
        /// Stores the caller's list itself as the stats. Unlike the other savers, it has no null
        /// check, so record must exist.
        /// </summary>
        public void SaveStats(List<GameStatisticRecord> _stats)
        {
            record.stats = _stats;
            string s = string.Empty;
            for(int i = 0; i < record.stats.Count; i++)
            {
                if (i < _stats.Count)
                {
                    s += " " + record.stats[i].type + ":" + _stats[i].value;
                }
            }
        }

        /// <summary>
        /// Overwrites the session total with the caller's figure.
        /// </summary>
        public void SaveGameMarks(int totalMarks)
        {
            if(record != null)
            {
                record.marks = totalMarks;
            }
        }

        /// <summary>
        /// Writes this stage's own marks, the running total up to it and its ceiling into the stage
        /// entry returned by GetStageRecord.
        /// </summary>
        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameStageRecord stageRec = GetStageRecord(stageIndex);
                stageRec.marks = marks;
                stageRec.marks_cumulative = totalMarks;
                stageRec.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Same three marks fields as for stages, written to the question entry returned by
        /// GetQuestionRecord.
        /// </summary>
        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameQuestionRecord qRecord = GetQuestionRecord(stageIndex, questionIndex);
                qRecord.marks = marks;
                qRecord.marks_cumulative = totalMarks;
                qRecord.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Appends one click input per call, so repeated clicks on the same sushi make separate
        /// entries. element holds the sushi id as text, and action holds the click enum name.
        /// </summary>
        public void SaveClick(int stageIndex, int questionIndex, bool? isCorrect, float startTime, float reactTime, int sushiId, UnityEngine.Vector3 inGamePos)
        {
            if(record != null)
            {
                GameInputRecord inputRec = new GameInputRecord();
                inputRec.response_time = startTime;
                inputRec.reaction_time = reactTime;
                inputRec.stage_index = stageIndex;
                inputRec.question_index = questionIndex;
                inputRec.is_correct = isCorrect;
                inputRec.action = InputActions.click.ToString();
                inputRec.element = sushiId.ToString();

                // ScreenToWorldPoint takes inGamePos.z as the distance from the main camera; only
                // x and y of the result are kept in the touch sample.
                UnityEngine.Vector3 worldPos = Camera.main.ScreenToWorldPoint(inGamePos);//ScreenToWorldPoint
                TouchRecord r;
                r = new TouchRecord();
                // The sample time reuses startTime, the same value stored as response_time.
                r.t = startTime;
                r.p = new ELLEVO.Vector2(worldPos.x, worldPos.y);
                inputRec.action_detail = new List<TouchRecord>();
                inputRec.action_detail.Add(r);
                record.inputRecords.Add(inputRec);
            }
        }

        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, UnityEngine.Vector2 worldPos)
        {
            UnityEngine.Debug.Log("SaveAssortedInput: , _input = " + _input);
        }

        /// <summary>
        /// Matches on element text and stage and returns the first match. Because clicks are
        /// appended, two clicks on sushi 5 in stage 1 resolve to the earlier one. When nothing
        /// matches, it logs a warning and returns a new input record that is not stored.
        /// </summary>
        GameInputRecord GetInputRecord(int? stageIndex, int? sushiIndex)
        {
            if (record != null)
            {
                GameInputRecord inputRecord = new GameInputRecord();
                int index = record.inputRecords.FindIndex(x => x.element == sushiIndex.ToString() && x.stage_index == stageIndex);
                if (index != -1)
                {
                    inputRecord = record.inputRecords[index];
                }
                else
                {
                    UnityEngine.Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    inputRecord = new GameInputRecord() { element = sushiIndex.ToString() };
                }
                return inputRecord;
            }
            return null;
        }

        /// <summary>
        /// Goes down from stage to question to detail. Within the found question, a detail matches
        /// on question_index and on element_index compared as text with sushiIndex. Each missing
        /// level logs a warning and falls back to a new unstored object carrying the requested
        /// indexes.
        /// </summary>
        GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex, int? sushiIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRecord = new GameStageRecord();
                GameQuestionRecord qRecord = new GameQuestionRecord();
                GameQuestionDetailRecord qdRecord = new GameQuestionDetailRecord();
                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (index != -1)
                {
                    stageRecord = record.stageRecords[index];
                }
                else
                {
                    UnityEngine.Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord() { stage_index = stageIndex };
                }

                index = stageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (index != -1)
                {
                    qRecord = stageRecord.questionRecords[index];
                }
                else
                {
                    UnityEngine.Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    qRecord = new GameQuestionRecord() { stage_index = stageIndex, question_index = questionIndex };
                }

                index = qRecord.questionDetailRecords.FindIndex(x => x.question_index == questionIndex && x.element_index == sushiIndex.ToString());
                if (index != -1)
                {
                    qdRecord = qRecord.questionDetailRecords[index];
                }
                else
                {
                    UnityEngine.Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    qdRecord = new GameQuestionDetailRecord() { stage_index = stageIndex, question_index = questionIndex, element_index = sushiIndex.ToString() };
                }
                
                return qdRecord;
            }
            return null;
        }

        /// <summary>
        /// Writes marks onto the detail entry for this sushi as GetQuestionDetailRecord resolves
        /// it; the first matching detail wins if several share the element.
        /// </summary>
        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, int? sushiId, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameQuestionDetailRecord qdRecord = GetQuestionDetailRecord(stageIndex, questionIndex, sushiId);
                qdRecord.marks = marks;
                qdRecord.marks_cumulative = totalMarks;
                qdRecord.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Marks the first input record for this sushi in this stage, the one GetInputRecord picks.
        /// </summary>
        public void SaveInputMarks(int stageIndex, int? sushiId, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameInputRecord iRecord = GetInputRecord(stageIndex, sushiId);
                iRecord.marks = marks;
                iRecord.marks_cumulative = totalMarks;
                iRecord.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Adds a new detail entry on every call, without checking for one with the same element.
        /// </summary>
        public void SaveSushiDetails(bool _isAnswer, int _stageIndex, int _questionIndex, int _elementIndex, SushiAttrRecord _attr)
        {
            if (record != null)
            {
                GameQuestionDetailRecord qdRecord = new GameQuestionDetailRecord();
                // start_time comes from GameGM's scaled game clock, not from a caller value.
                qdRecord.start_time = GameGM.instance.GetScaledGameTime();
                qdRecord.stage_index = _stageIndex;
                qdRecord.question_index = _questionIndex;
                qdRecord.element_index = _elementIndex.ToString();
                qdRecord.sushi_attr = _attr;
                // belt_index is copied out of the attributes so it is also stored at the detail's
                // top level.
                qdRecord.belt_index = _attr.belt_index;
                qdRecord.is_answer = _isAnswer;
                // This line indexes the lists by position, unlike the lookups that match on index
                // fields. Stage 0, question 2 means the third question list of the first stored
                // stage, so stages and questions must have been opened in order from 0; a position
                // past the end throws ArgumentOutOfRangeException.
                record.stageRecords[_stageIndex].questionRecords[_questionIndex].questionDetailRecords.Add(qdRecord);
            }
        }

        /// <summary>
        /// Stamps the detail's end time from the scaled game clock and stores whether the result
        /// was correct; if several details share the element, the first one added is updated.
        /// </summary>
        public void SaveSushiDisappear(int stageIndex, int questionIndex, int sushiId, bool? isCorrect)
        {
            if (record != null)
            {
                GameQuestionDetailRecord qRecord = GetQuestionDetailRecord(stageIndex, questionIndex, sushiId);
                qRecord.end_time = GameGM.instance.GetScaledGameTime();
                qRecord.is_correct = isCorrect;
            }
        }

        /// <summary>
        /// Stores the question's outcome, its belt count and its correct rate into the entry from
        /// GetQuestionRecord; isCorrect and correctRate may be null.
        /// </summary>
        public void SaveEndQuestionRecordRemainData(int stageIndex, int questionIndex, bool? isCorrect, int beltCount, float? correctRate)
        {
            UnityEngine.Debug.Log("Create End Question Record");
            if (record != null)
            {
                GameQuestionRecord qRecord = GetQuestionRecord(stageIndex, questionIndex);
                qRecord.is_correct = isCorrect;
                qRecord.belt_count = beltCount;
                qRecord.correct_rate = correctRate;
            }
        }
        #endregion
    }

    #endregion

    #region SaveData
    /// <summary>
    /// Attributes of one sushi. The parameterless constructor gives an empty type and null indexes,
    /// which is the default every new detail record starts with.
    /// </summary>
    [System.Serializable]
    public class SushiAttrRecord
    {
        public int? sushi_index;
        public int? belt_index;
        public string type;
        public SushiAttrRecord(int _sushiIndex, int _beltIndex, string _type)
        {
            this.type = _type;
            this.sushi_index = _sushiIndex;
            this.belt_index = _beltIndex;
        }

        public SushiAttrRecord()
        {
            this.type = string.Empty;
            this.sushi_index = null;
            this.belt_index = null;
        }
    }

    /// <summary>
    /// Both lists are created here, so the Add calls in the model need no null check.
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
    /// Creates the question list up front, so question records can be added to any new stage,
    /// including a fallback one.
    /// </summary>
    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord()
        {
            questionRecords = new List<GameQuestionRecord>();
        }
        
        //qustion level stats
        public List<GameQuestionRecord> questionRecords { get; set; }
    }

    /// <summary>
    /// Pairs a grid size with a list of detail records; the constructor creates the list empty.
    /// </summary>
    public class QuestionData
    {
        public int grid_row;
        public int grid_column;
        public List<GameQuestionDetailRecord> detail_datas;
        public QuestionData()
        {
            detail_datas = new List<GameQuestionDetailRecord>();

        }
    }

    /// <summary>
    /// The detail list exists from construction; belt_count, is_correct and correct_rate stay null
    /// until SaveEndQuestionRecordRemainData writes them.
    /// </summary>
    public class GameQuestionRecord : GameQuestionRecordBase
    {
        public GameQuestionRecord()
        {
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }
        public int? belt_count { get; set; }

        public bool? is_correct { get; set; }
        
        public float? correct_rate { get; set; }

        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
    }

    /// <summary>
    /// Gives every field an explicit start value, including stage_index and question_index from the
    /// base: the indexes start at 0, and the nullable fields start as null, meaning not yet
    /// recorded.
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
            sushi_attr = new SushiAttrRecord();
            is_correct = null;
            is_answer = null;
            belt_index = null;
            marks = null;
            marks_limit = null;
            marks_cumulative = null;
        }
        public int? marks { get; set; }
        public int? marks_limit { get; set; }
        public int? marks_cumulative { get; set; }
        public string element_index { get; set; }
        public float? start_time { get; set; }
        public float? end_time { get; set; }
        public SushiAttrRecord sushi_attr { get; set; }
        public bool? is_answer { get; set; }
        public bool? is_correct { get; set; }
        public int? belt_index { get; set; }
    }

    /// <summary>
    /// action_detail starts as an empty list, although SaveClick assigns a new list of its own
    /// anyway.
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
        public int? marks { get; set; }
        public int? marks_cumulative { get; set; }
        public int? marks_limit { get; set; }
        public List<TouchRecord> action_detail { get; set; }
    }

    #endregion
}
