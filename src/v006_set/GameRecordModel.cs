/*
 * Keeps one GameRecord for the current play session and fills it in as the game reports events: a
 * session header, per-stage and per-question start and end times and marks, per-element stage
 * details, and a flat list of input records. CreateRecord must run first, and the other APIs that
 * touch record check it for null before writing, except SaveStats. Start methods add or replace
 * stage and question entries, looked up by their index fields with FindIndex. End, marks and
 * detail methods edit whatever object the private getters return. Awake, Start and
 * OnLevelWasLoaded each assign this component to instance.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace v006_set
{
    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        public GameRecordModel()
        {
        }

        /// <summary>
        /// The session record that every API reads and writes; null until CreateRecord runs, and
        /// replaced wholesale by each later CreateRecord call.
        /// </summary>
        public GameRecord record{ get; set; }

        #region EventArgument

        #endregion

        #region VariableSetup
        /// <summary>
        /// instance is assigned here, in Awake and in OnLevelWasLoaded, so whichever of these ran
        /// last decides its value.
        /// </summary>
        void Start()
        {
            instance = this;
        }

        #endregion

        #region UI Setup

        #endregion

        #region EventHandling

        /// <summary>
        /// Runs after a scene load; assigning instance again keeps it on this component once the
        /// load is done.
        /// </summary>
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
        /// Adds stageRec when no entry has the same stage_index, otherwise replaces the first
        /// match. On replacement the old entry's questionRecords list is moved onto stageRec, so
        /// questions recorded before a stage restart survive under the fresh timing and zeroed
        /// marks; the old entry's stageDetailRecords are not carried over.
        /// </summary>
        private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            int index = record.stageRecords.FindIndex(x => (x.stage_index == stageIndex));
            if (index == -1)
                record.stageRecords.Add(stageRec);
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                stageRec.questionRecords = record.stageRecords[index].questionRecords;
                record.stageRecords[index] = stageRec;
            }
        }

        /// <summary>
        /// Inserts or replaces by question_index inside the list held by the stage that
        /// GetStageRecord returns. For a stage with no entry in stageRecords, that stage is the
        /// getter's new fallback object, so the stage should be started with CreateStartStageData
        /// first.
        /// </summary>
        private void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            GameStageRecord stageRec = GetStageRecord(stageIndex);
            List<GameQuestionRecord> questionRecords = stageRec.questionRecords;
            int index = questionRecords.FindIndex(x => (x.question_index == questionIndex)); //Find target var
            if (index == -1)
                questionRecords.Add(qRec);
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                questionRecords[index] = qRec;
            }
        }

        /// <summary>
        /// Returns the first stage entry with a matching stage_index, or null when there is no
        /// session record. On a miss it logs a warning and returns a new GameStageRecord carrying
        /// only stageIndex; that object is not added to stageRecords.
        /// </summary>
        private GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record != null)
            {
                GameStageRecord result;

                int index = record.stageRecords.FindIndex(x => (x.stage_index == stageIndex)); //Find target var
                if (index != -1)
                {
                    result = record.stageRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    result = new GameStageRecord { stage_index = stageIndex };
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Two-step lookup: first the stage by stage_index, then the question by question_index
        /// within it. Each miss logs a warning and substitutes a new object (a stage with
        /// stageIndex, or a question with both indexes), and neither fallback is inserted into any
        /// list. The objects created on the first two lines are overwritten on every path.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord targetStage = new GameStageRecord();
                GameQuestionRecord result = new GameQuestionRecord();

                //get stage record
                int index = record.stageRecords.FindIndex(x => (x.stage_index == stageIndex)); //Find target var
                if (index != -1)
                {
                    targetStage = record.stageRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    targetStage = new GameStageRecord { stage_index = stageIndex };
                }

                // A fallback stage starts with an empty questionRecords list from its constructor,
                // so for a missing stage this search cannot find anything.
                index = targetStage.questionRecords.FindIndex(x => (x.question_index == questionIndex)); //Find in target stage

                if (index != -1)
                {
                    result = targetStage.questionRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    result = new GameQuestionRecord { stage_index = stageIndex, question_index = questionIndex };
                }

                return result;
            }

            return null;
        }
        #endregion

        #region APIs

        /// <summary>
        /// Creates the record.
        /// </summary>
        public void CreateRecord(
            string _scope,
            int _tId,
            string _tName,
            int? startLevel)
        {
            // Builds a new record and replaces any previous one, so all stage, question and input
            // data gathered so far is dropped from the model.
            GameRecord result = new GameRecord();
            result.scope = _scope;
            result.t_id = _tId;
            result.t_name = _tName;
            // isTraining is true only when GameGM's current engine is the training engine;
            // GameGM.instance must be set before this runs.
            result.isTraining = GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false;
            result.start_level = startLevel;
            result.marks = 0; //Initialize mark
            record = result;
        }

        public void SaveStartGameTime(float gameTime)
        {
            if (record != null)
            {
                // Wall-clock time from TimeTool goes to start_datetime, while the passed gameTime
                // goes to start_time; SaveEndGameTime fills the matching end fields.
                record.start_datetime = TimeTool.CurrentTime;
                record.start_time = gameTime;
            }
        }

        /// <summary>
        /// end_time stays null until CreateEndStageRecord, and the three marks fields stay 0 until
        /// SaveStageMarks. Calling this again for the same stage replaces the entry as
        /// SetStartStageRecord describes.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime)
        {
            if (record != null)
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
        /// end_time stays null until CreateEndQuestionRecord; calling again with the same two
        /// indexes replaces the question entry.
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
        /// Sets end_time on the entry GetStageRecord returns, which for a stage never started is
        /// the getter's fallback object.
        /// </summary>
        public void CreateEndStageRecord(int stageIndex, float endTime)
        {
            if (record != null)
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
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                qRec.end_time = endTime;
            }
        }

        /// <summary>
        /// playTime is stored as given; it is not derived from the start and end times.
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
        /// marks is set to 0 only while it is still null, so a total already stored by
        /// SaveGameMarks is kept. endLevel is null when the caller omits it.
        /// </summary>
        public void SaveEndGameResult(int? star, bool active, int? endLevel = null)
        {
            if (record != null)
            {
                if (!record.marks.HasValue)
                {
                    record.marks = 0;
                }
                record.star = star;
                record.active = active;
                record.end_level = endLevel;
            }
        }

        /// <summary>
        /// Call only after CreateRecord, since record is dereferenced directly here. record.stats
        /// then holds the caller's list itself.
        /// </summary>
        public void SaveStats(List<GameStatisticRecord>_stats)
        {
            record.stats = _stats;

            string conStr = string.Empty;
            for (int c = 0; c < record.stats.Count; c++)
            {
                if (c < _stats.Count)
                {
                    conStr += (" " + record.stats[c].type + ":" + _stats[c].value);
                }
            }

        }

        /// <summary>
        /// Overwrites the session total with the value given; it is not summed from the stage
        /// entries.
        /// </summary>
        public void SaveGameMarks(int totalMarks)
        {
            if (record != null)
            {
                record.marks = totalMarks;
            }
        }

        /// <summary>
        /// marks is the stage's own score, totalMarks is kept as marks_cumulative and marksLimit as
        /// marks_limit.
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
        /// Appends one GameInputRecord per call to the flat inputRecords list. Inputs are not
        /// nested under stages; their stage_index and question_index tie them back. action is
        /// stored as the enum member's name via ToString.
        /// </summary>
        public void SaveClick(int stageIndex, int questionIndex, float respTime, float reactTime, string element, InputActions action, bool? isCorrect, List<int> selectedSet, Vector3 startWorldPos)
        {
            if (record != null)
            {
                GameInputRecord inputRec = new GameInputRecord();
                inputRec.stage_index = stageIndex;
                inputRec.question_index = questionIndex;
                inputRec.response_time = respTime;
                inputRec.reaction_time = reactTime;
                inputRec.action = action.ToString();
                inputRec.is_correct = isCorrect;
                inputRec.selected_set = selectedSet;
                inputRec.element = element;

                // Only the x and y of startWorldPos go into the touch record, paired with
                // respTime, and z is dropped. action_detail is replaced by a new one-element list.
                Vector3 sp = startWorldPos;
                ELLEVO.TouchRecord tr = new ELLEVO.TouchRecord() {
                    t = respTime, 
                    p = new ELLEVO.Vector2(sp.x, sp.y) };
                inputRec.action_detail = new List<ELLEVO.TouchRecord>();
                inputRec.action_detail.Add(tr);

                record.inputRecords.Add(inputRec);
            }
        }

        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, Vector2 worldPos)
        {
            Debug.Log("SaveAssortedInput: , _input = " + _input);
        }

        /// <summary>
        /// Same two-step lookup as GetQuestionRecord, but the second search must match both
        /// stage_index and the string element_index. With duplicate entries the first match wins,
        /// and misses return fallback objects that no list holds.
        /// </summary>
        private GameStageDetailRecord GetStageDetailRecord(int stageIndex, string elementIndex)
        {
            if (record != null)
            {
                GameStageRecord targetStage = new GameStageRecord();
                GameStageDetailRecord result = new GameStageDetailRecord();

                //get stage record
                int index = record.stageRecords.FindIndex(x => (x.stage_index == stageIndex)); //Find target var
                if (index != -1)
                {
                    targetStage = record.stageRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    targetStage = new GameStageRecord { stage_index = stageIndex };
                }

                index = targetStage.stageDetailRecords.FindIndex(x => (x.stage_index == stageIndex && x.element_index == elementIndex)); //Find in target stage

                if (index != -1)
                {
                    result = targetStage.stageDetailRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    result = new GameStageDetailRecord { stage_index = stageIndex, element_index = elementIndex };
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Always appends, so two calls for the same attribute index leave two entries with the
        /// same element_index. The key is _attr.index as a string, for example 3 becomes "3".
        /// </summary>
        public void SaveStageDetailRecords(int _stageIndex, float startTime, MushroomAttrRecord _attr)
        {
            if (record != null)
            {
                GameStageRecord stageRec = GetStageRecord(_stageIndex);

                GameStageDetailRecord stageDetailRec = new GameStageDetailRecord();
                stageDetailRec.stage_index = _stageIndex;
                stageDetailRec.element_index = _attr.index.ToString();

                stageDetailRec.start_time = startTime;
                stageDetailRec.mushroom_attr = _attr;


                stageRec.stageDetailRecords.Add(stageDetailRec);

            }
        }

        /// <summary>
        /// The answer list is stored by reference, so later changes the caller makes to
        /// playerAnswer show up in the record.
        /// </summary>
        public void SaveEndQuestionRemainData(int stageIndex, int questionIndex, bool? isCorrect, List<int> playerAnswer)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                qRec.play_ans = playerAnswer;
                qRec.is_correct = isCorrect;
            }
        }

        /// <summary>
        /// elementIndex goes through ToString so it compares equal to the key
        /// SaveStageDetailRecords wrote; index 3 matches "3".
        /// </summary>
        public void SaveStageDetailEndTime(int stageIndex, int? elementIndex, float endTime)
        {
            if (record != null)
            {
                GameStageDetailRecord stageRec = GetStageDetailRecord(stageIndex, elementIndex.ToString());
                stageRec.end_time = endTime;
            }
        }

        #endregion
    }

    /// <summary>
    /// The constructor creates both lists, so Add and FindIndex on a record built here never meet a
    /// null list.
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
    /// Both lists start empty; SaveClick replaces action_detail with its own one-element list
    /// anyway.
    /// </summary>
    public class GameInputRecord : GameInputRecordBase
    {
        public GameInputRecord()
        {
            action_detail = new List<ELLEVO.TouchRecord>();
            selected_set = new List<int>();
        }

		public float? response_time{get;set;}
		public float? reaction_time{get;set;}
		public string action{get;set;}
		public string element{get;set;}
		public List<int>selected_set{get;set;}
		public bool? is_correct{get;set;}
		public List<ELLEVO.TouchRecord> action_detail{get;set;}
    }

    /// <summary>
    /// Both child lists start empty, so lookups into a newly created stage simply miss.
    /// </summary>
    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord()
        {
            questionRecords = new List<GameQuestionRecord>();
            stageDetailRecords = new List<GameStageDetailRecord>();
        }

		public List<GameQuestionRecord> questionRecords{get;set;}
		public List<GameStageDetailRecord> stageDetailRecords{get;set;}
    }

    public class GameQuestionRecord : GameQuestionRecordBase
    {
        public GameQuestionRecord()
        {
            play_ans = new List<int>();
        }

		public bool? is_correct{get;set;}
		public List<int> play_ans{get;set;}
    }

    /// <summary>
    /// element_index is a string key that SaveStageDetailRecords and SaveStageDetailEndTime both
    /// build from an integer with ToString.
    /// </summary>
    public class GameStageDetailRecord : GameStageDetailRecordBase
    {
        public GameStageDetailRecord()
        {
            
        }
		public float? start_time{get;set;}
		public float? end_time{get;set;}
		public string element_index{get;set;}
		public MushroomAttrRecord mushroom_attr{get;set;}
    }

    /// <summary>
    /// Holds a grid size and a list of stage detail records; the constructor starts the list empty.
    /// </summary>
    public class QuestionData
    {
        public int grid_row;
        public int grid_column;
        public List<GameStageDetailRecord> detail_datas;

        public QuestionData()
        {
            detail_datas = new List<GameStageDetailRecord>();
        }
    }
}
