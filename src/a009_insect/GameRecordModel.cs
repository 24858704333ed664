/*
 * Builds one in-memory play record for the insect game and fills it as play goes on. CreateRecord
 * makes the root GameRecord, and the start calls add stage and question entries. The end and save
 * calls look those entries up by index and write times, marks, answers and insect attributes into
 * them, while each click is appended to a flat input list. Lookups go through GetStageRecord,
 * GetQuestionRecord, GetInputRecord and GetQuestionDetailRecord, which fall back to a fresh object
 * that is not added to the record when nothing matches. Most public methods return without effect
 * while record is null, so CreateRecord must run first.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Newtonsoft.Json;
using ELLEVO;

namespace a009_insect
{
    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        /// <summary>
        /// Root of all data written here. It is null until CreateRecord runs, and each later
        /// CreateRecord call replaces it wholesale, dropping earlier stages, questions and inputs.
        /// </summary>
        public GameRecord record { get; set; }

        /// <summary>
        /// Awake, Start and OnLevelWasLoaded all set instance to this component, so callers
        /// reaching it through instance find it from Awake onward and again after each scene load.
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


        #region private
        /// <summary>
        /// Adds stageRec, or, when a stage with the same stage_index already exists, puts stageRec
        /// in its slot and moves the old question list onto it. The old entry's start time, end
        /// time and stage marks are lost while its questions stay; for example, starting stage 2
        /// twice keeps stage 2's questions but resets end_time to null and marks to 0.
        /// </summary>
        private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            // A stored stage with a null stage_index never matches, so such an entry is never
            // replaced and a duplicate is added instead.
            int indx = record.stageRecords.FindIndex(x => x.stage_index == stageIndex && x.stage_index != null);
            if (indx == -1)
            {
                record.stageRecords.Add(stageRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                stageRec.questionRecords = record.stageRecords[indx].questionRecords;
                record.stageRecords[indx] = stageRec;
            }
        }

        /// <summary>
        /// Same add-or-replace rule one level down, keeping questionDetailRecords of the replaced
        /// question. The stage comes from GetStageRecord, so CreateStartStageData for this stage
        /// must have run first; otherwise the question is added to a new stage object that is not
        /// in stageRecords and is not kept.
        /// </summary>
        private void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            GameStageRecord stage = GetStageRecord(stageIndex);
            List<GameQuestionRecord> qRecs = stage.questionRecords;
            int indx = qRecs.FindIndex(x => x.question_index == questionIndex && x.question_index != null);
            if (indx == -1)
            {
                qRecs.Add(qRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords = qRecs[indx].questionDetailRecords;
                qRecs[indx] = qRec;
            }
        }

        /// <summary>
        /// Returns the stored stage whose stage_index matches, so callers writing into it change
        /// the record directly. When none matches it logs and returns a new GameStageRecord that is
        /// not added to stageRecords, so writes to it are not kept; it returns null only when
        /// record is null.
        /// </summary>
        private GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRec;
                //---find the stageRecord of the target index---
                int tIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex && x.stage_index != null);
                if (tIndex != -1)
                {
                    stageRec = record.stageRecords[tIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRec = new GameStageRecord { stage_index = stageIndex };
                }
                return stageRec;

            }
            return null;
        }

        /// <summary>
        /// Two-step lookup: stage by stage_index, then question by question_index within that
        /// stage. A miss at either step logs and substitutes a new object that is not stored, so a
        /// missing stage always yields a detached question.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRec = new GameStageRecord();
                GameQuestionRecord question = new GameQuestionRecord();
                //---find the stageRecord of the target index---
                int tIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex && x.stage_index != null);
                if (tIndex != -1)
                {
                    stageRec = record.stageRecords[tIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRec = new GameStageRecord { stage_index = stageIndex };
                }
                //---find the question of the input index---
                tIndex = stageRec.questionRecords.FindIndex(x => x.question_index == questionIndex && x.question_index != null);
                if (tIndex != -1)
                {
                    question = stageRec.questionRecords[tIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    question = new GameQuestionRecord { stage_index = stageIndex, question_index = questionIndex };
                }

                return question;
            }
            return null;
        }

        #endregion

        #region create
        /// <summary>
        /// Starts a new record and discards any previous one. isTraining is read from GameGM's
        /// current engine at this moment, start_level may be null, and marks start at 0.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            record = new GameRecord()
            {
                scope = _scope,
                t_id = _tId,
                t_name = _tName,
                isTraining = GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false,
                start_level = startLevel,
                marks = 0,
            };
        }

        /// <summary>
        /// Stores two clocks: start_datetime from TimeTool.CurrentTime and start_time from the
        /// caller's game time. SaveEndGameTime mirrors both at the end.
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
        /// Registers a fresh stage with its start time, no end time and all marks at 0. Repeating a
        /// stage index replaces that stage but keeps its questions, as SetStartStageRecord does.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime)
        {
            if (record != null)
            {
                GameStageRecord stageRec = new GameStageRecord();

                //---Create a stage, register start time---
                stageRec.stage_index = stageIndex;
                stageRec.start_time = startTime; //--in terms of seconds
                stageRec.end_time = null;
                stageRec.marks = 0;
                stageRec.marks_cumulative = 0;
                stageRec.marks_limit = 0;

                //---Add it to the stage list in record---
                SetStartStageRecord(stageIndex, stageRec);
            }
        }

        /// <summary>
        /// Registers a fresh question under an already started stage. stage_index is copied onto
        /// the question as well, and end_time stays null until CreateEndQuestionRecord runs.
        /// </summary>
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime)
        {
            if (record != null)
            {
                GameQuestionRecord question = new GameQuestionRecord();

                //---create a question, register start time---
                question.stage_index = stageIndex;
                question.question_index = questionIndex;
                question.start_time = startTime;
                question.end_time = null;

                //---Add it to the question list in the target stage in records---
                SetStartQuestionRecord(stageIndex, questionIndex, question);
            }
        }

        /// <summary>
        /// Writes end_time into the stage found by GetStageRecord, so it is kept only if
        /// CreateStartStageData ran for this index.
        /// </summary>
        public void CreateEndStageRecord(int stageIndex, float endTime)
        {
            if (record != null)
            {
                GameStageRecord stageRec = GetStageRecord(stageIndex);

                //---Register end time---
                stageRec.end_time = endTime; //--in terms of seconds

            }
        }

        /// <summary>
        /// Needs both the stage and the question started earlier; otherwise the end time lands on a
        /// detached object and is not kept.
        /// </summary>
        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
        {
            if (record != null)
            {
                GameQuestionRecord question = GetQuestionRecord(stageIndex, questionIndex);
                //---Register end time---
                question.end_time = endTime; //--in terms of seconds
            }
        }
        #endregion

        #region End
        /// <summary>
        /// play_time is stored as given; it is not computed from end_time minus start_time.
        /// </summary>
        public void SaveEndGameTime(float gameTime, float playTime)
        {
            if (record != null)
            {
                record.end_datetime = TimeTool.CurrentTime;
                record.end_time = gameTime; //--in terms of seconds
                record.play_time = playTime;
            }
        }

        /// <summary>
        /// Sets marks to 0 only if it is still null, so a total already saved by SaveGameMarks is
        /// kept. star and endLevel are stored as given, null included.
        /// </summary>
        public void SaveEndGameResult(int? star, bool active, int? endLevel = null)
        {
            if (record != null)
            {
                if (record.marks == null)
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
            this.record.stats = _stats;
            String output = String.Empty;
            for (int i = 0; i < this.record.stats.Count; i++)
            {
                if (i < _stats.Count)
                {
                    output += " " + this.record.stats[i].type + ":" + _stats[i].value;
                }
            }
        }

        /// <summary>
        /// Save the mark of the whole game
        /// </summary>
        /// <param name="totalMarks"></param>
        public void SaveGameMarks(int totalMarks)
        {
            if (record != null)
            {
                record.marks = totalMarks;
            }
        }
        /// <summary>
        /// Overwrites all three stage mark fields on each call. The stage must have been started,
        /// or the values go onto a detached object.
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
        /// Same as SaveStageMarks but for one question. It needs both its stage and the question to
        /// have been started.
        /// </summary>
        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameQuestionRecord q = GetQuestionRecord(stageIndex, questionIndex);
                q.marks = marks;
                q.marks_cumulative = totalMarks;
                q.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Appends one input per call with no lookup, so several clicks on one question give
        /// several entries. response_time and the touch time both take startTime. posIndex becomes
        /// element through Nullable ToString, so a null index is stored as an empty string, and
        /// only x and y of inGamePos are kept.
        /// </summary>
        public void SaveClick(int stageIndex, int questionIndex, float startTime, float reactTime, bool? isCorrect, int? posIndex, UnityEngine.Vector3 inGamePos)
        {
            if (record != null)
            {
                GameInputRecord input = new GameInputRecord();
                //---Get the stage and question of the input index---
                input.response_time = startTime;
                input.reaction_time = reactTime;
                input.stage_index = stageIndex;
                input.question_index = questionIndex;
                input.is_correct = isCorrect;
                input.action = InputActions.click.ToString();
                //--usually element --> specific ball index, sheep index, insect index...
                input.element = posIndex.ToString();

                //---Create record for touch record---
                //--record world position, transform it from Vector3 to MV standard
                ELLEVO.TouchRecord tRec = new ELLEVO.TouchRecord();
                tRec.t = startTime;
                tRec.p = new ELLEVO.Vector2(inGamePos.x, inGamePos.y);
                // Replaces the list the constructor made, so each click carries exactly one touch
                // record.
                input.action_detail = new List<TouchRecord>();
                input.action_detail.Add(tRec);

                record.inputRecords.Add(input);
            }
        }

        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, UnityEngine.Vector2 worldPos)
        {
        }

        /// <summary>
        /// Returns the first input whose stage and question match, and a null argument matches only
        /// inputs whose field is also null. Since SaveClick appends one entry per click, three
        /// clicks on stage 1 question 4 all match and the earliest of them is returned.
        /// </summary>
        private GameInputRecord GetInputRecord(int? stageIndex, int? questionIndex)
        {
            if (record != null)
            {
                GameInputRecord input = new GameInputRecord();
                //---find the stageRecord of the target index---
                int tIndex = record.inputRecords.FindIndex(x => (x.stage_index == stageIndex) && (x.question_index == questionIndex));
                if (tIndex != -1)
                {
                    input = record.inputRecords[tIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    input = new GameInputRecord { stage_index = stageIndex, question_index = questionIndex };
                }

                return input;
            }
            return null;
        }

        /// <summary>
        /// Three-level lookup: stage, then question, then a detail whose question_index matches and
        /// whose element_index equals ElementIndex. Each miss logs and substitutes an unsaved
        /// object, so only details added by SaveQuestionDetailRecords under a started stage and
        /// question can be updated.
        /// </summary>
        private GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex, string ElementIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRec = new GameStageRecord();
                GameQuestionRecord question = new GameQuestionRecord();
                GameQuestionDetailRecord questionDetail = new GameQuestionDetailRecord();

                //---find the stageRecord of the target index---
                int tIndex = record.stageRecords.FindIndex(x => (x.stage_index == stageIndex && x.stage_index != null));
                if (tIndex != -1)
                {
                    stageRec = record.stageRecords[tIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRec = new GameStageRecord { stage_index = stageIndex };
                }
                //---find the question of the input index---
                tIndex = stageRec.questionRecords.FindIndex(x => (x.question_index == questionIndex && x.question_index != null));
                if (tIndex != -1)
                {
                    question = stageRec.questionRecords[tIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    question = new GameQuestionRecord { stage_index = stageIndex, question_index = questionIndex };
                }
                //---find the question detail of the input element---
                tIndex = question.questionDetailRecords.FindIndex(x => (x.question_index == questionIndex && x.question_index != null) && x.element_index == ElementIndex);
                if (tIndex != -1)
                {
                    questionDetail = question.questionDetailRecords[tIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    questionDetail = new GameQuestionDetailRecord { stage_index = stageIndex, question_index = questionIndex, element_index = ElementIndex };
                }

                return questionDetail;
            }
            return null;
        }

        /// <summary>
        /// Appends a new detail for one insect on each call, without checking for an existing one.
        /// element_index is the insect's index as text so that SaveQuestionDetailMarks can find it
        /// later. If the stage or question was not started, the detail goes onto a detached
        /// question and is not kept.
        /// </summary>
        public void SaveQuestionDetailRecords(int _stageIndex, int _questionIndex, float startTime, InsectAttrRecord _attr)
        {
            if (record != null)
            {
                GameQuestionRecord qr = GetQuestionRecord(_stageIndex, _questionIndex);
                GameQuestionDetailRecord qdr = new GameQuestionDetailRecord();
                qdr.stage_index = _stageIndex;
                qdr.question_index = _questionIndex;
                qdr.element_index = _attr.insect_index.ToString();
                qdr.insect_attr = _attr;
                qr.questionDetailRecords.Add(qdr);
            }
        }

        /// <summary>
        /// Copies the level factors, the correct and player answers and the correctness from
        /// QuestionData into the question found by GetQuestionRecord.
        /// </summary>
        public void SaveEndQuestionRemainData(int stageIndex, int questionIndex, QuestionData qData)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                qRec.level_factors = qData.level;
                qRec.correct_ans = qData.correctAnswer;
                qRec.player_ans = qData.playerAns;
                qRec.is_correct = qData.isCorrect;
            }
        }

        /// <summary>
        /// Stores the caller's list itself as column_pos, replacing any earlier one.
        /// </summary>
        public void SaveStageRemainData(int stageIndex, List<float> columnPos)
        {
            if (record != null)
            {
                GameStageRecord sRec = GetStageRecord(stageIndex);
                sRec.column_pos = columnPos;
            }
        }

        /// <summary>
        /// Writes marks onto the input found by GetInputRecord, which is the first input of this
        /// stage and question. If no click was saved for them, the values go onto an unsaved
        /// object.
        /// </summary>
        public void SaveInputMarks(int? stageIndex, int? questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameInputRecord input = GetInputRecord(stageIndex, questionIndex);
                input.marks = marks;
                input.marks_cumulative = totalMarks;
                input.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// insectIndex is turned into text the same way as in SaveQuestionDetailRecords. A null
        /// insectIndex becomes an empty string and matches only a detail stored with an empty
        /// element_index.
        /// </summary>
        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, int? insectIndex, int marks, int totalMarks, int marksLimit, bool isCorrect)
        {
            if (record != null)
            {
                GameQuestionDetailRecord qdRec = GetQuestionDetailRecord(stageIndex, questionIndex, insectIndex.ToString());

                qdRec.marks = marks;
                qdRec.marks_cumulative = totalMarks;
                qdRec.marks_limit = marksLimit;
                qdRec.is_correct = isCorrect;
            }
        }
        #endregion
    }

    /// <summary>
    /// The constructor creates action_detail so a freshly made input never has a null touch list.
    /// </summary>
    public class GameInputRecord : GameInputRecordBase
    {
        public GameInputRecord()
        {
            action_detail = new List<ELLEVO.TouchRecord>();
        }
        public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public string action { get; set; }
        public string element { get; set; }
        public bool? is_correct { get; set; }
        public int? marks { get; set; }
        public int? marks_limit { get; set; }
        public int? marks_cumulative { get; set; }
        public List<ELLEVO.TouchRecord> action_detail { get; set; }
    }


    /// <summary>
    /// Starts with index 0 for stage and question, an empty element_index, and null correctness and
    /// marks. A detail that is never marked keeps these nulls.
    /// </summary>
    public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
    {
        public GameQuestionDetailRecord()
        {
            stage_index = 0;
            question_index = 0;
            element_index = string.Empty;
            is_correct = null;
            marks = null;
            marks_limit = null;
            marks_cumulative = null;
        }
        public int? marks { get; set; }
        public int? marks_limit { get; set; }
        public int? marks_cumulative { get; set; }

        public string element_index { get; set; }
        public bool? is_correct { get; set; }

        //--extra parameters--//
        public InsectAttrRecord insect_attr { get; set; }
    }

    /// <summary>
    /// The constructor creates questionDetailRecords so FindIndex and Add on it never meet a null
    /// list.
    /// </summary>
    public class GameQuestionRecord : GameQuestionRecordBase
    {
        public GameQuestionRecord()
        {
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }
        public LevelFactorRecord level_factors { get; set; }
        public string correct_ans { get; set; }
        public string player_ans { get; set; }
        public bool? is_correct { get; set; }

        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
    }

    /// <summary>
    /// The constructor creates both child lists so lookups and appends work on a fresh record.
    /// </summary>
    public class GameRecord : TrainingGameRecord
    {
        public GameRecord()
        {
            stageRecords = new List<GameStageRecord>();
            inputRecords = new List<GameInputRecord>();
        }

        public List<GameStageRecord> stageRecords { get; set; }

        public List<GameInputRecord> inputRecords { get; set; }


    }

    /// <summary>
    /// The constructor creates questionRecords so a fallback stage from GetStageRecord can still be
    /// searched without a null list.
    /// </summary>
    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord()
        {
            questionRecords = new List<GameQuestionRecord>();
        }

        public List<float> column_pos { get; set; }
        public List<GameQuestionRecord> questionRecords { get; set; }
    }

    /// <summary>
    /// Carries the end-of-question values that SaveEndQuestionRemainData copies. level starts as an
    /// empty LevelFactorRecord, while the answers and correctness start as null.
    /// </summary>
    public class QuestionData
    {
        public LevelFactorRecord level;
        public string playerAns;
        public string correctAnswer;
        public bool? isCorrect;

        public QuestionData()
        {
            level = new LevelFactorRecord();
            playerAns = null;
            correctAnswer = null;
            isCorrect = null;
        }
    }
}
