/*
 * Builds an in-memory record of one play session as a tree. A GameRecord holds stage records, each
 * stage holds question records, and each question holds detail records keyed by element id. A flat
 * list of input records is indexed by position. CreateRecord must be called first, and the guarded
 * methods do nothing while record is null. The Create*Start* methods insert a new node or replace
 * one with the same key. End and Save* methods find the node through the Get* helpers and change
 * it in place. When a lookup misses, the helper returns a new record that is not linked into the
 * tree, so those writes are not kept in record.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace m015_correctcolor
{
    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        /// <summary>
        /// Holds the session tree. It is null until CreateRecord runs and is replaced on every
        /// later call.
        /// </summary>
        public GameRecord record { get; set; }

        /// <summary>
        /// Awake, Start and OnLevelWasLoaded each point the shared static instance at this
        /// component, so whichever of them runs last decides the instance.
        /// </summary>
        private void Start()
        {
            GameRecordModelBase<GameRecordModel>.instance = this;
        }

        private void OnLevelWasLoaded(int level)
        {
            GameRecordModelBase<GameRecordModel>.instance = this;
        }

        private void Awake()
        {
            GameRecordModelBase<GameRecordModel>.instance = this;
        }

        private void OnDestroy()
        {

        }


        /// <summary>
        /// Matches on stage_index. A new stage is appended. An existing one is replaced, but it
        /// first takes over the old questionRecords list. For example, if stage 2 already has 3
        /// questions, a restarted stage 2 keeps those 3 and gets new times and zeroed marks.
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
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                stageRec.questionRecords = record.stageRecords[index].questionRecords;
                record.stageRecords[index] = stageRec;
            }
        }

        /// <summary>
        /// Reaches the stage through GetStageRecord. If that stage was never started, the question
        /// goes into a detached stage and is not kept in record. Callers must ensure record is
        /// non-null, because a null stage makes the next line throw.
        /// </summary>
        void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            GameStageRecord sRec = GetStageRecord(stageIndex);
            List<GameQuestionRecord> qRecs = sRec.questionRecords;
            int index = qRecs.FindIndex(x => x.question_index == questionIndex);
            if (index == -1)
            {
                qRecs.Add(qRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                // Keeps the detail records already logged for this question when its start data is
                // replaced.
                qRec.questionDetailRecords = qRecs[index].questionDetailRecords;
                qRecs[index] = qRec;
            }
        }

        /// <summary>
        /// When the stage is found, it returns the live entry, so field writes by the caller update
        /// record. Otherwise it logs a warning and returns a new detached stage carrying only
        /// stageIndex.
        /// </summary>
        GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRecord;
                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (index != -1)
                {
                    stageRecord = record.stageRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord();
                    stageRecord.stage_index = stageIndex;
                }

                return stageRecord;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A two-level lookup: first the stage, then the question within it. If the stage is
        /// missing, the question search runs over the empty list of a new stage, so the result is a
        /// detached question as well.
        /// </summary>
        GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                // These initial objects are always overwritten by one of the branches below.
                GameStageRecord stageRecord = new GameStageRecord();
                GameQuestionRecord qRecord = new GameQuestionRecord();

                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (index != -1)
                {
                    stageRecord = record.stageRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord();
                    stageRecord.stage_index = stageIndex;
                }

                index = stageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (index != -1)
                {
                    qRecord = stageRecord.questionRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    qRecord = new GameQuestionRecord();
                    qRecord.stage_index = stageIndex;
                    qRecord.question_index = questionIndex;
                }

                return qRecord;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The local variable hides the property until the last line, where the new record replaces
        /// any earlier one together with all its stages and inputs. isTraining follows GameGM's
        /// current engine, and marks start at 0.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            GameRecord record = new GameRecord();
            record.scope = _scope;
            record.t_id = _tId;
            record.t_name = _tName;
            if (GameGMBase<GameGM>.instance.currentGameEngine == GameController.GameEngine.training)
                record.isTraining = true;
            else
                record.isTraining = false;
            record.start_level = startLevel;
            record.marks = 0;

            this.record = record;
        }
        /// <summary>
        /// Stores the wall-clock time from TimeTool alongside the in-game time supplied by the
        /// caller.
        /// </summary>
        public void SaveStartGameTime(float gameTime)
        {
            if (record != null)
            {
                record.start_datetime = TimeTool.CurrentTime;
                record.start_time = gameTime;
            }
        }

        /// <summary>
        /// Starts a stage with no end time and all marks at 0. CreateEndStageRecord and
        /// SaveStageMarks fill these in later through GetStageRecord.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime)
        {
            if (record != null)
            {
                GameStageRecord stageRecord = new GameStageRecord();
                stageRecord.stage_index = stageIndex;
                stageRecord.start_time = startTime;
                stageRecord.end_time = null;
                stageRecord.marks = 0;
                stageRecord.marks_cumulative = 0;
                stageRecord.marks_limit = 0;

                SetStartStageRecord(stageIndex, stageRecord);
            }
        }
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime)
        {
            if (record != null)
            {
                GameQuestionRecord questionRecord = new GameQuestionRecord();
                questionRecord.stage_index = stageIndex;
                questionRecord.question_index = questionIndex;
                questionRecord.start_time = startTime;
                questionRecord.end_time = null;

                SetStartQuestionRecord(stageIndex, questionIndex, questionRecord);
            }
        }
        /// <summary>
        /// Only takes effect if the stage was started with CreateStartStageData. Otherwise the end
        /// time goes to a detached stage.
        /// </summary>
        public void CreateEndStageRecord(int stageIndex, float endTime)
        {
            if (record != null)
            {
                GameStageRecord stageRecord = GetStageRecord(stageIndex);
                stageRecord.end_time = endTime;
            }
        }
        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
        {
            if (record != null)
            {
                GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
                questionRecord.end_time = endTime;
            }
        }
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
        /// Marks are set to 0 only when they are still null, so a total saved earlier by
        /// SaveGameMarks is kept.
        /// </summary>
        public void SaveEndGameResult(int? star, bool active, int? endLevel = null)
        {
            if (record != null)
            {
                if (record.marks == null)
                    record.marks = 0;
                record.star = star;
                record.active = active;
                record.end_level = endLevel;
            }
        }
        /// <summary>
        /// Dereferences record without a null check, so call it only after CreateRecord. It keeps a
        /// reference to the caller's list, not a copy.
        /// </summary>
        public void SaveStats(List<GameStatisticRecord> _stats)
        {
            record.stats = _stats;

            string stats = string.Empty;
            for (int i = 0; i < record.stats.Count; i++)
            {
                if (i < _stats.Count)
                    stats = stats + " " + record.stats[i].type + ":" + _stats[i].value;
            }
        }

        public void SaveGameMarks(int totalMarks)
        {
            if (record != null)
            {
                record.marks = totalMarks;
            }
        }
        /// <summary>
        /// Stores this stage's marks, the running total up to it and the stage's limit. The stage
        /// must already exist for the values to be kept.
        /// </summary>
        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameStageRecord stageRecord = GetStageRecord(stageIndex);
                stageRecord.marks = marks;
                stageRecord.marks_cumulative = totalMarks;
                stageRecord.marks_limit = marksLimit;
            }
        }
        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
                questionRecord.marks = marks;
                questionRecord.marks_cumulative = totalMarks;
                questionRecord.marks_limit = marksLimit;
            }
        }
        /// <summary>
        /// Only logs the input. The record is not touched.
        /// </summary>
        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, Vector2 worldPos)
        {

            Debug.Log("SaveAssortedInput: , _input = " + _input);
        }

        /// <summary>
        /// The correctPos list is stored by reference, so later changes the caller makes to that
        /// list also show in the record.
        /// </summary>
        public void SaveStartQuestionInfo(int stageIndex, int questionIndex, int inGameLevel, int correctColorIndex, int correctCount, List<int> correctPos)
        {
            if (record != null)
            {
                GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
                questionRecord.level = inGameLevel;
                questionRecord.correct_color_index = correctColorIndex;
                questionRecord.correct_count = correctCount;
                questionRecord.correct_ans = correctPos;
            }
        }
        public void SaveEndQuestionInfo(int stageIndex, int questionIndex, bool isCorrect, List<int> playerAns)
        {
            if (record != null)
            {
                GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
                questionRecord.is_correct = isCorrect;
                questionRecord.player_ans = playerAns;
            }
        }



        /// <summary>
        /// Matches on element_index within a single question's detail list. A match is replaced
        /// outright, and nothing from the old entry is carried over.
        /// </summary>
        void SetStartQuestionDetailRecord(int stageIndex, int questionIndex, string elementIndex, GameQuestionDetailRecord dRec)
        {
            GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
            List<GameQuestionDetailRecord> dRecs = qRec.questionDetailRecords;
            List<GameQuestionDetailRecord> tmpRecs = dRecs.FindAll(x => x.stage_index == stageIndex && x.question_index == questionIndex);
            int index = dRecs.FindIndex(x => x.element_index == elementIndex);
            if (index == -1)
            {
                dRecs.Add(dRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                dRecs[index] = dRec;
            }
        }

        /// <summary>
        /// A three-level lookup: stage, question, then element id. A miss at any level yields a new
        /// detached detail record with the given keys, so writes to it are not kept.
        /// </summary>
        GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex, string elementID)
        {
            if (record != null)
            {
                GameStageRecord stageRecord = new GameStageRecord();
                GameQuestionRecord qRecord = new GameQuestionRecord();
                GameQuestionDetailRecord dRecord = new GameQuestionDetailRecord();

                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (index != -1)
                {
                    stageRecord = record.stageRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord();
                    stageRecord.stage_index = stageIndex;
                }

                index = stageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (index != -1)
                {
                    qRecord = stageRecord.questionRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    qRecord = new GameQuestionRecord();
                    qRecord.stage_index = stageIndex;
                    qRecord.question_index = questionIndex;
                }

                index = qRecord.questionDetailRecords.FindIndex(x => x.element_index == elementID);
                if (index != -1)
                {
                    dRecord = qRecord.questionDetailRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    dRecord = new GameQuestionDetailRecord();
                    dRecord.stage_index = stageIndex;
                    dRecord.question_index = questionIndex;
                    dRecord.element_index = elementID;
                }

                return dRecord;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Records when an element appears and its bulb attributes. End time and correctness are
        /// filled in later by CreateEndQuestionDetailData.
        /// </summary>
        public void CreateStartQuestionDetailData(int stageIndex, int questionIndex, string elementID, float startTime, BulbAttrRecord attr)
        {
            if (record != null)
            {
                GameQuestionDetailRecord questionDetailRecord = new GameQuestionDetailRecord();
                questionDetailRecord.stage_index = stageIndex;
                questionDetailRecord.question_index = questionIndex;
                questionDetailRecord.start_time = startTime;
                questionDetailRecord.end_time = null;
                questionDetailRecord.element_index = elementID;
                questionDetailRecord.bulb_attr = attr;

                SetStartQuestionDetailRecord(stageIndex, questionIndex, elementID, questionDetailRecord);
            }
        }

        /// <summary>
        /// isCorrect is nullable, so an element can be closed without a verdict.
        /// </summary>
        public void CreateEndQuestionDetailData(int stageIndex, int questionIndex, string elementID, float endTime, bool? isCorrect)
        {
            if (record != null)
            {
                GameQuestionDetailRecord questionDetailRecord = GetQuestionDetailRecord(stageIndex, questionIndex, elementID);
                questionDetailRecord.end_time = endTime;
                questionDetailRecord.is_correct = isCorrect;
            }
        }

        /// <summary>
        /// Logs one click, with a single touch entry holding the time and position converted to
        /// ELLEVO.Vector2. It returns the new entry's index in inputRecords, or -1 when no record
        /// exists. Callers pass that index to SaveInputMarks.
        /// </summary>
        public int CreateInputRecord(int stageIndex, int questionIndex, float response, float reaction, string elementID, float actTime, Vector2 actPos)
        {
            if (record != null)
            {
                GameInputRecord inputRecord = new GameInputRecord();
                inputRecord.stage_index = stageIndex;
                inputRecord.question_index = questionIndex;
                inputRecord.response_time = response;
                inputRecord.reaction_time = reaction;
                inputRecord.action = "click";
                inputRecord.element = elementID;
                ELLEVO.TouchRecord touchRecord = new ELLEVO.TouchRecord();
                touchRecord.t = actTime;
                touchRecord.p = new ELLEVO.Vector2(actPos.x, actPos.y);
                inputRecord.action_detail.Add(touchRecord);

                record.inputRecords.Add(inputRecord);
                return record.inputRecords.IndexOf(inputRecord);
            }
            return -1;
        }
        /// <summary>
        /// Indexes the list directly, so an id outside the range (including the -1 returned by
        /// CreateInputRecord) throws ArgumentOutOfRangeException. The allocation on the first line
        /// is overwritten immediately.
        /// </summary>
        GameInputRecord GetInputRecord(int inputRecID)
        {
            if (record != null)
            {
                GameInputRecord inputRecord = new GameInputRecord();

                inputRecord = record.inputRecords[inputRecID];
                return inputRecord;
            }
            else
            {
                return null;
            }
        }

        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, string elementID, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameQuestionDetailRecord questionDetailRecord = GetQuestionDetailRecord(stageIndex, questionIndex, elementID);
                questionDetailRecord.marks = marks;
                questionDetailRecord.marks_cumulative = totalMarks;
                questionDetailRecord.marks_limit = marksLimit;
            }
        }
        /// <summary>
        /// recID must be an index returned by CreateInputRecord for the current record.
        /// </summary>
        public void SaveInputMarks(int recID, bool isCorrect, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameInputRecord inputRecord = GetInputRecord(recID);
                inputRecord.is_correct = isCorrect;
                inputRecord.marks = marks;
                inputRecord.marks_cumulative = totalMarks;
                inputRecord.marks_limit = marksLimit;
            }
        }
    }

    /// <summary>
    /// Nullable position and colour indices of a bulb, attached to a question detail record.
    /// </summary>
    public class BulbAttrRecord
    {
        public int? pos_index { get; set; }

        public int? color_index { get; set; }
    }

    /// <summary>
    /// action_detail is created in the constructor so that CreateInputRecord can add to it straight
    /// away.
    /// </summary>
    public class GameInputRecord : GameInputRecordBase
    {
        public float? response_time { get; set; }

        public float? reaction_time { get; set; }

        public string action { get; set; }

        public string element { get; set; }

        public bool? is_correct { get; set; }

        public int? marks { get; set; }

        public int? marks_limit { get; set; }

        public int? marks_cumulative { get; set; }

        public List<ELLEVO.TouchRecord> action_detail { get; set; }

        public GameInputRecord()
        {
            action_detail = new List<ELLEVO.TouchRecord>();
        }
    }

    public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
    {
        public GameQuestionDetailRecord()
        {

        }
        public int? marks { get; set; }

        public int? marks_limit { get; set; }

        public int? marks_cumulative { get; set; }

        public float? start_time { get; set; }

        public float? end_time { get; set; }

        public string element_index { get; set; }

        public bool? is_correct { get; set; }

        public BulbAttrRecord bulb_attr { get; set; }
    }

    /// <summary>
    /// The constructor creates questionDetailRecords so that lookups can call FindIndex on it
    /// without a null check. correct_ans and player_ans stay null until the Save*QuestionInfo
    /// methods set them.
    /// </summary>
    public class GameQuestionRecord : GameQuestionRecordBase
    {
        public GameQuestionRecord()
        {
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }
        public int? level { get; set; }

        public int? correct_color_index { get; set; }

        public int? correct_count { get; set; }

        public List<int> correct_ans { get; set; }

        public List<int> player_ans { get; set; }

        public bool? is_correct { get; set; }

        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
    }

    /// <summary>
    /// Both lists are created up front, because the model's lookups and Add calls use them
    /// directly.
    /// </summary>
    public class GameRecord : TrainingGameRecord
    {
        public List<GameStageRecord> stageRecords { get; set; }

        public List<GameInputRecord> inputRecords { get; set; }

        public GameRecord()
        {
            stageRecords = new List<GameStageRecord>();
            inputRecords = new List<GameInputRecord>();
        }
    }

    /// <summary>
    /// The question list is created in the constructor, so even a detached stage can be searched
    /// safely and returns no match.
    /// </summary>
    public class GameStageRecord : GameStageRecordBase
    {
        public List<GameQuestionRecord> questionRecords { get; set; }

        public GameStageRecord()
        {
            questionRecords = new List<GameQuestionRecord>();
        }
    }
}
