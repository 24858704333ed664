/*
 * Builds the in-memory log of one play session as a tree: a GameRecord holds stage records, each
 * stage holds question records, and each question holds detail records, while a flat list of input
 * records sits directly on the GameRecord. CreateRecord has to run first, because most public
 * methods return without change while record is null. Stage, question and detail entries are found
 * through their index fields with FindIndex. The Create...Start methods insert or replace entries,
 * and the Save... and CreateEnd... methods update the entry they find. Input records are addressed
 * by the list position that CreateStartInputRecord returns.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using ELLEVO;
using static GameController;

namespace f009_darumaotoshi
{
    /// <summary>
    /// The shared instance, inherited from the base class, is pointed at this component, so callers
    /// reach the current session log through it.
    /// </summary>
    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        #region Properties
        public GameRecord record { get; set; }
        #endregion
        #region BuiltIn Methods
        void Start()
        {
            // The instance is reassigned in Awake, Start and after each level load, so whichever
            // of these runs last decides which copy is shared.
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
        #region Helper Methods

        /// <summary>
        /// A new stage index is appended. A stage index that already exists is replaced, but its
        /// questionRecords are carried over first, so questions logged under that stage survive;
        /// for example, restarting stage 2, which has 3 questions, resets its marks to 0 and keeps
        /// the 3 questions.
        /// </summary>
        void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            var recordIndex = this.record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
            if (recordIndex == -1)
            {
                this.record.stageRecords.Add(stageRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                stageRec.questionRecords = this.record.stageRecords[recordIndex].questionRecords;
                this.record.stageRecords[recordIndex] = stageRec;
            }
        }

        /// <summary>
        /// The stage must already be started through CreateStartStageData. Otherwise GetStageRecord
        /// hands back a new stage that is not stored in record.stageRecords, and the question is
        /// attached to that unstored object. A repeated question index keeps its existing detail
        /// records, as stages keep their questions.
        /// </summary>
        void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            var stageRec = GetStageRecord(stageIndex);
            var qList = stageRec.questionRecords;
            var recordIndex = qList.FindIndex(x => x.question_index == questionIndex);
            if (recordIndex == -1)
            {
                qList.Add(qRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords = qList[recordIndex].questionDetailRecords;
                qList[recordIndex] = qRec;
            }
        }

        /// <summary>
        /// Returns the stored stage with a matching stage_index, taking the first match. When none
        /// exists, it logs a warning and returns a new stage carrying that index, which is not
        /// added to the list, so writes to it are not kept. It returns null only when record is
        /// null.
        /// </summary>
        GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record != null)
            {
                GameStageRecord stage;

                var stageRecIndex = this.record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (stageRecIndex != -1)
                {
                    stage = this.record.stageRecords[stageRecIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stage = new GameStageRecord { stage_index = stageIndex };
                }

                return stage;
            }

            return null;
        }

        /// <summary>
        /// Walks stage, then question, the same way GetStageRecord does. A missing level at either
        /// step yields a new object that is not stored, so callers such as CreateEndQuestionRecord
        /// change the log only when both the stage and the question were started. The objects
        /// created on the next two lines are always replaced before being returned.
        /// </summary>
        GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord stage = new GameStageRecord();
                GameQuestionRecord question = new GameQuestionRecord();

                var stageRecIndex = this.record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (stageRecIndex != -1)
                {
                    stage = this.record.stageRecords[stageRecIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stage = new GameStageRecord { stage_index = stageIndex };
                }

                // For example, if stage 1 holds questions 0 and 1, asking for question 2 logs a
                // warning and returns a detached record with stage_index 1 and question_index 2.
                var questionRecIndex = stage.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (questionRecIndex != -1)
                {
                    question = stage.questionRecords[questionRecIndex];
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
        #region Public Methods
        /// <summary>
        /// Replaces any earlier record outright, so all stages and inputs from before are dropped.
        /// isTraining is true only when the current game engine is training, and marks start at 0.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            var newRecord = new GameRecord
            {
                scope = _scope,
                t_id = _tId,
                t_name = _tName,
                isTraining = GameGM.instance.currentGameEngine == GameEngine.training ? true : false,
                start_level = startLevel,
                marks = 0
            };

            record = newRecord;
        }

        /*
         * _gameTime: the time since GamePlayScene is loaded.
         */
        public void SaveStartGameTime(float gameTime)
        {
            if (record != null)
            {
                // Stores both the wall-clock time from TimeTool and the scene-relative time passed
                // in.
                record.start_datetime = TimeTool.CurrentTime;
                record.start_time = gameTime;
            }
        }

        /// <summary>
        /// Marks start at zero, and end_time stays null until CreateEndStageRecord fills it in.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime)
        {
            if (record != null)
            {
                var newRecord = new GameStageRecord
                {
                    stage_index = stageIndex,
                    start_time = startTime,
                    end_time = null,
                    marks = 0,
                    marks_cumulative = 0,
                    marks_limit = 0
                };

                SetStartStageRecord(stageIndex, newRecord);
            }
        }

        /// <summary>
        /// This overload records a start time straight away; the overload further down leaves
        /// start_time and all marks null so SaveStartQuestionInfo can fill them in later.
        /// </summary>
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime)
        {
            if (record != null)
            {
                var newRecord = new GameQuestionRecord()
                {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    start_time = startTime,
                    end_time = null
                };
                SetStartQuestionRecord(stageIndex, questionIndex, newRecord);
            }
        }

        /// <summary>
        /// Takes effect only if the stage was started; otherwise the end time goes onto the
        /// detached record returned by GetStageRecord.
        /// </summary>
        public void CreateEndStageRecord(int stageIndex, float endTime)
        {
            if (record != null)
            {
                var stageRec = GetStageRecord(stageIndex);
                stageRec.end_time = endTime;
            }
        }

        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
        {
            if (record != null)
            {
                var questionRec = GetQuestionRecord(stageIndex, questionIndex);
                questionRec.end_time = endTime;
            }
        }

        /*
         * _gameTime: the time since GamePlayScene is loaded.
         * _playTime: the time since game play begins.
         */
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
        /// A null marks value is turned into 0, so a game with no marks saved reports 0, while star
        /// and end_level are allowed to stay null.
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

        /*
         * _stats = {
         * {type = "numHUD", value="1"},
         * }
         */
        public void SaveStats(List<GameStatisticRecord> _stats)
        {
            // Keeps a reference to the caller's list, so record.stats and _stats are the same
            // list, and later changes to it by the caller show up in the record.
            record.stats = _stats;
            string scoreMessage = string.Empty;
            // Builds one " type:value" part per entry; for example, the entry numHUD/1 gives "
            // numHUD:1".
            for (int i = 0; i < record.stats.Count; i++)
            {
                if (i < _stats.Count)
                {
                    scoreMessage += " " + record.stats[i].type + ":" + _stats[i].value;
                }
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
        /// Stores the stage's own marks, the running total up to it, and the limit, on the stage
        /// found by GetStageRecord.
        /// </summary>
        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                var stage = GetStageRecord(stageIndex);
                stage.marks = marks;
                stage.marks_cumulative = totalMarks;
                stage.marks_limit = marksLimit;
            }
        }

        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                var question = GetQuestionRecord(stageIndex, questionIndex);
                question.marks = marks;
                question.marks_cumulative = totalMarks;
                question.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// recordId is the position returned by CreateStartInputRecord. Each call appends one point
        /// with the time and the world x/y, and the z value is dropped. An id of -1 or one past the
        /// end makes the List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public void SaveDragging(int recordId, float currentTime, UnityEngine.Vector3 worldPos)
        {
            if (record != null)
            {
                var input = GetInputRecord(recordId);
                var actTouch = new TouchRecord { t = currentTime, p = new ELLEVO.Vector2(worldPos.x, worldPos.y) };
                input.action_detail.Add(actTouch);
            }
        }

        /// <summary>
        /// Appends the last point the same way SaveDragging does; the final touch is not marked in
        /// any special way, so it is simply the last entry in action_detail.
        /// </summary>
        public void SaveEndDrag(int recordId, float currentTime, UnityEngine.Vector3 worldPos)
        {
            if (record != null)
            {
                var input = GetInputRecord(recordId);
                var actTouch = new TouchRecord { t = currentTime, p = new ELLEVO.Vector2(worldPos.x, worldPos.y) };
                input.action_detail.Add(actTouch);
            }
        }

        /// <summary>
        /// Only writes a log line; nothing is stored in the record.
        /// </summary>
        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, UnityEngine.Vector2 worldPos)
        {
            Debug.Log("SaveAssortedInput: , _input = " + _input);
        }
        #endregion

        #region Question Detail and Input Methods
        /// <summary>
        /// Starts the question with start_time and marks left null; SaveStartQuestionInfo and
        /// SaveQuestionMarks set them later.
        /// </summary>
        public void CreateStartQuestionData(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                var newRecord = new GameQuestionRecord()
                {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    start_time = null,
                    end_time = null,
                    marks = null,
                    marks_limit = null,
                    marks_cumulative = null
                };
                SetStartQuestionRecord(stageIndex, questionIndex, newRecord);
            }
        }

        /// <summary>
        /// The HUD question index is stored as player_ans_index, and the expected answer as
        /// correct_ans.
        /// </summary>
        public void SaveStartQuestionInfo(int stageIndex, int questionIndex, float startTime, int HUDQuestionIndex, string ans)
        {
            if (record != null)
            {
                var question = GetQuestionRecord(stageIndex, questionIndex);
                question.start_time = startTime;
                question.player_ans_index = HUDQuestionIndex;
                question.correct_ans = ans;
            }
        }

        public void SaveQuestionResult(int stageIndex, int questionIndex, string playerChoice, bool? isCorrect)
        {
            if (record != null)
            {
                var question = GetQuestionRecord(stageIndex, questionIndex);
                question.player_ans = playerChoice;
                question.is_correct = isCorrect;
            }
        }

        /// <summary>
        /// Every detail in a question's list shares that question's stage and question index, so
        /// this match finds any earlier detail, and a question therefore holds at most one detail:
        /// a second start call replaces the first one outright.
        /// </summary>
        void SetStartQuestionDetailRecord(int stageIndex, int questionIndex, GameQuestionDetailRecord dRec)
        {
            var qRec = GetQuestionRecord(stageIndex, questionIndex);
            var dList = qRec.questionDetailRecords;
            var recordIndex = dList.FindIndex(x => x.stage_index == stageIndex && x.question_index == questionIndex);
            if (recordIndex == -1)
            {
                dList.Add(dRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                dList[recordIndex] = dRec;
            }
        }

        /// <summary>
        /// is_bomb is stored on the detail next to board_attr, which has its own is_bomb field;
        /// this method sets only the one on the detail.
        /// </summary>
        public void CreateStartQuestionDetailRecord(int stageIndex, int questionIndex, float startTime, BoardAttrRecord boardAttr, bool? isBomb, ChoiceAttrRecord leftChoice, ChoiceAttrRecord rightChoice)
        {
            if (record != null)
            {
                var newRecord = new GameQuestionDetailRecord()
                {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    start_time = startTime,
                    marks = null,
                    marks_cumulative = null,
                    marks_limit = null,
                    board_attr = boardAttr,
                    is_bomb = isBomb,
                    left_choice_attr = leftChoice,
                    right_choice_attr = rightChoice
                };

                SetStartQuestionDetailRecord(stageIndex, questionIndex, newRecord);
            }
        }

        /// <summary>
        /// Same three-level walk as GetQuestionRecord, plus a detail lookup on the same
        /// stage/question match, which returns the question's first stored detail. Any missing
        /// level yields a detached record, so later writes through it are not kept.
        /// </summary>
        GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord stage = new GameStageRecord();
                GameQuestionRecord question = new GameQuestionRecord();
                GameQuestionDetailRecord detail = new GameQuestionDetailRecord();

                var stageRecIndex = this.record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (stageRecIndex != -1)
                {
                    stage = this.record.stageRecords[stageRecIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stage = new GameStageRecord { stage_index = stageIndex };
                }

                var questionRecIndex = stage.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (questionRecIndex != -1)
                {
                    question = stage.questionRecords[questionRecIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    question = new GameQuestionRecord { stage_index = stageIndex, question_index = questionIndex };
                }

                var detailRecIndex = question.questionDetailRecords.FindIndex(x => x.stage_index == stageIndex && x.question_index == questionIndex);
                if (detailRecIndex != -1)
                {
                    detail = question.questionDetailRecords[detailRecIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    detail = new GameQuestionDetailRecord { stage_index = stageIndex, question_index = questionIndex };
                }

                return detail;
            }

            return null;
        }

        public void SaveQuestionDetailResult(int stageIndex, int questionIndex, bool? isCorrect)
        {
            if (record != null)
            {
                var detail = GetQuestionDetailRecord(stageIndex, questionIndex);
                detail.is_correct = isCorrect;
            }
        }

        public void CreateEndQuestionDetailRecord(int stageIndex, int questionIndex, float endTime)
        {
            if (record != null)
            {
                var detail = GetQuestionDetailRecord(stageIndex, questionIndex);
                detail.end_time = endTime;
            }
        }

        /// <summary>
        /// Opens an input with its first touch point and appends it to the flat inputRecords list.
        /// It returns that list position for SaveDragging, SaveEndDrag, CreateEndInputRecord and
        /// SaveInputMarks to use, for example 3 when three inputs were already stored. It returns
        /// -1 when record is null.
        /// </summary>
        public int CreateStartInputRecord(int stageIndex, int questionIndex, float response, float reaction, string elementID, float actTime, UnityEngine.Vector2 actPos)
        {
            if (record != null)
            {
                var touch = new GameInputRecord
                {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    response_time = response,
                    reaction_time = reaction,
                    element = elementID
                };

                TouchRecord newTouchRecord;
                newTouchRecord = new TouchRecord();
                newTouchRecord.t = actTime;
                newTouchRecord.p = new ELLEVO.Vector2(actPos.x, actPos.y);

                touch.action_detail.Add(newTouchRecord);

                record.inputRecords.Add(touch);

                return record.inputRecords.IndexOf(touch);
            }

            return -1;
        }

        /// <summary>
        /// Looks an input up by list position alone, not by stage or question. An invalid id throws
        /// from the List indexer, and the object created first is always replaced.
        /// </summary>
        GameInputRecord GetInputRecord(int inputRecID)
        {
            if (record != null)
            {
                var input = new GameInputRecord();

                input = record.inputRecords[inputRecID];

                return input;
            }

            return null;
        }

        /// <summary>
        /// Closes an input by storing the action name and whether it was correct.
        /// </summary>
        public void CreateEndInputRecord(int recordId, string action, bool isCorrect)
        {
            if (record != null)
            {
                var input = GetInputRecord(recordId);
                input.action = action;
                input.is_correct = isCorrect;
            }
        }

        /// <summary>
        /// Writes the marks onto the question's single detail record, found by stage and question
        /// index.
        /// </summary>
        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, string elementID, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                var detail = GetQuestionDetailRecord(stageIndex, questionIndex);
                detail.marks = marks;
                detail.marks_cumulative = totalMarks;
                detail.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Stores the input's own marks, the running total and the limit on the input at that list
        /// position.
        /// </summary>
        public void SaveInputMarks(int recID, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                var input = GetInputRecord(recID);
                input.marks = marks;
                input.marks_cumulative = totalMarks;
                input.marks_limit = marksLimit;
            }
        }
        #endregion
    }

    /// <summary>
    /// The nullable members here and in the record classes below keep "not set" apart from 0 or
    /// false.
    /// </summary>
    public class BoardAttrRecord
    {
        public int? board_index;
        public int? board_color_index;
        public int? rhombus_color_index;
        public string arrow_direction;
        public bool? is_bomb;
    }

    public class ChoiceAttrRecord
    {
        public string choice_type;
        public int? color_index;
    }

    /// <summary>
    /// The constructor creates action_detail, so the first touch can be added right after
    /// construction.
    /// </summary>
    public class GameInputRecord : GameInputRecordBase
    {
        #region Properties  
        public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public string action { get; set; }
        public string element { get; set; }
        public bool? is_correct { get; set; }
        public int? marks { get; set; }
        public int? marks_limit { get; set; }
        public int? marks_cumulative { get; set; }
        public List<TouchRecord> action_detail { get; set; }
        #endregion
        public GameInputRecord()
        {
            action_detail = new List<TouchRecord>();
        }
    }

    public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
    {
        #region Properties    
        public int? marks { get; set; }
        public int? marks_limit { get; set; }
        public int? marks_cumulative { get; set; }
        public float? start_time { get; set; }
        public float? end_time { get; set; }
        public BoardAttrRecord board_attr { get; set; }
        public bool? is_bomb { get; set; }
        public ChoiceAttrRecord left_choice_attr { get; set; }
        public ChoiceAttrRecord right_choice_attr { get; set; }
        public bool? is_correct { get; set; }
        #endregion
        public GameQuestionDetailRecord()
        {
        }
    }

    public class GameQuestionRecord : GameQuestionRecordBase
    {
        #region Properties
        public int? player_ans_index { get; set; }
        public string correct_ans { get; set; }
        public string player_ans { get; set; }
        public bool? is_correct { get; set; }
        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
        #endregion
        /// <summary>
        /// Creates the detail list, so FindIndex and Add in the model work on a new question.
        /// </summary>
        public GameQuestionRecord()
        {
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }
    }

    // GameRecord
    public class GameRecord : TrainingGameRecord
    {
        #region Properties
        public List<GameStageRecord> stageRecords { get; set; }
        public List<GameInputRecord> inputRecords { get; set; }
        #endregion
        /// <summary>
        /// Both lists are created here, so the model can search and append as soon as CreateRecord
        /// has run.
        /// </summary>
        public GameRecord()
        {
            stageRecords = new List<GameStageRecord>();
            inputRecords = new List<GameInputRecord>();
        }
    }


    // GameStageRecord
    public class GameStageRecord : GameStageRecordBase
    {
        #region Properties    
        public List<GameQuestionRecord> questionRecords { get; set; }
        #endregion
        /// <summary>
        /// Creates the question list, so stages built by GetStageRecord can be searched at once.
        /// </summary>
        public GameStageRecord()
        {
            questionRecords = new List<GameQuestionRecord>();
        }
    }

}
