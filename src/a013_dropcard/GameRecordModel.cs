/*
 * Builds and updates the in-memory record of one game session. CreateRecord starts a fresh
 * GameRecord, and later calls add or fill stage, question, per-card detail and input entries.
 * Stages are found by stage_index, questions by question_index within a stage, and details by
 * element_index within a question, each by linear search. Most public methods return at once when
 * there is no record. A stage must be started before its questions, and a question before its
 * details, because a missing parent is replaced by a new object that is never added to record.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;

namespace a013_dropcard
{
    public class GameRecordModel : GameRecordModelBase<GameRecordModel> {
        public GameRecordModel():base() { }

        public GameRecord record { get; set; }

        void Start()
        {
            instance = this;
        }

        void OnLevelWasLoaded(int level)
        {
            instance = this;
        }

        /// <summary>
        /// Awake, Start and OnLevelWasLoaded each point the shared instance at this component,
        /// including after a scene load.
        /// </summary>
        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {

        }

        /// <summary>
        /// Adds a stage record the first time an index is seen. When a stage index repeats, the new
        /// record takes the old one's questionRecords before replacing it. Times and marks reset,
        /// but questions already recorded are kept.
        /// </summary>
        private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            var recIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);

            if (recIndex == -1)
            {
                record.stageRecords.Add(stageRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                stageRec.questionRecords = record.stageRecords[recIndex].questionRecords;

                record.stageRecords[recIndex] = stageRec;
            }
        }

        /// <summary>
        /// Applies the same replace-but-keep rule one level down: a repeated question index keeps
        /// the old questionDetailRecords. The stage comes from GetStageRecord, so if
        /// CreateStartStageData has not run for this stage, the question lands in a detached stage
        /// object and is not stored.
        /// </summary>
        private void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            var stageRec = GetStageRecord(stageIndex);
            var questions = stageRec.questionRecords;

            var questionIndexRec = questions.FindIndex(x => x.question_index == questionIndex);

            if (questionIndexRec == -1)
            {
                questions.Add(qRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords = questions[questionIndexRec].questionDetailRecords;

                questions[questionIndexRec] = qRec;
            }
        }

        /// <summary>
        /// Returns the stored stage with this index. If none exists, it logs a warning and returns
        /// a new stage object that is not added to stageRecords, so anything written to it is
        /// dropped. Returns null only when there is no record.
        /// </summary>
        private GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record == null)
            {
                return null;
            }

            GameStageRecord record_GameStage ;
            var recIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);

            if (recIndex != -1)
            {
                record_GameStage = record.stageRecords[recIndex];
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                record_GameStage = new GameStageRecord
                {
                    stage_index = stageIndex
                };
            }

            return record_GameStage;
        }

        /// <summary>
        /// Looks up the stage, then the question, with the same fallback at each level. Example:
        /// asking for stage 2, question 5 when stage 2 holds only questions 0 to 3 returns a fresh
        /// question 5. SaveQuestionMarks and similar callers then fill that object without changing
        /// record.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record == null)
            {
                return null;
            }

            
            GameStageRecord record_GameStage = new GameStageRecord();
            GameQuestionRecord record_GameQuestion = new GameQuestionRecord();

            var recIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);

            if (recIndex != -1)
            {
                record_GameStage = record.stageRecords[recIndex];
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                record_GameStage = new GameStageRecord
                {
                    stage_index = stageIndex
                };
            }

            recIndex = record_GameStage.questionRecords.FindIndex(x => x.question_index == questionIndex);

            if (recIndex != -1)
            {
                record_GameQuestion = record_GameStage.questionRecords[recIndex];
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                record_GameQuestion = new GameQuestionRecord
                {
                    stage_index = stageIndex,
                    question_index = questionIndex
                };
            }           
                
            return record_GameQuestion;
        }

        /// <summary>
        /// Replaces any existing record, so the previous session's stages and inputs are no longer
        /// held by this model. isTraining is true only when GameGM's current engine is the training
        /// engine, and marks start at 0.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            var newRec = new GameRecord();
            newRec.scope = _scope;
            newRec.t_id = _tId;
            newRec.t_name = _tName;

            newRec.isTraining = GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false;
            newRec.start_level = startLevel;
            newRec.marks = 0;

            record = newRec;
        }

        /// <summary>
        /// Stores TimeTool.CurrentTime alongside the game-clock value passed in. SaveEndGameTime
        /// does the same at the end and also stores play time.
        /// </summary>
        public void SaveStartGameTime(float gameTime)
        {
            if (record == null)
            {
                return;
            }

            record.start_datetime = TimeTool.CurrentTime;
            record.start_time = gameTime;
        }

        /// <summary>
        /// end_time stays null and the three marks fields stay 0 until CreateEndStageRecord and
        /// SaveStageMarks fill them.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime)
        {
            if (record == null)
            {
                return;
            }

            var stageRec = new GameStageRecord();
            stageRec.stage_index = stageIndex;
            stageRec.start_time = startTime;
            stageRec.end_time = null;
            stageRec.marks = 0;
            stageRec.marks_cumulative = 0;
            stageRec.marks_limit = 0;

            SetStartStageRecord(stageIndex, stageRec);
        }

        /// <summary>
        /// The stage must be started first (see SetStartQuestionRecord). end_time stays null until
        /// CreateEndQuestionRecord runs.
        /// </summary>
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime)
        {
            if (record == null)
            {
                return;
            }

            var questionRec = new GameQuestionRecord();
            questionRec.stage_index = stageIndex;
            questionRec.question_index = questionIndex;
            questionRec.start_time = startTime;
            questionRec.end_time = null;

            SetStartQuestionRecord(stageIndex, questionIndex, questionRec);
        }

        /// <summary>
        /// For an unknown stage index, the end time goes to a detached object and only the warning
        /// is visible.
        /// </summary>
        public void CreateEndStageRecord(int stageIndex, float endTime)
        {
            if (record == null)
            {
                return;
            }

            var stageRec = GetStageRecord(stageIndex);
            stageRec.end_time = endTime;
        }

        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
        {
            if (record == null)
            {
                return;
            }

            var questionRec = GetQuestionRecord(stageIndex, questionIndex);
            questionRec.end_time = endTime;

        }

        public void SaveEndGameTime(float gameTime, float playTime)
        {
            if (record == null)
            {
                return;
            }
            record.end_datetime = TimeTool.CurrentTime;
            record.end_time = gameTime;
            record.play_time = playTime;
        }

        /// <summary>
        /// star and endLevel are stored as given, including null. marks is set to 0 only while it
        /// is still null, so a value from SaveGameMarks is kept.
        /// </summary>
        public void SaveEndGameResult(int? star, bool active, int? endLevel = null)
        {
            if (record == null)
            {
                return;
            }

            if (record.marks == null)
            {
                record.marks = 0;
            }
            record.star = star;
            record.active = active;
            record.end_level = endLevel;
        }

        /// <summary>
        /// Must be called after CreateRecord, because it reads record directly.
        /// </summary>
        public void SaveStats(List<GameStatisticRecord> _stats)
        {
            record.stats = _stats;

            string str = string.Empty;
            for (int i = 0; i < record.stats.Count; i++)
            {
                if (i >= _stats.Count)
                {
                    break;
                }

                str += (" " + record.stats[i].type + ":" + _stats[i].value);
            }
        }

        public void SaveGameMarks(int totalMarks)
        {
            if (record == null)
            {
                return;
            }

            record.marks = totalMarks;
        }

        /// <summary>
        /// Stores the three values as given into the stage's marks, marks_cumulative and
        /// marks_limit. The same three fields exist on question, detail and input records.
        /// </summary>
        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record == null)
            {
                return;
            }
            var stageRec = GetStageRecord(stageIndex);
            stageRec.marks = marks;
            stageRec.marks_cumulative = totalMarks;
            stageRec.marks_limit = marksLimit;
        }

        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record == null)
            {
                return;
            }
            var questionRec = GetQuestionRecord(stageIndex, questionIndex);

            questionRec.marks = marks;
            questionRec.marks_cumulative = totalMarks;
            questionRec.marks_limit = marksLimit;
        }

        public void SaveAssortedInput(int stageIndex, int questionIndex , AssortedInput _input, float startTime, Vector2 worldPos)
        {
            Debug.Log("SaveAssortedInput: , _input = " + _input);
        }

        /// <summary>
        /// Builds one line_config entry per slot of totalLines, in slot order, so list position
        /// matches array position. A slot that is null, has no attr, or has direction stop gets a
        /// null entry. For three lines with the middle one stopped, the list is [config, null,
        /// config]. lineCount is stored as given and is not derived from the list.
        /// </summary>
        public void SaveStartStageInfo(int stageIndex, LineView[] totalLines, int lineCount)
        {
            if (record == null)
            {
                return;
            }

            var stageRec = GetStageRecord(stageIndex);

            List<LineConfigRecord> lineList = new List<LineConfigRecord>();

            for (int i=0; i < totalLines.Length; i++)
            {
                if (totalLines[i] != null && totalLines[i].attr != null && totalLines[i].attr.direction != LineDirection.stop)
                {
                    LineConfigRecord lineTemp = new LineConfigRecord();

                    lineTemp.line_index = totalLines[i].attr.lineID;
                    lineTemp.direction = totalLines[i].attr.direction.ToString();
                    lineTemp.speed = totalLines[i].attr.speed;
                    lineList.Add(lineTemp);
                }
                else
                {
                    lineList.Add(null);
                }
            }

            stageRec.line_config = new List<LineConfigRecord>(lineList.ToList());
            stageRec.line_count = lineCount;

        }        

        /// <summary>
        /// -1 marks an attribute the hint does not ask for, and that field is left untouched, so it
        /// stays null on a fresh question. For a colour-only hint of colour 2, correct_color_index
        /// becomes 2 and correct_pattern_index is unchanged.
        /// </summary>
        public void SaveHintQuestion(int stageIndex, int questionIndex, int colorID, int patternID)
        {
            if (record == null)
            {
                return;
            }
            var questionRec = GetQuestionRecord(stageIndex, questionIndex);

            if(colorID != -1)
            {
                questionRec.correct_color_index = colorID;
            }
            if(patternID != -1)
            {
                questionRec.correct_pattern_index = patternID;
            }
        }

        /// <summary>
        /// wrong is stored as incorrect_count.
        /// </summary>
        public void SaveHintQuestionCounts(int stageIndex ,int questionIndex, int correct , int missed , int wrong)
        {
            if (record == null)
            {
                return;
            }
            var questionRec = GetQuestionRecord(stageIndex, questionIndex);

            questionRec.correct_count = correct;
            questionRec.missed_count = missed;
            questionRec.incorrect_count = wrong;
        }

        public void SaveEndQuestionResult(int stageIndex, int questionIndex, bool questionResult)
        {
            if (record == null)
            {
                return;
            }
            var questionRec = GetQuestionRecord(stageIndex, questionIndex);

            questionRec.is_correct = questionResult;
        }


        //QuestionDetailRecord
        private void SetStartQuestionDetailRecord(int stageIndex, int questionIndex, string elementIndex, GameQuestionDetailRecord dRec)
        {
            // Adds a card detail to its question, or replaces the detail with the same
            // element_index. The match is only within this question, so the same element id can
            // appear in other questions. Unlike the stage and question setters, nothing from the
            // old detail is carried over. If the question was never started, the detail goes into
            // a detached object and is not stored.
            var qRec = GetQuestionRecord(stageIndex, questionIndex);
            var qdetails = qRec.questionDetailRecords;

            var detailsList = qdetails.FindAll(x => x.stage_index == stageIndex && x.question_index == questionIndex);
            var eleIndex = qdetails.FindIndex(x => x.element_index == elementIndex);

            if (eleIndex == -1)
            {
                qdetails.Add(dRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");

                qdetails[eleIndex] = dRec;
            }
        }

        /// <summary>
        /// is_touched starts false and the marks start at 0. cardAttr is stored as the same object
        /// that was passed in.
        /// </summary>
        public void CreateStartQuestionDetailRecord(int stageIndex, int questionIndex, float startTime, string elementID , int lineID , CardAttrRecord cardAttr)
        {
            if (record == null)
            {
                return;
            }

            var dRecord = new GameQuestionDetailRecord();
            dRecord.stage_index = stageIndex;
            dRecord.question_index = questionIndex;
            dRecord.start_time = startTime;
            dRecord.line_index = lineID;
            dRecord.element_index = elementID;
            dRecord.marks = 0;
            dRecord.marks_cumulative = 0;
            dRecord.marks_limit = 0;
            dRecord.is_touched = false;
            dRecord.card_attr = cardAttr;


            SetStartQuestionDetailRecord(stageIndex, questionIndex, elementID, dRecord);

        }

        /// <summary>
        /// Looks up stage, then question, then element, with the same fallback at each level. A
        /// missing level yields a new unstored object with the requested keys. Callers never get
        /// null while a record exists, but writes to such an object are lost.
        /// </summary>
        private GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex, string elementID)
        {
            if(record == null)
            {
                return null;
            }
            var record_GameStage = new GameStageRecord();
            var record_GameQuestion = new GameQuestionRecord();
            var record_GameDetail= new GameQuestionDetailRecord();

            var recIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
            if (recIndex != -1)
            {
                record_GameStage = record.stageRecords[recIndex];
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                record_GameStage = new GameStageRecord
                {
                    stage_index = stageIndex,
                };
            }

            recIndex = record_GameStage.questionRecords.FindIndex(x => x.question_index == questionIndex);
            if (recIndex != -1)
            {
                record_GameQuestion = record_GameStage.questionRecords[recIndex];
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                record_GameQuestion = new GameQuestionRecord
                {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                };
            }

            recIndex = record_GameQuestion.questionDetailRecords.FindIndex(x => x.element_index == elementID);
            if (recIndex != -1)
            {
                record_GameDetail = record_GameQuestion.questionDetailRecords[recIndex];
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");

                record_GameDetail = new GameQuestionDetailRecord
                {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    element_index = elementID
                };
            }
            return record_GameDetail;
        }

        /// <summary>
        /// isCorrect is nullable and is stored as given, so a detail can be marked touched with no
        /// correctness result.
        /// </summary>
        public void  SaveQuestionDetailResult(int stageIndex, int questionIndex, string elementID, bool isTouched, bool? isCorrect)
        {
            if(record == null)
            {
                return;
            }
            var record_GameDetail = GetQuestionDetailRecord(stageIndex, questionIndex, elementID);
            record_GameDetail.is_correct = isCorrect;
            record_GameDetail.is_touched = isTouched;
        }

        public void CreateEndQuestionDetailRecord(int stageIndex, int questionIndex, string elementID, float endTime)
        {
            if (record == null)
            {
                return;
            }

            var record_GameDetail = GetQuestionDetailRecord(stageIndex, questionIndex, elementID);
            record_GameDetail.end_time = endTime;
        }


        /// <summary>
        /// Appends a click input with one touch sample and returns its position in inputRecords,
        /// which is Count - 1 after the append. With three inputs already stored, it returns 3. The
        /// caller keeps this id for SaveInputMarks, and -1 means there is no record. Inputs are not
        /// keyed by stage or question.
        /// </summary>
        public int CreateInputRecord(int stageIndex, int questionIndex, float response, float reaction, string elementID, bool isCorrect, float time, Vector2 pos)
        {
            if (record == null)
            {
                return -1;
            }

            GameInputRecord newRec = new GameInputRecord();

            newRec.stage_index = stageIndex;
            newRec.question_index = questionIndex;
            newRec.response_time = response;
            newRec.reaction_time = reaction;
            newRec.action = "click";
            newRec.element = elementID;

            newRec.is_correct = isCorrect;

            ELLEVO.TouchRecord touch = new ELLEVO.TouchRecord();
            touch.t = time;
            // The Unity Vector2 is converted component by component into an ELLEVO.Vector2.
            touch.p = new ELLEVO.Vector2(pos.x, pos.y);
            newRec.action_detail.Add(touch);

            record.inputRecords.Add(newRec);

            return record.inputRecords.IndexOf(newRec);
        }

        /// <summary>
        /// Indexes inputRecords directly with the id from CreateInputRecord. An id outside the
        /// list, including -1, makes the List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        private GameInputRecord GetInputRecord(int inputRecID)
        {
            if(record == null)
            {
                return null;
            }
            GameInputRecord inputRec= new GameInputRecord();

            inputRec = record.inputRecords[inputRecID];
            
                
            
            return inputRec;
        }

        public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, string elementID, int marks, int totalMarks, int marksLimit)
        {
            if (record == null)
            {
                return;
            }

            var questionRec = GetQuestionDetailRecord(stageIndex, questionIndex, elementID);

            questionRec.marks = marks;
            questionRec.marks_cumulative = totalMarks;
            questionRec.marks_limit = marksLimit;
        }

        /// <summary>
        /// recID must come from CreateInputRecord on the current record, because CreateRecord
        /// starts a new, empty input list.
        /// </summary>
        public void SaveInputMarks(int recID, int combo, int marks, int totalMarks, int marksLimit)
        {
            if (record == null)
            {
                return;
            }

            var _rec = GetInputRecord(recID);

            _rec.combo = combo;

            _rec.marks = marks;
            _rec.marks_cumulative = totalMarks;
            _rec.marks_limit = marksLimit;
        }

    }

}
