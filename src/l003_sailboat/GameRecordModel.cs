/*
 * Builds one GameRecord per play session as a tree: stage records hold question records, which
 * hold detail records, while input records sit in a flat list on the game record. CreateRecord
 * starts the tree and the CreateStart... methods add stage and question nodes. Later Save... and
 * CreateEnd... calls look nodes up by stage and question index and fill in times, marks and
 * answers. Most public methods do nothing when no record exists. Lookups take the first match, and
 * several return a detached node or null when the target is missing, so creation calls must come
 * before the matching updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace l003_sailboat
{
    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        public GameRecord record { get; set; }

        /// <summary>
        /// instance points at this object from Awake, Start and after each scene load, so whichever
        /// of these ran most recently wins if several objects exist.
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
        /// Adds the stage if its index is new; otherwise it replaces the stage but carries over the
        /// existing question records.
        /// </summary>
        private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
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
        /// The stage comes from GetStageRecord. If the stage is missing, that returns a detached
        /// stage and the question never reaches record, so CreateStartStageData must run first.
        /// </summary>
        private void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            GameStageRecord stageRec = GetStageRecord(stageIndex);
            List<GameQuestionRecord> qRecList = stageRec.questionRecords;
            int qIndex = qRecList.FindIndex(x => x.question_index == questionIndex);
            if (qIndex == -1)
            {
                qRecList.Add(qRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                // Keeps the old detail records when a question is started again.
                qRec.questionDetailRecords = qRecList[qIndex].questionDetailRecords;
                qRecList[qIndex] = qRec;
            }
        }

        /// <summary>
        /// Returns null without a record. For an unknown stage index it returns a new stage that is
        /// not added to stageRecords, so writes to it are not kept.
        /// </summary>
        private GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRec;
                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (index != -1)
                {
                    stageRec = record.stageRecords[index];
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
        /// Returns null when either the stage or the question is missing; callers that write to the
        /// result need both created beforehand.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRec = null;
                GameQuestionRecord qRec = null;

                int sIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (sIndex != -1)
                {
                    stageRec = record.stageRecords[sIndex];

                    int qIndex = stageRec.questionRecords.FindIndex(x => x.question_index == questionIndex);
                    if (qIndex != -1)
                    {
                        qRec = stageRec.questionRecords[qIndex];
                    }
                }

                return qRec;
            }
            return null;
        }

        /// <summary>
        /// Replaces any existing record, discarding all stage, question and input data gathered so
        /// far. isTraining is true only when the shared engine is in training mode.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            record = new GameRecord
            {
                scope = _scope,
                t_id = _tId,
                t_name = _tName,
                isTraining = (GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false),
                start_level = startLevel,
                marks = 0
            };
        }

        public void SaveStartGameTime(float gameTime)
        {
            if (record != null)
            {
                // Wall-clock time comes from TimeTool, while start_time stores the in-game clock
                // that is passed in.
                record.start_datetime = TimeTool.CurrentTime;
                record.start_time = gameTime;
            }
        }

        public void CreateStartStageData(int stageIndex, float startTime)
        {
            if (record != null)
            {
                // end_time stays null until CreateEndStageRecord sets it; marks start at zero.
                GameStageRecord stageRec = new GameStageRecord
                {
                    stage_index = stageIndex,
                    start_time = startTime,
                    end_time = null,
                    marks = 0,
                    marks_cumulative = 0,
                    marks_limit = 0
                };
                SetStartStageRecord(stageIndex, stageRec);
            }
        }

        public void CreateStartQuestionData(int stageIndex, int questionIndex, int playAnsIndex, float startTime)
        {
            if (record != null)
            {
                // playAnsIndex is stored as player_ans_index; end_time stays null until
                // CreateEndQuestionRecord sets it.
                GameQuestionRecord qRec = new GameQuestionRecord
                {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    player_ans_index = playAnsIndex,
                    start_time = startTime,
                    end_time = null
                };
                SetStartQuestionRecord(stageIndex, questionIndex, qRec);
            }
        }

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
                // Requires the question to exist, since GetQuestionRecord returns null otherwise.
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                qRec.end_time = endTime;
            }
        }

        public void SaveEndGameTime(float gameTime, float playTime)
        {
            if (record != null)
            {
                // end_time is the in-game clock, and play_time is the separately passed play
                // duration.
                record.end_datetime = TimeTool.CurrentTime;
                record.end_time = gameTime;
                record.play_time = playTime;
            }
        }

        public void SaveEndGameResult(int? star, bool active, int? endLevel = null)
        {
            if (record != null)
            {
                // Only a missing mark total is replaced with 0; an existing total is left as it
                // is.
                if (record.marks == null)
                {
                    record.marks = 0;
                }
                // star and endLevel may be null and are stored as given.
                record.star = star;
                record.active = active;
                record.end_level = endLevel;
            }
        }

        /// <summary>
        /// Unlike most save methods this has no null check, so a record must exist; the given list
        /// itself is stored as stats.
        /// </summary>
        public void SaveStats(List<GameStatisticRecord> _stats)
        {
            record.stats = _stats;
            string stringOfStats = string.Empty;
            for (int j = 0; j < record.stats.Count; j++)
            {
                if (j < _stats.Count)
                    stringOfStats += " " + record.stats[j].type + ":" + _stats[j].value;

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
                // The marks reach the stored stage only if CreateStartStageData created it;
                // otherwise they land on a discarded copy.
                stageRec.marks = marks;
                stageRec.marks_cumulative = totalMarks;
                stageRec.marks_limit = marksLimit;
            }
        }

        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                // Requires the question record to exist; GetQuestionRecord gives null otherwise.
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                qRec.marks = marks;
                qRec.marks_cumulative = totalMarks;
                qRec.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Records a click input whose action is the click enum name. action_detail gets one touch
        /// sample with time respTime and the x and y of startWorldPos, with z dropped, and the
        /// finished record is logged as JSON.
        /// </summary>
        public void SaveClick(int stageIndex, int questionIndex, float respTime, float reactTime, string element, string value, bool? isCorrect, Vector3 startWorldPos)
        {
            if (record != null)
            {
                GameInputRecord inputG = new GameInputRecord
                {
                    response_time = respTime,
                    reaction_time = reactTime,
                    action = InputActions.click.ToString(),
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    is_correct = isCorrect,
                    element = element,
                    value = value
                };

                var t = respTime;
                var v = startWorldPos;
                var p = new ELLEVO.Vector2(v.x, v.y);
                var dT = new ELLEVO.TouchRecord { t = t, p = p };

                inputG.action_detail = new List<ELLEVO.TouchRecord>();
                inputG.action_detail.Add(dT);

                // Inputs are appended in call order with no de-duplication.
                record.inputRecords.Add(inputG);

                Debug.Log("<color=orange>SaveStartClick: </color>" + PelraVio.JsonHandler.Serialize(inputG));
            }
        }

        public void SaveContinueClick(int stageIndex, int questionIndex, float respTime, float reactTime, Vector2 _inGamePos)
        {
            if (record != null)
            {
                // action is "continue" because the enum name is lowercased; marks and correctness
                // stay null.
                GameInputRecord inputG = new GameInputRecord
                {
                    response_time = respTime,
                    reaction_time = reactTime,
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    action = InputActions.Continue.ToString().ToLower(),
                    marks = null,
                    marks_cumulative = null,
                    marks_limit = null,
                    is_correct = null,
                    element = null
                };

                // Same single touch sample as SaveClick, using the given 2D position directly.
                var t = respTime;
                var v = _inGamePos;
                var p = new ELLEVO.Vector2(v.x, v.y);
                var dT = new ELLEVO.TouchRecord { t = t, p = p };

                inputG.action_detail = new List<ELLEVO.TouchRecord>();
                inputG.action_detail.Add(dT);

                record.inputRecords.Add(inputG);
            }
        }

        /// <summary>
        /// Only logs the input; nothing is written to the record.
        /// </summary>
        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, Vector2 worldPos)
        {
            Debug.Log("SaveAssortedInput: , _input = " + _input);
        }

        /// <summary>
        /// Finds the first click input for the stage and question pair, where null indices match
        /// null. If none exists, it returns a new record that is not added to inputRecords.
        /// </summary>
        private GameInputRecord GetInputRecord(int? stageIndex, int? questionIndex)
        {
            if (record != null)
            {
                GameInputRecord inputTemp = new GameInputRecord();

                int index = record.inputRecords.FindIndex(x => (x.stage_index == stageIndex && x.question_index == questionIndex && x.action == InputActions.click.ToString()));
                if (index != -1)
                {
                    inputTemp = record.inputRecords[index];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    inputTemp = new GameInputRecord { stage_index = stageIndex, question_index = questionIndex, action = InputActions.click.ToString() };
                }
                return inputTemp;
            }
            return null;
        }

        /// <summary>
        /// Walks stage, then question, then the detail whose question and element indices match;
        /// returns null if any level is missing.
        /// </summary>
        private GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex, int? elementIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRec = null;
                GameQuestionRecord qRec = null;
                GameQuestionDetailRecord qDetailRec = null;

                int sIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (sIndex != -1)
                {
                    stageRec = record.stageRecords[sIndex];

                    int qIndex = stageRec.questionRecords.FindIndex(x => x.question_index == questionIndex);
                    if (qIndex != -1)
                    {
                        qRec = stageRec.questionRecords[qIndex];

                        int qdIndex = qRec.questionDetailRecords.FindIndex(x => x.question_index == questionIndex && x.element_index == elementIndex);
                        if (qdIndex != -1)
                        {
                            qDetailRec = qRec.questionDetailRecords[qdIndex];
                        }
                    }
                }

                return qDetailRec;
            }
            return null;
        }

        /// <summary>
        /// isLeft is stored as element_index. Every call appends, so repeated calls for one element
        /// create duplicates and later lookups return the first. The question must already exist.
        /// </summary>
        public void SaveQuestionDetailRecords(int _stageIndex, int _questionIndex, string _value, int isLeft)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(_stageIndex, _questionIndex);
                GameQuestionDetailRecord qdRec = new GameQuestionDetailRecord();

                qdRec.stage_index = _stageIndex;
                qdRec.question_index = _questionIndex;
                qdRec.element_index = isLeft;
                qdRec.value = _value;

                qRec.questionDetailRecords.Add(qdRec);

            }
        }

        /// <summary>
        /// Copies the answer and correctness from qData onto an existing question record.
        /// </summary>
        public void SaveEndQuestionRemainData(int stageIndex, int questionIndex, QuestionData qData)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                qRec.correct_ans = qData.correctAns;
                qRec.player_ans = qData.playerAns;
                qRec.is_correct = qData.isCorrect;
            }
        }

        /// <summary>
        /// Marks go to the first click input for the stage and question, or to a detached new
        /// record if none exists.
        /// </summary>
        public void SaveInputMarks(int? stageIndex, int? questionIndex, int? index, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameInputRecord inRec = GetInputRecord(stageIndex, questionIndex);
                inRec.marks = marks;
                inRec.marks_cumulative = totalMarks;
                inRec.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Needs a detail record saved earlier through SaveQuestionDetailRecords with the same
        /// element index; otherwise the lookup returns null.
        /// </summary>
        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, int? elementIndex, int marks, int totalMarks, int marksLimit, bool? isCorrect)
        {
            if (record != null)
            {
                GameQuestionDetailRecord qDetailRec = GetQuestionDetailRecord(stageIndex, questionIndex, elementIndex);
                qDetailRec.marks = marks;
                qDetailRec.marks_cumulative = totalMarks;
                qDetailRec.marks_limit = marksLimit;
                qDetailRec.is_correct = isCorrect;
            }
        }

    }
}
