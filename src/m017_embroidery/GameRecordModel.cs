/*
 * Builds and updates the nested record of one play session: a GameRecord holds stage records, each
 * stage holds question records, each question holds detail records, and a flat list holds input
 * records. CreateRecord must run first, since until then record is null and nearly every public
 * method returns without doing anything. The start methods append a child record or replace one
 * with the same index, carrying its children over. The end, marks and result methods look a child
 * up by stage and question index and set fields on it. Input records are addressed by the list
 * position that CreateInputRecord returns.
 */
using UnityEngine;
using System.Collections.Generic;

namespace m017_embroidery
{
    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        public GameRecord record { get; set; }

        /// <summary>
        /// Start, Awake and OnLevelWasLoaded all point the shared instance at this object. Awake
        /// runs before any Start, so other objects can reach the model from their own Start, and a
        /// scene load sets it again.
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

        /// <summary>
        /// Matches by stage_index and uses the first match. A new index is appended. For an
        /// existing index, stageRec takes over the old questionRecords list and then replaces the
        /// stored stage, so restarting stage 2 resets its times and marks but keeps the questions
        /// recorded so far.
        /// </summary>
        void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            //check the data is exist or not
            int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);

            if (index == -1)
            {
                record.stageRecords.Add(stageRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                //overwrite
                GameStageRecord rec = new GameStageRecord();
                rec = record.stageRecords[index];

                // Without this carry-over, replacing the stage would drop all of its question
                // records.
                stageRec.questionRecords = rec.questionRecords;
                record.stageRecords[index] = stageRec;
            }

        }

        /// <summary>
        /// Applies the same add-or-replace rule one level down and carries over the old detail
        /// list. If the stage was never started, GetStageRecord returns a fresh stage that is not
        /// in stageRecords, so the question goes into that stage only and cannot be reached from
        /// record. CreateStartStageData must therefore come before CreateStartQuestionData.
        /// </summary>
        void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            GameStageRecord stageRecord = GetStageRecord(stageIndex);
            List<GameQuestionRecord> questionRecords = stageRecord.questionRecords;
            int index = questionRecords.FindIndex(x => x.question_index == questionIndex);

            if (index == -1)
            {
                questionRecords.Add(qRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                //overwrite
                GameQuestionRecord rec = new GameQuestionRecord();
                rec = questionRecords[index];

                qRec.questionDetailRecords = rec.questionDetailRecords;
                questionRecords[index] = qRec;
            }
        }

        /// <summary>
        /// Returns the stored stage with this index. When none exists, it returns a new
        /// GameStageRecord with only stage_index set and does not add it to stageRecords, so fields
        /// written on it are not kept in record. Returns null only when record is null.
        /// </summary>
        GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRecord;

                //check the data is exist or not
                int sgIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (sgIndex != -1)
                {
                    stageRecord = record.stageRecords[sgIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord() { stage_index = stageIndex };
                }

                return stageRecord;
            }
            return null;
        }

        /// <summary>
        /// Looks up the stage by stage_index, then the question by question_index within it, taking
        /// the first match at each level. Each miss logs a warning and substitutes a new record
        /// that is not stored, so values written through it by SaveQuestionMarks,
        /// SaveEndQuestionResult and similar callers are not kept in record.
        /// </summary>
        GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRecord = new GameStageRecord();
                GameQuestionRecord questionRecord = new GameQuestionRecord();

                //check the data is exist or not
                int sgIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (sgIndex != -1)
                {
                    stageRecord = record.stageRecords[sgIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord() { stage_index = stageIndex };
                }

                int qIndex = stageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (qIndex != -1)
                {
                    questionRecord = stageRecord.questionRecords[qIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    questionRecord = new GameQuestionRecord() { stage_index = stageIndex, question_index = questionIndex };
                }

                return questionRecord;
            }
            return null;
        }


        /// <summary>
        /// Replaces any earlier record with a fresh one, which discards all stage and input data
        /// and makes earlier input IDs invalid. isTraining is true only when GameGM's current
        /// engine is the training engine. marks starts at 0.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            record = new GameRecord
            {
                scope = _scope,
                t_id = _tId,
                t_name = _tName,
                isTraining = GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false,
                start_level = startLevel,
                marks = 0
            };
        }

        /// <summary>
        /// Stores the wall-clock start from TimeTool together with the game-clock value passed in.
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
        /// end_time stays null until CreateEndStageRecord. The three mark fields start at 0, unlike
        /// detail records, whose marks start null.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime)
        {
            if (record != null)
            {
                GameStageRecord sRec = new GameStageRecord();

                sRec.stage_index = stageIndex;
                sRec.start_time = startTime;
                sRec.end_time = null;
                sRec.marks = 0;
                sRec.marks_cumulative = 0;
                sRec.marks_limit = 0;

                SetStartStageRecord(stageIndex, sRec);
            }
        }

        /// <summary>
        /// Builds a question with end_time left null. SetStartQuestionRecord then adds it, or swaps
        /// it in for a question with the same index while keeping that question's details.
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
        /// Writes end_time onto the stage that GetStageRecord finds. For an index that was never
        /// started, the time lands on an unstored stage and is lost.
        /// </summary>
        public void CreateEndStageRecord(int stageIndex, float endTime)
        {
            if (record != null)
            {
                GameStageRecord sRec = GetStageRecord(stageIndex);
                sRec.end_time = endTime;
            }
        }

        /// <summary>
        /// Same lookup rule as the stage version. An unknown stage or question index means the end
        /// time is not kept.
        /// </summary>
        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                qRec.end_time = endTime;
            }
        }

        /// <summary>
        /// play_time is stored as passed and is not derived here from the start and end times.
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
        /// endLevel defaults to null, so a call that omits it clears any end_level already set.
        /// </summary>
        public void SaveEndGameResult(int? star, bool active, int? endLevel = null)
        {
            if (record != null)
            {
                //note: error from old code, when no such marks appended in scope result
                if (record.marks == null)
                    record.marks = 0;
                record.star = star;
                record.active = active;
                record.end_level = endLevel;
            }
        }

        /// <summary>
        /// Unlike the other savers, this one does not check record for null, so CreateRecord must
        /// have run first. It stores the given list object itself, so later changes to that list
        /// also show in record.stats.
        /// </summary>
        public void SaveStats(List<GameStatisticRecord> _stats)
        {
            record.stats = _stats;

            string statTxt = string.Empty;
            for (int i = 0; i < record.stats.Count; i++)
            {
                if (i < _stats.Count)
                {
                    statTxt += " " + record.stats[i].type + ":" + _stats[i].value;
                }
            }
        }

        /// <summary>
        /// Overwrites record.marks rather than adding to it; for example, after question scores of
        /// 2 and 3, pass 5.
        /// </summary>
        public void SaveGameMarks(int totalMarks)
        {
            if (record != null)
            {
                record.marks = totalMarks; //cumulative
            }
        }

        /// <summary>
        /// Stores the three values as given, with no range checks. An unknown stageIndex sends them
        /// to an unstored stage, where they are lost.
        /// </summary>
        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameStageRecord sRec = GetStageRecord(stageIndex);

                sRec.marks = marks;
                sRec.marks_cumulative = totalMarks;
                sRec.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Same rule as SaveStageMarks, applied to the question that GetQuestionRecord returns.
        /// Both the stage and the question must already have been started for the values to be
        /// kept.
        /// </summary>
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

        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, Vector2 worldPos)
        {
            Debug.Log("SaveAssortedInput: , _input = " + _input);
        }

        /// <summary>
        /// Writes into the question that GetQuestionRecord returns, so that question must already
        /// exist through CreateStartQuestionData or the two IDs are lost.
        /// </summary>
        public void SaveStartQuestionInfo(int stageIndex, int questionIndex, int? qId, int? correctId)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);

                qRec.player_ans_index = qId; //player id
                qRec.correct_ans = correctId; //correct id
            }
        }

        /// <summary>
        /// Both values may be null; they are stored as given and replace any earlier values.
        /// </summary>
        public void SaveEndQuestionResult(int stageIndex, int questionIndex, int? playerId, bool? isCorrect)
        {
            if (record != null)
            {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);

                qRec.player_ans = playerId; //stim id
                qRec.is_correct = isCorrect;
            }
        }

        /// <summary>
        /// Entries are matched by the same stage and question index used to fetch the list, so any
        /// existing entry matches. A question therefore holds at most one detail added this way,
        /// and a second start for the same question replaces the first.
        /// </summary>
        void SetStartQuestionDetailRecord(int stageIndex, int questionIndex, GameQuestionDetailRecord dRec)
        {
            GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
            List<GameQuestionDetailRecord> detailRecords = questionRecord.questionDetailRecords;
            //is exist or not
            int index = detailRecords.FindIndex(x => x.stage_index == stageIndex && x.question_index == questionIndex);
            if (index == -1)
            {
                detailRecords.Add(dRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                //overwrite
                detailRecords[index] = dRec;
            }
        }

        /// <summary>
        /// Marks are set to null rather than 0 and stay null until SaveQuestionDetailMarks.
        /// end_time, is_touched and is_correct are left for CreateEndQuestionDetailRecord and
        /// SaveEndQuestionDetailResult. The question must already be stored, or the detail is added
        /// to an unstored question and lost.
        /// </summary>
        public void CreateStartQuestionDetailRecord(int stageIndex, int questionIndex, float startTime, EmbroideryAttrRecord embroAttr)
        {
            if (record != null)
            {
                GameQuestionDetailRecord qRec = new GameQuestionDetailRecord();

                qRec.stage_index = stageIndex;
                qRec.question_index = questionIndex;
                qRec.start_time = startTime;
                qRec.marks = null;
                qRec.marks_cumulative = null;
                qRec.marks_limit = null;
                qRec.embroidery_attr = embroAttr;

                SetStartQuestionDetailRecord(stageIndex, questionIndex, qRec);
            }
        }

        /// <summary>
        /// Extends GetQuestionRecord by one level: it finds the stage, then the question, then the
        /// first detail whose stage and question indices both match. A miss at any level logs a
        /// warning and returns a new unstored record, so writes to it are not kept. Returns null
        /// only when record is null.
        /// </summary>
        GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRecord = new GameStageRecord();
                GameQuestionRecord questionRecord = new GameQuestionRecord();
                GameQuestionDetailRecord detailRecord = new GameQuestionDetailRecord();

                //check the data is exist or not
                int sgIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (sgIndex != -1)
                {
                    stageRecord = record.stageRecords[sgIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRecord = new GameStageRecord() { stage_index = stageIndex };
                }

                int qIndex = stageRecord.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (qIndex != -1)
                {
                    questionRecord = stageRecord.questionRecords[qIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    questionRecord = new GameQuestionRecord() { stage_index = stageIndex, question_index = questionIndex };
                }


                int detailIndex = questionRecord.questionDetailRecords.FindIndex(x => x.stage_index == stageIndex && x.question_index == questionIndex);
                if (detailIndex != -1)
                {
                    detailRecord = questionRecord.questionDetailRecords[detailIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    detailRecord = new GameQuestionDetailRecord() { stage_index = stageIndex, question_index = questionIndex };
                }

                return detailRecord;
            }
            return null;
        }

        /// <summary>
        /// Both flags are nullable and are written exactly as passed, including null.
        /// </summary>
        public void SaveEndQuestionDetailResult(int stageIndex, int questionIndex, bool? isTouched, bool? isCorrect)
        {
            if (record != null)
            {
                GameQuestionDetailRecord detailRec = GetQuestionDetailRecord(stageIndex, questionIndex);

                detailRec.is_correct = isCorrect;
                detailRec.is_touched = isTouched;
            }
        }

        /// <summary>
        /// Sets end_time on the single detail entry of the question. The detail must already have
        /// been created by CreateStartQuestionDetailRecord for the time to be kept.
        /// </summary>
        public void CreateEndQuestionDetailRecord(int stageIndex, int questionIndex, float endTime)
        {
            if (record != null)
            {
                GameQuestionDetailRecord qRec = GetQuestionDetailRecord(stageIndex, questionIndex);
                qRec.end_time = endTime;
            }
        }

        /// <returns>Input Record ID</returns>
        public int CreateInputRecord(int stageIndex, int questionIndex, float response, float reaction, string playerChoice, bool isCorrect, float time, Vector2 pos)
        {
            // action is always "click", and exactly one touch sample is attached. Marks stay unset
            // here and are filled later by SaveInputMarks using the returned ID.
            if (record != null)
            {
                GameInputRecord iRec = new GameInputRecord();
                iRec.stage_index = (int)stageIndex;
                iRec.question_index = (int)questionIndex;
                iRec.response_time = response;
                iRec.reaction_time = reaction;
                iRec.action = "click";
                iRec.element = playerChoice;
                iRec.is_correct = isCorrect;

                ELLEVO.TouchRecord touchR = new ELLEVO.TouchRecord();
                touchR.t = time;
                // Converts the Unity Vector2 into the ELLEVO vector type that TouchRecord holds.
                touchR.p = new ELLEVO.Vector2(pos.x, pos.y);
                iRec.action_detail.Add(touchR);

                record.inputRecords.Add(iRec);

                // The ID is the list position that IndexOf finds; for example, with three earlier
                // inputs the new record sits at position 3, unless an earlier entry compares
                // equal.
                return record.inputRecords.IndexOf(iRec);
            }

            // Returned only when CreateRecord has not run yet.
            return -1;//no record

        }

        /// <summary>
        /// Indexes inputRecords directly, so an ID outside 0 to Count-1, including -1, throws
        /// ArgumentOutOfRangeException instead of returning null. IDs stay valid only while nothing
        /// is removed from the list and CreateRecord is not called again.
        /// </summary>
        GameInputRecord GetInputRecord(int inputRecID)
        {
            if (record != null)
            {
                GameInputRecord inputRec = new GameInputRecord();
                inputRec = record.inputRecords[inputRecID];
                return inputRec;
            }
            return null;
        }

        /// <summary>
        /// Writes the marks onto the detail entry that GetQuestionDetailRecord returns. Values for
        /// a question or detail that was never started are not kept.
        /// </summary>
        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameQuestionDetailRecord qRec = GetQuestionDetailRecord(stageIndex, questionIndex);

                qRec.marks = marks;
                qRec.marks_cumulative = totalMarks;
                qRec.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// recID must come from CreateInputRecord on the current record; see GetInputRecord for
        /// what happens with other values.
        /// </summary>
        public void SaveInputMarks(int recID, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                GameInputRecord _inputRec = GetInputRecord(recID);

                _inputRec.marks = marks;
                _inputRec.marks_cumulative = totalMarks;
                _inputRec.marks_limit = marksLimit;
            }
        }
    }
}
