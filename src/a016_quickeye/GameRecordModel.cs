/*
 * Builds and fills the GameRecord for one session through a shared instance. CreateRecord must run
 * first, because most public methods do nothing while record is null. Stage, question and detail
 * entries are found by their stored indexes. The start methods add or replace entries, and the end
 * and save methods look entries up and set fields on what they find. When a lookup misses, the
 * getters hand back a new entry that is not placed in the record, so writes to it are not kept.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using System.Dynamic;
using ELLEVO;

namespace a016_quickeye
{
    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        /// <summary>
        /// The record for the current session. CreateRecord replaces it with a fresh one, dropping
        /// any previous contents.
        /// </summary>
        public GameRecord record { get; set; }

        /// <summary>
        /// Start, Awake and OnLevelWasLoaded all point instance at this component, so the last one
        /// to run any of them becomes the shared instance.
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
        /// Adds stageRec when no stage has that stage_index. Otherwise stageRec replaces the old
        /// entry at the same list position, but first takes over its questionRecords, so
        /// re-creating a stage keeps its questions. Its layout and detail lists are the new, empty
        /// ones.
        /// </summary>
        private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            int index = record.stageRecords.FindIndex(x => (x.stage_index) == stageIndex);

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
        /// The stage lookup goes through GetStageRecord, so if the stage is missing, the question
        /// is added to a detached stage and is not kept. A question with a matching question_index
        /// is replaced outright.
        /// </summary>
        private void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            GameStageRecord stageRec = GetStageRecord(stageIndex);
            List<GameQuestionRecord> queRecords = stageRec.questionRecords;
            int index = queRecords.FindIndex(x => (x.question_index) == questionIndex);

            if (index == -1)
            {
                queRecords.Add(qRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                queRecords[index] = qRec;
            }
        }

        /// <summary>
        /// Returns the stored stage whose stage_index equals stageIndex. On a miss it returns a new
        /// record carrying only the index, and that record is not added to stageRecords. Returns
        /// null only when no session record exists.
        /// </summary>
        private GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRec;

                int index = record.stageRecords.FindIndex(x => (x.stage_index) == (stageIndex));

                if (index != -1)
                {
                    stageRec = record.stageRecords[index];

                    return stageRec;
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                    stageRec = new GameStageRecord { stage_index = stageIndex };

                    return stageRec;
                }

            }

            return null;
        }

        /// <summary>
        /// Finds the stage as GetStageRecord does, then finds the question by question_index inside
        /// it. A miss at either level yields a new question record with both indexes set but stored
        /// nowhere, so values written to it are lost.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRec = new GameStageRecord();
                GameQuestionRecord queRec = new GameQuestionRecord();

                int index = record.stageRecords.FindIndex(x => (x.stage_index) == (stageIndex));

                if (index != -1)
                {
                    stageRec = record.stageRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                    stageRec = new GameStageRecord { stage_index = stageIndex };
                }

                index = stageRec.questionRecords.FindIndex(x => (x.question_index) == (questionIndex));

                if (index != -1)
                {
                    queRec = stageRec.questionRecords[index];

                    return queRec;
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                    queRec = new GameQuestionRecord { stage_index = stageIndex, question_index = questionIndex };

                    return queRec;
                }

            }

            return null;
        }

        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            GameRecord gameRec = new GameRecord();

            gameRec.scope = _scope;
            gameRec.t_id = _tId;
            gameRec.t_name = _tName;
            // True only when the engine reported by GameGM is the training engine.
            gameRec.isTraining = (GameGM.instance.currentGameEngine == GameController.GameEngine.training) ? true : false;
            gameRec.start_level = startLevel;
            // Marks start at 0 until SaveGameMarks overwrites them with the total.
            gameRec.marks = 0;

            record = gameRec;
        }

        public void SaveStartGameTime(float gameTime)
        {
            if (record != null)
            {
                // start_datetime takes the wall-clock time from TimeTool, while start_time keeps
                // the in-game time passed in.
                record.start_datetime = TimeTool.CurrentTime;
                record.start_time = gameTime;
            }
        }

        public void CreateStartStageData(int stageIndex, float startTime)
        {
            if (record != null)
            {
                GameStageRecord stageRec = new GameStageRecord();

                stageRec.stage_index = stageIndex;
                stageRec.start_time = startTime;
                stageRec.end_time = null;
                // New stages start with zero marks, and SaveStageMarks fills in real values later.
                stageRec.marks = 0;
                stageRec.marks_cumulative = 0;
                stageRec.marks_limit = 0;

                SetStartStageRecord(stageIndex, stageRec);
            }
        }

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
        /// Sets end_time on the stored stage; if no stage has this index, the time is set on a
        /// detached record.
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
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);

                qRec.end_time = endTime;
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
        /// Turns a null marks value into 0 and otherwise leaves it alone. star and end_level may be
        /// null, and endLevel defaults to null.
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
        /// Replaces the stats list with the given one. Unlike the other savers it reads record
        /// without a null check, so CreateRecord must have run.
        /// </summary>
        public void SaveStats(List<GameStatisticRecord> _stats)
        {
            record.stats = _stats;
            string stats = string.Empty;

            for (int i = 0; i < record.stats.Count; i++)
            {
                if (i < _stats.Count)
                {
                    stats += " " + record.stats[i].type + ":" + _stats[i].value;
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
        /// Appends a new input entry on every call, so repeated clicks on one cell give several
        /// entries. The cell index becomes element and the cell's answer becomes value, both as
        /// strings. A single touch point stores responseTime as its time and the x and y of
        /// inGamePos, dropping z.
        /// </summary>
        public void SaveCellClick(int stageIndex, int questionIndex, float responseTime, float reactTime, CellAttr _attr, float honeyRemain, float honeyAdded, bool isCorrect, UnityEngine.Vector3 inGamePos)
        {
            if (record != null)
            {
                GameInputRecord inputRec = new GameInputRecord();

                inputRec.response_time = responseTime;
                inputRec.reaction_time = reactTime;
                inputRec.stage_index = stageIndex;
                inputRec.question_index = questionIndex;
                inputRec.action = InputActions.click.ToString();
                inputRec.element = _attr.cellIndex.ToString();
                inputRec.value = _attr.ans.ToString();
                inputRec.honey_added = honeyAdded;
                inputRec.honey_remaining = honeyRemain;
                inputRec.is_correct = isCorrect;
                inputRec.action_detail = new List<TouchRecord>();
                UnityEngine.Vector3 _inGamePos = inGamePos;
                // This local named record shadows the field, which is why the append below goes
                // through this.record.
                TouchRecord record = new TouchRecord { t = responseTime, p = new ELLEVO.Vector2(_inGamePos.x, _inGamePos.y) };
                inputRec.action_detail.Add(record);
                this.record.inputRecords.Add(inputRec);
            }
        }

        /// <summary>
        /// Same shape as SaveCellClick, but uses the bird action, the bird index as element and the
        /// caller's string as value, with is_correct set to null.
        /// </summary>
        public void SaveBirdClick(int stageIndex, int questionIndex, float responseTime, float reactTime, string _value, int _birdIndex, float honeyRemain, float honeyAdded, UnityEngine.Vector3 inGamePos)
        {
            if (record != null)
            {
                GameInputRecord inputRec = new GameInputRecord();

                inputRec.response_time = responseTime;
                inputRec.reaction_time = reactTime;
                inputRec.stage_index = stageIndex;
                inputRec.question_index = questionIndex;
                inputRec.action = InputActions.click_bird.ToString();
                inputRec.element = _birdIndex.ToString();
                inputRec.value = _value;
                inputRec.honey_added = honeyAdded;
                inputRec.honey_remaining = honeyRemain;
                inputRec.is_correct = null;
                inputRec.action_detail = new List<TouchRecord>();
                UnityEngine.Vector3 _inGamePos = inGamePos;
                TouchRecord record = new TouchRecord { t = responseTime, p = new ELLEVO.Vector2(_inGamePos.x, _inGamePos.y) };
                inputRec.action_detail.Add(record);
                this.record.inputRecords.Add(inputRec);
            }
        }

        /// <summary>
        /// Only logs the input; nothing is written to the record.
        /// </summary>
        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, UnityEngine.Vector2 worldPos)
        {
            Debug.Log("SaveAssortedInput: , _input = " + _input);
        }

        /// <summary>
        /// Matches the last entry whose element and action strings equal the given ones, so with
        /// repeated clicks on one cell, marks go to the latest click. The fallback entry is
        /// detached and always has the click action.
        /// </summary>
        private GameInputRecord GetInputRecord(InputActions _action, int? cellIndex)
        {
            if (record != null)
            {
                GameInputRecord inputRec = new GameInputRecord();

                int index = record.inputRecords.FindLastIndex(x => (x.element == cellIndex.ToString()) && (x.action == _action.ToString()));

                if (index != -1)
                {
                    inputRec = record.inputRecords[index];

                    return inputRec;
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                    inputRec = new GameInputRecord { element = cellIndex.ToString(), action = InputActions.click.ToString() };

                    return inputRec;
                }

            }
            return null;
        }

        /// <summary>
        /// Finds the stage by stage_index, then the first detail entry whose element_index string
        /// and element_type both match. A miss at either level returns a new detail record that is
        /// not stored, so marks or end values written to it are not kept.
        /// </summary>
        private GameStageDetailRecord GetGameStageDetailRecord(int? stageIndex, int? cellIndex, string elementType)
        {
            if (record != null)
            {
                GameStageRecord stageRec = new GameStageRecord();
                GameStageDetailRecord inputRec = new GameStageDetailRecord();

                int index = record.stageRecords.FindIndex(x => (x.stage_index) == (stageIndex));

                if (index != -1)
                {
                    stageRec = record.stageRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                    stageRec = new GameStageRecord { stage_index = stageIndex };
                }

                index = stageRec.stageDetailRecords.FindIndex(x => ((x.element_index) == cellIndex.ToString()) && ((x.element_type) == elementType));

                if (index != -1)
                {
                    inputRec = stageRec.stageDetailRecords[index];

                    return inputRec;
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                    inputRec = new GameStageDetailRecord { stage_index = stageIndex, element_type = elementType, element_index = cellIndex.ToString() };

                    return inputRec;
                }

            }
            return null;
        }

        /// <summary>
        /// Builds a cell detail entry whose end values stay null until CreateEndCellStageDetail
        /// fills them. The stage is taken by list position, record.stageRecords[stageIndex], not by
        /// stage_index. Stages must therefore sit at positions equal to their index, as they do
        /// when CreateStartStageData adds stages 0, 1, 2 in order. An index past the end throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void CreateStartCellStageDetail(int stageIndex, int cellIndex, CellAttrRecord _attr, float startHoney, float startTime)
        {
            if (record != null)
            {
                GameStageDetailRecord stageRec = new GameStageDetailRecord();

                stageRec.stage_index = stageIndex;
                stageRec.start_time = startTime;
                stageRec.end_time = null;
                stageRec.element_type = "cell";
                stageRec.element_index = cellIndex.ToString();
                stageRec.start_honey = startHoney;
                stageRec.bird_attr = null;
                stageRec.cell_attr = _attr;

                List<GameStageDetailRecord> stageDetailRecords = record.stageRecords[stageIndex].stageDetailRecords;
                List<GameStageDetailRecord> detailRecords = stageDetailRecords.FindAll(x => (x.element_type) == ("cell"));
                // Because the search runs over a filtered list of cell entries, index is a
                // position in detailRecords, not in stageDetailRecords. IndexOf maps the matched
                // entry back to its real position before replacing it. For example, with entries
                // [bird 0, cell 4], cell 4 is at 0 in the filtered list but at 1 in the full list.
                int index = detailRecords.FindIndex(x => (x.element_index) == (cellIndex.ToString()));

                int index2 = -99;
                if (index == -1)
                {
                    stageDetailRecords.Add(stageRec);
                }
                else
                {
                    index2 = stageDetailRecords.IndexOf(detailRecords[index]);
                    Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                    stageDetailRecords[index2] = stageRec;
                }
            }
        }

        /// <summary>
        /// Mirrors CreateStartCellStageDetail for birds. It uses the same position-based stage
        /// access and the same replace-by-element-index rule, limited to entries of type "bird".
        /// </summary>
        public void CreateStartBirdStageDetail(int stageIndex, int birdIndex, BirdAttrRecord _attr, float startHoney, float startTime)
        {
            if (record != null)
            {
                GameStageDetailRecord stageRec = new GameStageDetailRecord();

                stageRec.stage_index = stageIndex;
                stageRec.start_time = startTime;
                stageRec.end_time = null;
                stageRec.element_type = "bird";
                stageRec.element_index = birdIndex.ToString();
                stageRec.start_honey = startHoney;
                stageRec.bird_attr = _attr;
                stageRec.cell_attr = null;

                List<GameStageDetailRecord> stageDetailRecords = record.stageRecords[stageIndex].stageDetailRecords;
                List<GameStageDetailRecord> detailRecords = stageDetailRecords.FindAll(x => (x.element_type) == ("bird"));
                int index = detailRecords.FindIndex(x => (x.element_index) == (birdIndex.ToString()));

                int index2 = -99;
                if (index == -1)
                {
                    stageDetailRecords.Add(stageRec);
                }
                else
                {
                    index2 = stageDetailRecords.IndexOf(detailRecords[index]);
                    Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                    stageDetailRecords[index2] = stageRec;
                }
            }
        }

        /// <summary>
        /// Looks up the bird entry by index and type, then stores the end time and honey, with
        /// is_correct set to null.
        /// </summary>
        public void CreateEndBirdStageDetail(int stageIndex, float endTime, float _endHoney, int elementIndex)
        {
            Debug.Log("Create End Question Record");
            if (record != null)
            {
                GameStageDetailRecord stageRec = GetGameStageDetailRecord(stageIndex, elementIndex, "bird");

                stageRec.end_time = endTime;
                stageRec.end_honey = _endHoney;
                stageRec.is_correct = null;
            }
        }

        /// <summary>
        /// Same as the bird version, but keyed on type "cell" and storing the caller's isCorrect,
        /// which may be null.
        /// </summary>
        public void CreateEndCellStageDetail(int stageIndex, bool? isCorrect, float endTime, float _endHoney, int elementIndex)
        {
            if (record != null)
            {
                GameStageDetailRecord stageRec = GetGameStageDetailRecord(stageIndex, elementIndex, "cell");
                
                stageRec.end_time = endTime;
                stageRec.end_honey = _endHoney;
                stageRec.is_correct = isCorrect;
            }
        }

        /// <summary>
        /// honey is not nullable but honeyAdded is, so end_honey always gets a number while
        /// honey_added may be set to null.
        /// </summary>
        public void SaveEndQuestionRecordRemainData(int stageIndex, int questionIndex, bool? isCorrect, int? playerAns, float honey, float? honeyAdded)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);

                qRec.is_correct = isCorrect;
                qRec.end_honey = honey;
                qRec.player_ans = playerAns;
                qRec.honey_added = honeyAdded;
            }
        }

        /// <summary>
        /// Copies the three QuestionData values onto the question entry. CreateStartQuestionData
        /// must have added that entry first, or the values land on a detached record.
        /// </summary>
        public void SaveStartQuestionRecordRemainData(int stageIndex, int questionIndex, QuestionData qData)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);

                qRec.correct_ans = qData.correctAns;
                qRec.start_honey = qData.startHoney;
                qRec.question = qData.question.ToString();
            }
        }

        /// <summary>
        /// The stage's layout becomes the caller's list object itself, so later changes to that
        /// list show in the record.
        /// </summary>
        public void SaveStageRemainData(int stageIndex, List<int> layout)
        {
            if (record != null)
            {
                GameStageRecord stageRec = GetStageRecord(stageIndex);

                stageRec.layout = layout;
            }
        }

        /// <summary>
        /// Marks go to the first cell detail entry with this element index in the stage.
        /// </summary>
        public void SaveCellMarks(int stageIndex, int cellIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameStageDetailRecord inputRec = GetGameStageDetailRecord(stageIndex, cellIndex, "cell");

                inputRec.marks = marks;
                inputRec.marks_cumulative = totalMarks;
                inputRec.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// stageIndex is not used in the lookup, so the latest click on this cell index in any
        /// stage receives the marks.
        /// </summary>
        public void SaveClickMarks(int stageIndex, int cellIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameInputRecord inputRec = GetInputRecord(InputActions.click, cellIndex);

                inputRec.marks = marks;
                inputRec.marks_cumulative = totalMarks;
                inputRec.marks_limit = marksLimit;
            }
        }
    }
}
