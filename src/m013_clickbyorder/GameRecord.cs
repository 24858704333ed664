/*
 * Keeps an in-memory log of one play session as a tree: a GameRecord holds stage records, each
 * stage holds question records, and each question holds per-element detail records, with a
 * separate flat list for click inputs. CreateRecord must run first, because almost every other
 * public method does nothing while record is null. Start methods insert or replace entries keyed
 * by index, and the private lookups later find those entries to write end times, answers and
 * marks. A lookup miss returns a fresh object that is never stored, so values written to it are
 * lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PelraVio;
using Newtonsoft.Json;

namespace m013_clickbyorder
{
    // Game Records – Special Notes

    //  Marks
    //  • mark = score on one item
    //  • mark_limit = score limit on one item
    //  • total_mark = mark or  score accumulated

    //  Level
    //  • start_level = starting level on practice
    //  • level = in_game_level upon starting a question, i.e. level difficulty when user starts a question
    //  • end_level = the level user reaches when kid stops playing

    //  Correct_count = no. of elements correct on a question

    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        /// <summary>
        /// Start, Awake and a level load each point instance at this component, so the most
        /// recently woken model becomes the shared one. Awake runs first of the three.
        /// </summary>
        private void Start()
        {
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

        /// <summary>
        /// Hides the base class's record with the game-specific type. Code that reads record
        /// through the base type sees the base's property, not this one.
        /// </summary>
        public new GameRecord record { get; set; }

        /// <summary>
        /// Inserts a stage record, or replaces the one with the same stage_index while carrying
        /// over its question list. Restarting a stage therefore resets its times and marks but
        /// keeps the questions already logged. Callers must have checked that record is not null.
        /// </summary>
        private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            int idx = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
            if (idx == -1)
                record.stageRecords.Add(stageRec);
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                stageRec.questionRecords = record.stageRecords[idx].questionRecords;
                record.stageRecords[idx] = stageRec;
            }
        }

        /// <summary>
        /// Applies the same insert-or-replace rule one level down: a repeated question_index
        /// replaces timing and results but keeps the existing detail records. The stage must
        /// already be stored; otherwise GetStageRecord hands back a detached stage and the question
        /// goes into a list that is never kept.
        /// </summary>
        private void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            GameStageRecord stage = GetStageRecord(stageIndex);
            List<GameQuestionRecord> questions = stage.questionRecords;
            int idx = questions.FindIndex(x => x.question_index == questionIndex);

            if (idx == -1)
                questions.Add(qRec);
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords = questions[idx].questionDetailRecords;
                questions[idx] = qRec;
            }
        }

        /// <summary>
        /// Returns the stored stage with this index. On a miss it logs a warning and returns a new
        /// stage that is not added to stageRecords. It returns null only when no record exists.
        /// </summary>
        private GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRecord;

                int idx = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (idx != -1)
                    stageRecord = record.stageRecords[idx];
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord { stage_index = stageIndex };
                }
                return stageRecord;
            }
            return null;
        }

        /// <summary>
        /// Walks stage, then question, by index; a miss at either level returns a fresh question
        /// that is not stored. For example, asking for stage 2, question 5 when stage 2 holds only
        /// questions 0–4 returns a new question carrying those indices, and marks written to it are
        /// discarded.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRecord = new GameStageRecord();
                GameQuestionRecord questionRecord = new GameQuestionRecord();

                int idx = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (idx != -1)
                    stageRecord = record.stageRecords[idx];
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord { stage_index = stageIndex };
                }

                idx = stageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (idx != -1)
                    questionRecord = stageRecord.questionRecords[idx];
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    questionRecord = new GameQuestionRecord { stage_index = stageIndex, question_index = questionIndex };
                }

                return questionRecord;
            }

            return null;
        }

        /// <summary>
        /// Replaces any existing record, so data from an earlier session in this model is dropped.
        /// isTraining is true only when the game controller's current engine is the training
        /// engine, and marks start at 0.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            GameRecord gameRecord = new GameRecord
            {
                scope = _scope,
                t_id = _tId,
                t_name = _tName,
                isTraining = (GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false),
                start_level = startLevel,
                marks = 0
            };

            record = gameRecord;
        }

        /// <summary>
        /// start_datetime takes a wall-clock stamp from TimeTool, while start_time keeps the
        /// caller's in-game clock value, so the session carries both kinds of start.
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
        /// The stage's times and marks start at zero, and end_time stays null until
        /// CreateEndStageRecord sets it.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime)
        {
            if (record != null)
            {
                GameStageRecord stage = new GameStageRecord
                {
                    stage_index = stageIndex,
                    start_time = startTime,
                    end_time = null,
                    marks = 0,
                    marks_cumulative = 0,
                    marks_limit = 0
                };
                SetStartStageRecord(stageIndex, stage);
            }
        }

        /// <summary>
        /// Must follow CreateStartStageData for the same stage, because the question is inserted
        /// into that stage's stored list.
        /// </summary>
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime)
        {
            if (record != null)
            {
            GameQuestionRecord question = new GameQuestionRecord
            {
                 stage_index = stageIndex,
                 question_index = questionIndex,
                 start_time = startTime,
                 end_time = null,
             };
            SetStartQuestionRecord(stageIndex, questionIndex, question);
            }
        }

        /// <summary>
        /// The end time reaches the log only for a stored stage. If the stage was never started, it
        /// is written to a detached copy.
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
                /// Besides setting end_time, this serialises the question and the whole record to
                /// the log, so the accumulated session can be inspected after each question.
                /// </summary>
                public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
                {
                    if (record != null)
                    {
                        GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
                        questionRecord.end_time = endTime;

                        Debug.Log("<color=orange>CreateEndQuestionRecord: </color>" + JsonHandler.Serialize(questionRecord));
                        Debug.Log("<color=orange>Record: </color>" + JsonHandler.Serialize(record));
                    }
                }

        /* >>>> start & end game results <<<<< */

        public void SaveEndGameTime(float gameTime, float playTime)
        {
            if (record != null)
            {
                // end_datetime mirrors start_datetime as a wall-clock stamp. play_time is stored
                // exactly as passed and is not derived from the two game times here.
                record.end_datetime = TimeTool.CurrentTime;
                record.end_time = gameTime;
                record.play_time = playTime;
            }
        }

        /// <summary>
        /// Sets marks to 0 if it is still null, so the result always carries a number, then stores
        /// the star rating, the active flag and the end level. A null endLevel overwrites any
        /// earlier value with null.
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
        /// Requires CreateRecord to have run, because record is used directly here. The list is
        /// stored by reference, so later changes the caller makes to it show up in the record.
        /// </summary>
        public void SaveStats(List<GameStatisticRecord> _stats)
        {
            record.stats = _stats;

            string str = string.Empty;
            for (int i = 0; i < record.stats.Count; i++)
            {
                if (i < _stats.Count)
                {
                    str += " " + record.stats[i].type + ":" + _stats[i].value;
                }
            }
        }

        /// <summary>
        /// Overwrites rather than adds: totalMarks becomes the session's marks.
        /// </summary>
        public void SaveGameMarks(int totalMarks)
        {
            if (record != null)
                record.marks = totalMarks;
        }

        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                // All three values are overwritten on each call, so a second call for the same
                // stage replaces its earlier score.
                GameStageRecord stage = GetStageRecord(stageIndex);
                stage.marks = marks;
                stage.marks_cumulative = totalMarks;
                stage.marks_limit = marksLimit;
            }
        }

        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameQuestionRecord question = GetQuestionRecord(stageIndex, questionIndex);
                question.marks = marks;
                question.marks_cumulative = totalMarks;
                question.marks_limit = marksLimit;
            }
        }

        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, Vector2 worldPos)
        {
            // Only logs the input; nothing is written to the record.
            Debug.Log("SaveAssortedInput: , _input = " + _input);
        }

        /*  >>>>>>   Input Records <<<<<<  */

        public void SaveStartQuestionInfo(int stageIndex, int questionIndex, int? inGameLevel, List<int> correctAns, bool? isReversed)
        {
            if (record != null)
            {
                // correctAns is copied through ToArray().ToList(), so later changes to the
                // caller's list do not alter the logged answer. It must not be null, but
                // inGameLevel and isReversed may be null and are stored as they are.
                GameQuestionRecord question = GetQuestionRecord(stageIndex, questionIndex);
                question.level = inGameLevel;
                question.correct_ans = correctAns.ToArray().ToList();
                question.is_reversed = isReversed;
            }
        }

        public void SaveEndQuestionResult(int stageIndex, int questionIndex, List<int> playerAns, int? correctCount, bool? isCorrect)
        {
            if (record != null)
            {
                // playerAns is copied the same way and must not be null. A missing question makes
                // these values land on an unstored copy.
                GameQuestionRecord question = GetQuestionRecord(stageIndex, questionIndex);
                question.player_ans = playerAns.ToArray().ToList();
                question.correct_count = correctCount;
                question.is_correct = isCorrect;
            }
        }

        /*  >>>>> Question Details <<<<< */

        private void SetStartQuestionDetailRecord(int stageIndex, int questionIndex, string elementIndex, GameQuestionDetailRecord dRec)
        {
            // Detail records are keyed by element_index alone within a question, and a repeat
            // replaces the whole entry with nothing carried over. The question must already be
            // stored; otherwise the detail goes into a detached question's list.
            GameQuestionRecord question = GetQuestionRecord(stageIndex, questionIndex);
            List<GameQuestionDetailRecord> detailRecords = question.questionDetailRecords;
            List<GameQuestionDetailRecord> details = detailRecords.FindAll(x => x.stage_index == stageIndex && x.question_index == questionIndex);

            int idx = detailRecords.FindIndex(x => x.element_index == elementIndex);
            if (idx == -1)
                detailRecords.Add(dRec);
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                detailRecords[idx] = dRec;
            }
        }

        /// <summary>
        /// is_correct and every marks field stay null until CreateEndQuestionDetailRecord and
        /// SaveQuestionDetailMarks fill them, so an element that never ends keeps nulls in the log.
        /// </summary>
        public void CreateStartQuestionDetailRecord(int stageIndex, int questionIndex, string elementID, float startTime)
        {
            if (record != null)
            {
                GameQuestionDetailRecord dRec = new GameQuestionDetailRecord
                {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    start_time = startTime,
                    element_index = elementID,
                    is_correct = null,
                    marks = null,
                    marks_cumulative = null,
                    marks_limit = null
                };
                SetStartQuestionDetailRecord(stageIndex, questionIndex, elementID, dRec);
            }
        }

        /// <summary>
        /// Looks up stage index, then question index, then element ID. A miss at any level returns
        /// a fresh, unstored detail carrying the requested IDs.
        /// </summary>
        private GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex, string elementID)
        {
            if (record != null)
            {
                GameStageRecord stageRecord = new GameStageRecord();
                GameQuestionRecord questionRecord = new GameQuestionRecord();
                GameQuestionDetailRecord detailRecord = new GameQuestionDetailRecord();

                int idx = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (idx != -1)
                    stageRecord = record.stageRecords[idx];
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord { stage_index = stageIndex };
                }

                idx = stageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (idx != -1)
                    questionRecord = stageRecord.questionRecords[idx];
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    questionRecord = new GameQuestionRecord { stage_index = stageIndex, question_index = questionIndex };
                }

                idx = questionRecord.questionDetailRecords.FindIndex(x => x.element_index == elementID);
                if (idx != -1)
                    detailRecord = questionRecord.questionDetailRecords[idx];
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    detailRecord = new GameQuestionDetailRecord {stage_index = stageIndex, question_index = questionIndex, element_index = elementID};
                }

                return detailRecord;

            }

            return null;
        }

        /// <summary>
        /// isCorrect defaults to null, so a call without it overwrites any earlier verdict with
        /// null.
        /// </summary>
        public void CreateEndQuestionDetailRecord(int stageIndex, int questionIndex, string elementID, float endTime, bool? isCorrect = null)
        {
            if (record != null)
            {
                GameQuestionDetailRecord qDetailRecord = GetQuestionDetailRecord(stageIndex, questionIndex, elementID);
                qDetailRecord.end_time = endTime;
                qDetailRecord.is_correct = isCorrect;
            }
        }

        /*  ------------------  input data ------------------  */
        public int CreateInputRecord(int stageIndex, int questionIndex, float response, float reaction, string elementID, bool isCorrect, float time, Vector2 pos)
        {
            // Each input is logged as a click with one touch sample holding the given time and
            // position, converted to the ELLEVO vector type. The return value is the entry's
            // position in inputRecords, for SaveInputMarks, or -1 when no record exists. For
            // example, a new entry appended after three others sits at index 3.
            if (record != null)
            {
                GameInputRecord inputRecord = new GameInputRecord();
                inputRecord.stage_index = stageIndex;
                inputRecord.question_index = questionIndex;
                inputRecord.response_time = response;
                inputRecord.reaction_time = reaction;
                inputRecord.action = "click";
                inputRecord.element = elementID;
                inputRecord.is_correct = isCorrect;

                ELLEVO.TouchRecord touchRec;
                touchRec = new ELLEVO.TouchRecord();
                touchRec.t = time;
                touchRec.p = new ELLEVO.Vector2(pos.x, pos.y);

                inputRecord.action_detail.Add(touchRec);
                record.inputRecords.Add(inputRecord);

                return record.inputRecords.IndexOf(inputRecord);
            }

            return -1;
        }

        /// <summary>
        /// Indexes inputRecords directly, so an ID of -1 or one past the end throws
        /// ArgumentOutOfRangeException instead of falling back like the other lookups.
        /// </summary>
        private GameInputRecord GetInputRecord(int inputRecID)
        {
            if (record != null)
            {
                GameInputRecord inputRecord = new GameInputRecord();

                inputRecord = record.inputRecords[inputRecID];

                return inputRecord;
            }

            return null;
        }

        /*  ------------------  marks  ------------------  */

        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, string elementID, int marks, int totalMarks, int marksLimit)
        {
            // Writes into the stored detail for that element. If the element was never started,
            // the values go to an unstored copy.
            if (record != null)
            {
                GameQuestionDetailRecord dRec = GetQuestionDetailRecord(stageIndex, questionIndex, elementID);
                dRec.marks = marks;
                dRec.marks_cumulative = totalMarks;
                dRec.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// recID should be a value that CreateInputRecord returned for the current record.
        /// </summary>
        public void SaveInputMarks(int recID, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameInputRecord iRec = GetInputRecord(recID);
                iRec.marks = marks;
                iRec.marks_cumulative = totalMarks;
                iRec.marks_limit = marksLimit;
            }
        }

    }

    public class GameInputRecord : GameInputRecordBase
    {
        /// <summary>
        /// action_detail is created here so that CreateInputRecord can append touch samples
        /// directly.
        /// </summary>
        public GameInputRecord()
        {
            action_detail = new List<ELLEVO.TouchRecord>();
        }
        public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public string action { get; set; }   // "drag", "click", "double_click", "long_press", "doubletap" and "pinch"
        public string element { get; set; }
        public bool? is_correct { get; set; }
        public int? marks { get; set; }          // mark = score on one item
        public int? marks_limit { get; set; }    // mark_limit = score limit on one item
        public int? marks_cumulative { get; set; }  // total_mark = mark or  score accumulated
        public List<ELLEVO.TouchRecord> action_detail { get; set; }
    }

    public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
    {
        public GameQuestionDetailRecord()
        {
        }

        public int? marks { get; set; }          // mark = score on one item
        public int? marks_limit { get; set; }    // mark_limit = score limit on one item
        public int? marks_cumulative { get; set; }  // total_mark = mark or  score accumulated
        public float? start_time { get; set; }
        public float? end_time { get; set; }
        public string element_index { get; set; }
        public bool? is_correct { get; set; }
    }

    public class GameQuestionRecord : GameQuestionRecordBase
    {
        /// <summary>
        /// The lists start empty rather than null, so FindIndex and Add work on a freshly made
        /// question.
        /// </summary>
        public GameQuestionRecord()
        {
            questionDetailRecords = new List<GameQuestionDetailRecord>();
            correct_ans = new List<int>();
            player_ans = new List<int>();
        }

        public int? level { get; set; }
        public List<int> correct_ans { get; set; }   // cell index
        public List<int> player_ans { get; set; }   // cell index
        public int? correct_count { get; set; }    // no. of element correct
        public bool? is_reversed { get; set; }
        public bool? is_correct { get; set; }
        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }   
    }

    // stores game data of a session
    public class GameRecord : TrainingGameRecord
    {
        /// <summary>
        /// Both lists start empty, so the first stage and the first input can be appended without
        /// setup.
        /// </summary>
        public GameRecord()
        {
            stageRecords = new List<GameStageRecord>();
            inputRecords = new List<GameInputRecord>();

        }
        public List<GameStageRecord> stageRecords { get; set; }
        public List<GameInputRecord> inputRecords { get; set; }
    }

    // stores game data for each stage
    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord()
        {
            questionRecords = new List<GameQuestionRecord>();
        }
        public List<GameQuestionRecord> questionRecords { get; set; }
    }

    /// <summary>
    /// Pairs a grid size with a list of detail records; the constructor supplies an empty list.
    /// </summary>
    public class QuestionData
    {
        public QuestionData()
        {
            detail_datas = new List<GameQuestionDetailRecord>();
        }
        public int grid_row;
        public int grid_column;
        public List<GameQuestionDetailRecord> detail_datas;
    }

}
