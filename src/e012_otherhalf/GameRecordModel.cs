/*
 * Builds one in-memory GameRecord for a play session. CreateRecord starts it, then the stage,
 * question, mark and input calls fill a tree of stage records that hold question records, plus a
 * flat list of input records. Apart from SaveStats, the public save methods skip their work while
 * record is null. Start methods add or replace entries by stage and question index, and the end
 * and mark methods locate entries through GetStageRecord and GetQuestionRecord. Drag input is
 * spread over SaveStartDrag, SaveDragging and SaveEndDrag, all of which act on the last entry of
 * inputRecords.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ELLEVO;
using UnityEngine;

namespace e012_otherhalf
{
    public class GameRecordModel:GameRecordModelBase<GameRecordModel>
    {
        /// <summary>
        /// Null until CreateRecord runs; each CreateRecord call replaces it and drops every stage
        /// and input gathered so far.
        /// </summary>
        public GameRecord record { get; set; }

        public GameRecordModel()
        {

        }
        /// <summary>
        /// Awake, Start and each level load all point the inherited instance at this component, so
        /// whichever of these runs last decides which model instance refers to.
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
        /// Appends stageRec unless a stage with the same stage_index already exists. In that case
        /// stageRec takes the old slot and inherits the old questionRecords list, so the questions
        /// survive a restart. Example: stages [0, 1], called with 1 → slot 1 is replaced, its
        /// question list moves onto stageRec, and the list still holds two stages.
        /// </summary>
        void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            int foundedIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
            if (foundedIndex == -1)
            {
                record.stageRecords.Add(stageRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                stageRec.questionRecords = record.stageRecords[foundedIndex].questionRecords;
                record.stageRecords[foundedIndex] = stageRec;
            }
        }
        /// <summary>
        /// Same add-or-replace rule one level down: a repeated question_index keeps the old
        /// questionDetailRecords on the new record. The stage comes from GetStageRecord, so if that
        /// stage was never started, the question goes onto a temporary stage that is not in
        /// stageRecords and is not kept.
        /// </summary>
        void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            GameStageRecord gameStageRecord = GetStageRecord(stageIndex);
            List<GameQuestionRecord> currentQRecord = gameStageRecord.questionRecords;

            int foundedIndex = currentQRecord.FindIndex(x => x.question_index == questionIndex);
            if (foundedIndex == -1)
            {
                currentQRecord.Add(qRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords = currentQRecord[foundedIndex].questionDetailRecords;
                currentQRecord[foundedIndex] = qRec;
            }
        }

        /// <summary>
        /// Returns the stored stage with this index. When none matches, it returns a new
        /// GameStageRecord that is never added to stageRecords, so anything a caller writes into it
        /// does not reach record. Returns null only when record is null.
        /// </summary>
        GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record != null)
            {
                GameStageRecord gameStageRecord;
                int listIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (listIndex != -1)
                {
                    gameStageRecord = record.stageRecords[listIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    gameStageRecord = new GameStageRecord()
                    {
                        stage_index = stageIndex
                    };
                }

                return gameStageRecord;
            }
            return null;
        }
        /// <summary>
        /// Two-step lookup: it finds the stage as GetStageRecord does, then the question inside
        /// that stage. A miss at either level yields a fresh object that is not inserted, so caller
        /// writes are not kept. Example: stage 2 exists but holds no question 5 → a detached record
        /// with stage_index 2 and question_index 5 is returned.
        /// </summary>
        GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord gameStageRecord = new GameStageRecord();
                GameQuestionRecord gameQuestionRecord = new GameQuestionRecord();

                int listIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (listIndex != -1)
                {
                    gameStageRecord = record.stageRecords[listIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    gameStageRecord = new GameStageRecord()
                    {
                        stage_index = stageIndex
                    };
                }
                listIndex = gameStageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (listIndex != -1)
                {
                    gameQuestionRecord = gameStageRecord.questionRecords[listIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    gameQuestionRecord = new GameQuestionRecord() {
                        stage_index = stageIndex,
                        question_index = questionIndex
                    };

                }
                return gameQuestionRecord;
            }
            return null;
        }

        /// <summary>
        /// Replaces any previous record. isTraining is true only when GameGM's current engine is
        /// the training engine, and marks start at 0.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            this.record = new GameRecord () {
                scope = _scope,
                t_id = _tId,
                t_name = _tName,
                isTraining = GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false,

                start_level = startLevel,
                marks = 0
            };
        }

        /// <summary>
        /// Stores two clocks: a wall-clock stamp from TimeTool.CurrentTime and the caller's in-game
        /// time.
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
        /// end_time and the marks start cleared. A second call for the same stage index replaces
        /// the stage but keeps its question list, as SetStartStageRecord does.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime)
        {
            if (record != null)
            {
                GameStageRecord rec = new GameStageRecord() {
                    stage_index = stageIndex,
                    start_time = startTime,
                    end_time = null,
                    marks = 0,
                    marks_cumulative = 0,
                    marks_limit = 0
                };
                SetStartStageRecord(stageIndex, rec);
            }
        }

        /// <summary>
        /// The stage must already be started for this question to be stored.
        /// </summary>
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime)
        {
            if (record != null)
            {
                GameQuestionRecord questionRecord = new GameQuestionRecord() {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    start_time = startTime,
                    end_time = null
                };
                SetStartQuestionRecord(stageIndex, questionIndex, questionRecord);
            }
        }

        /// <summary>
        /// Takes effect only for a stage created by CreateStartStageData; otherwise the end time
        /// lands on a detached record.
        /// </summary>
        public void CreateEndStageRecord(int stageIndex, float endTime)
        {
            if (record != null)
            {
                GameStageRecord gameStageRecord = GetStageRecord(stageIndex);
                gameStageRecord.end_time = endTime;
            }
        }

        /// <summary>
        /// Logs on every call, even when record is null. For the end time to be kept, both the
        /// stage and the question must already exist.
        /// </summary>
        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
        {
            Debug.Log("Create End Question Record");
            if (record != null)
            {
                GameQuestionRecord gameQuestionRec = GetQuestionRecord(stageIndex, questionIndex);
                gameQuestionRec.end_time = endTime;
            }
        }
        /// <summary>
        /// Like the start method, stores both a wall-clock stamp and the caller's game time;
        /// playTime is taken as given.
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
        /// star and endLevel overwrite earlier values, and null is accepted for both. marks is only
        /// changed from null to 0, never otherwise.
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
        /// Must follow CreateRecord, because record is used here without a null check. The caller's
        /// list is stored by reference, so later changes to it show in the record.
        /// </summary>
        public void SaveStats(List<GameStatisticRecord> _stats) {
            record.stats = _stats;

            string s = string.Empty;
            for (int i = 0; i < record.stats.Count; i++) {
                if (i < _stats.Count) {
                    s = s + " " + record.stats[i].type + ":" + _stats[i].value;
                }
            }
        }
        /// <summary>
        /// Overwrites the session total. Stage and question totals are stored separately by the two
        /// methods below.
        /// </summary>
        public void SaveGameMarks(int totalMarks)
        {
            if (record != null)
            {
                record.marks = totalMarks;
            }
        }
        /// <summary>
        /// The three values overwrite earlier ones. They reach record only if the stage was
        /// started; otherwise the lookup returns a detached stage.
        /// </summary>
        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameStageRecord gameStageRecord = GetStageRecord(stageIndex);
                gameStageRecord.marks = marks;
                gameStageRecord.marks_cumulative = totalMarks;
                gameStageRecord.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Same pattern as SaveStageMarks, but on the question record, which must already exist
        /// within a started stage.
        /// </summary>
        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameQuestionRecord gameQuestionRecord = GetQuestionRecord(stageIndex, questionIndex);
                gameQuestionRecord.marks = marks;
                gameQuestionRecord.marks_cumulative = totalMarks;
                gameQuestionRecord.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Opens a drag entry. action is the string form of InputActions.drag, element is the fish
        /// group id as text, end_grid_index stays null until SaveEndDrag, and the touch list is
        /// seeded with the start point. Only x and y of startPos are kept. The entry is appended,
        /// so it becomes the last entry that SaveDragging and SaveEndDrag inspect.
        /// </summary>
        public void SaveStartDrag(int stageIndex, int questionIndex, float startTime, UnityEngine.Vector3 startPos, float reactTime, int fishGroupId, int startGrid)
        {
            if (record != null)
            {
                GameInputRecord inputRecord = new GameInputRecord()
                {
                    response_time = startTime,
                    reaction_time = reactTime,
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    action = InputActions.drag.ToString(),
                    element = fishGroupId.ToString(),
                    start_grid_index = startGrid,
                    end_grid_index = null
                };

                TouchRecord touchRecord = new TouchRecord() {
                    t = startTime,
                    p = new ELLEVO.Vector2(startPos.x, startPos.y)
                };

                inputRecord.action_detail = new List<TouchRecord>();
                inputRecord.action_detail.Add(touchRecord);
                record.inputRecords.Add(inputRecord);
            }
        }

        /// <summary>
        /// Adds a point to the last input entry only when that entry has the same stage, question
        /// and fish group and its action still parses as drag; otherwise the point is dropped. If
        /// inputRecords is empty the index is -1 and this throws. The element must parse as an int
        /// and the action as an InputActions name, or Parse throws.
        /// </summary>
        public void SaveDragging(int stageIndex, int questionIndex, int fishGroupId, float currentTime, UnityEngine.Vector3 worldPos)
        {
            if (record != null)
            {
                var latestInputRecord = record.inputRecords[record.inputRecords.Count - 1];
                if (latestInputRecord.stage_index == stageIndex
                    && latestInputRecord.question_index == questionIndex
                    && int.Parse(latestInputRecord.element) == fishGroupId
                    && (InputActions)Enum.Parse(typeof(InputActions), record.inputRecords[record.inputRecords.Count - 1].action) == InputActions.drag)
                {
                    TouchRecord touchRecord = new TouchRecord() {
                        t = currentTime,
                        p = new ELLEVO.Vector2(worldPos.x, worldPos.y)
                    };
                    record.inputRecords[record.inputRecords.Count - 1].action_detail.Add(touchRecord);
                }
            }
        }

        /// <summary>
        /// Closes a drag opened by SaveStartDrag, using the same match test as SaveDragging. It
        /// sets end_grid_index, switches action to drag_error when isError is set, and appends the
        /// final point. After an error end the action no longer parses as drag, so later calls on
        /// that entry are ignored. After a normal end the action stays drag and would still match.
        /// </summary>
        public void SaveEndDrag(int stageIndex, int questionIndex, int fishGroupId, float currentTime, int endGrid, UnityEngine.Vector3 worldPos, bool isError)
        {
            if (record != null)
            {
                var simplifyRec = record.inputRecords[record.inputRecords.Count - 1];

                if (simplifyRec.stage_index == stageIndex 
                    && simplifyRec.question_index == questionIndex
                    && int.Parse(simplifyRec.element) == fishGroupId
                    && (InputActions)Enum.Parse(typeof(InputActions), simplifyRec.action) == InputActions.drag)
                {
                    
                    simplifyRec.end_grid_index = endGrid;

                    //Update action
                    if (isError)
                    {
                        simplifyRec.action = InputActions.drag_error.ToString();
                    }

                    TouchRecord touchRecord = new TouchRecord()
                    {
                        t = currentTime,
                        p = new ELLEVO.Vector2(worldPos.x, worldPos.y)
                    };

                    simplifyRec.action_detail.Add(touchRecord);
                }
            }
        }

        /// <summary>
        /// Stores a click as one complete entry with exactly two points, start then end, whereas
        /// drags grow point by point.
        /// </summary>
        public void SaveClick(int stageIndex, int questionIndex, 
            float startTime, float endTime, float reactTime, 
            int fishGroupId, int startGrid, int endGrid,
            UnityEngine.Vector3 startWorldPos, UnityEngine.Vector3 endWorldPos)
        {
            if (record != null)
            {
                GameInputRecord inputRecord = new GameInputRecord()
                {
                    response_time = startTime,
                    reaction_time = reactTime,
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    action = InputActions.click.ToString(),
                    element = fishGroupId.ToString(),
                    start_grid_index = startGrid,
                    end_grid_index = endGrid
                };

                TouchRecord touchRecord = new TouchRecord() {
                    t = startTime,
                    p = new ELLEVO.Vector2(startWorldPos.x, startWorldPos.y)
                };
                inputRecord.action_detail = new List<TouchRecord>();
                inputRecord.action_detail.Add(touchRecord);

                touchRecord = new TouchRecord() {
                    t = endTime,
                    p = new ELLEVO.Vector2(endWorldPos.x, endWorldPos.y)
                };
                inputRecord.action_detail.Add(touchRecord);

                record.inputRecords.Add(inputRecord);
            }
        }
        /// <summary>
        /// Writes a whole drag_error entry in one call with the same two-point layout as SaveClick.
        /// This is separate from SaveEndDrag, which marks drag_error on an existing entry instead.
        /// </summary>
        public void SaveDragError(int stageIndex, int questionIndex,
            float startTime, float endTime, float reactTime,
            int fishGroupId, int startGrid, int endGrid,
            UnityEngine.Vector3 startWorldPos, UnityEngine.Vector3 endWorldPos)
        {
            if (record != null)
            {
                GameInputRecord inputRecord = new GameInputRecord()
                {
                    response_time = startTime,
                    reaction_time = reactTime,
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    action = InputActions.drag_error.ToString(),
                    element = fishGroupId.ToString(),
                    start_grid_index = startGrid,
                    end_grid_index = endGrid
                };

                TouchRecord touchRecord = new TouchRecord() {
                    t = startTime,
                    p = new ELLEVO.Vector2(startWorldPos.x, startWorldPos.y)
                };
                inputRecord.action_detail = new List<TouchRecord>();
                inputRecord.action_detail.Add(touchRecord);

                touchRecord = new TouchRecord() {
                    t = endTime,
                    p = new ELLEVO.Vector2(endWorldPos.x, endWorldPos.y)
                };
                inputRecord.action_detail.Add(touchRecord);

                record.inputRecords.Add(inputRecord);
            }
        }

        /// <summary>
        /// Same two-point layout as SaveClick, with the action set to click_error.
        /// </summary>
        public void SaveClickError(int stageIndex, int questionIndex,
            float startTime, float endTime, float reactTime,
            int fishGroupId, int startGrid, int endGrid,
            UnityEngine.Vector3 startWorldPos, UnityEngine.Vector3 endWorldPos)
        {
            if (record != null)
            {
                GameInputRecord inputRecord = new GameInputRecord()
                {
                    response_time = startTime,
                    reaction_time = reactTime,
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    action = InputActions.click_error.ToString(),
                    element = fishGroupId.ToString(),
                    start_grid_index = startGrid,
                    end_grid_index = endGrid
                };

                TouchRecord touchRecord = new TouchRecord() {
                    t = startTime,
                    p = new ELLEVO.Vector2(startWorldPos.x, startWorldPos.y)
                };
                inputRecord.action_detail = new List<TouchRecord>();
                inputRecord.action_detail.Add(touchRecord);

                touchRecord = new TouchRecord() {
                    t = endTime,
                    p = new ELLEVO.Vector2(endWorldPos.x, endWorldPos.y)
                };
                inputRecord.action_detail.Add(touchRecord);

                record.inputRecords.Add(inputRecord);
            }
        }

        /// <summary>
        /// Only logs the input; nothing is stored in record.
        /// </summary>
        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, UnityEngine.Vector2 worldPos)
        {
            Debug.Log("SaveAssortedInput: , _input = " + _input);
        }

        /// <summary>
        /// Copies the grid size and appends every detail of theQuestion onto the stored question
        /// record. Calling it twice for the same question appends the details twice. The question
        /// must already exist, otherwise everything goes onto a detached record.
        /// </summary>
        public void SaveQuestionSettings(int stageIndex, int questionIndex, QuestionData theQuestion) {
			if(record != null)
			{
                GameQuestionRecord gameQuestionRecord = GetQuestionRecord(stageIndex, questionIndex);
				gameQuestionRecord.grid_row = theQuestion.grid_row;
				gameQuestionRecord.grid_column = theQuestion.grid_column;

                FillDetailsToRecord(ref gameQuestionRecord, theQuestion);
			}
		}

		/// <summary>
		/// Adds the detail objects themselves, so later changes to QuestionData's details also show
		/// in the record. Each element_index must be an integer string; otherwise int.Parse throws
		/// FormatException before that item is added.
		/// </summary>
		void FillDetailsToRecord(ref GameQuestionRecord gameQuestionRecord, QuestionData data)
		{
            for (int i = 0; i < data.detail_datas.Count; i++ )
            {
                var elementIndex = int.Parse(data.detail_datas[i].element_index);
                gameQuestionRecord.questionDetailRecords.Add(data.detail_datas[i]);
            }
		}

		/// <summary>
		/// Stores isCorrect as given; passing null clears a result saved earlier.
		/// </summary>
		public void SaveEndQuestionResult (int stageIndex, int questionIndex, bool? isCorrect)
		{
			if(record != null)
			{
                GameQuestionRecord gameQuestionRec = GetQuestionRecord(stageIndex, questionIndex);
				if (isCorrect != null)
                    gameQuestionRec.is_correct = isCorrect;
                else
                    gameQuestionRec.is_correct = null;
            }
		}
    }

    /// <summary>
    /// Serializable holder for one fish group's attributes, reached through
    /// GameQuestionDetailRecord.fishgroup_attr. Its fishes list starts empty.
    /// </summary>
    [System.Serializable]
    public class FishGroupAttrRecord
    {
        public int type;
        public int grid_index;
        public int group_index;
        public List<FishQuestionRecord> fishes;

        public FishGroupAttrRecord(){
            fishes = new List<FishQuestionRecord>();
        }
    }

    /// <summary>
    /// One entry of FishGroupAttrRecord.fishes, holding two integer indices.
    /// </summary>
    [System.Serializable]
    public class FishQuestionRecord
    {
        public int pattern_index;
        public int color_index;

        public FishQuestionRecord()
        {
        }
    }
}
