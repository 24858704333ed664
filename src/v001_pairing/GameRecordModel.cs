/*
 * A singleton store that builds the GameRecord for one session and fills it in as the game reports
 * events. CreateRecord must run first; most save methods then return without effect while record
 * is null. Stages and questions are looked up by stage_index and question_index. Starting one that
 * already exists replaces it but carries over its child list. The expected order is: CreateRecord;
 * SaveStartGameTime; for each stage, CreateStartStageData before any CreateStartQuestionData,
 * question saves or end records; and finally the end-game, marks and stats calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace v001_pairing
{
    public class GameRecordModel : GameRecordModelBase<GameRecordModel>
    {
        public GameRecord record { get; set; }

        /// <summary>
        /// Awake, Start and OnLevelWasLoaded each assign instance to this object, so the static
        /// holds whichever object ran one of them last.
        /// </summary>
        private void Start()
        {
            instance = this;
        }
        //  Initialize the values in OnLevelWasLoaded. If everything is ok, there should be no need to initialize in Start.
        void OnLevelWasLoaded(int level)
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

        //  Request new data in data model
        private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
        {
            //  If existing, replace with the new one for the meantime
            int result = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
            // FindIndex returns -1 when no stage has this index. On a match, the new record takes
            // over the old questionRecords list, so questions already logged for the stage are
            // kept while its times and marks are replaced.
            if (result == -1)
            {
                record.stageRecords.Add(stageRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                stageRec.questionRecords = record.stageRecords[result].questionRecords;
                record.stageRecords[result] = stageRec;
            }
        }

        /// <summary>
        /// Finds the stage through GetStageRecord. If the stage was never started, that call
        /// returns a new record outside stageRecords, so the question is added there and is not
        /// stored in the session. A repeated question_index gets the same carry-over as stages,
        /// here for questionDetailRecords.
        /// </summary>
        private void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
        {
            //  If existing, replace with the new one for the meantime
            var stageRec = GetStageRecord(stageIndex);
            var questionRecs = stageRec.questionRecords;
            int resultQuestion = questionRecs.FindIndex(x => x.question_index == questionIndex);
            if (resultQuestion == -1)
            {
                questionRecs.Add(qRec);
            }
            else
            {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords = questionRecs[resultQuestion].questionDetailRecords;
                questionRecs[resultQuestion] = qRec;
            }
        }

        /// <summary>
        /// Returns null only when there is no record. A missing stage gives a fresh GameStageRecord
        /// that is not added to stageRecords, so values that callers such as CreateEndStageRecord
        /// write to it are not kept.
        /// </summary>
        private GameStageRecord GetStageRecord(int stageIndex)
        {
            if (record != null)
            {
                GameStageRecord result;
                int stageRecIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (stageRecIndex != -1)
                {
                    result = record.stageRecords[stageRecIndex];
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
        /// The same lookup as GetStageRecord, one level deeper. A missing stage or question yields
        /// a fresh record carrying the requested indices but not attached to the session, so values
        /// set on it are not kept.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
        {
            if (record != null)
            {
                GameStageRecord stageRec = new GameStageRecord();
                GameQuestionRecord questionRec = new GameQuestionRecord();
                int stageRecIndex = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (stageRecIndex != -1)
                {
                    stageRec = record.stageRecords[stageRecIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRec = new GameStageRecord { stage_index = stageIndex };
                }

                int questionRecIndex = stageRec.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if(questionRecIndex != -1)
                {
                    questionRec = stageRec.questionRecords[questionRecIndex];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    questionRec = new GameQuestionRecord { stage_index = stageIndex,question_index = questionIndex };
                }
              
                return questionRec;
            }
            return null;
        }

        /// <summary>
        /// Starts a new session record, replacing any earlier one along with its data. isTraining
        /// follows whether GameGM's current engine is the training engine, and marks start at 0.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
        {
            GameRecord _record = new GameRecord
            {
                scope = _scope,
                t_id = _tId,
                t_name = _tName,
                isTraining = (GameGM.instance.currentGameEngine == GameController.GameEngine.training) ? true : false,
                start_level = startLevel,
                marks = 0
            };
            record = _record;
        }

        /// <summary>
        /// To save the time when the game starts
        /// </summary>
        public void SaveStartGameTime(float gameTime)
        {
            // start_datetime takes the wall-clock time from TimeTool, while start_time keeps the
            // game clock value passed in.
            if (record != null)
            {
                record.start_datetime = TimeTool.CurrentTime;

                record.start_time = gameTime;
            }

        }
        /// <summary>
        /// To create the new GameStageData which one for one stage
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime)
        {
            // Stage marks start at 0 and end_time at null until SaveStageMarks and
            // CreateEndStageRecord fill them in.
            if (record != null)
            {
                //  If existing, replace with the new one for the meantime
                var st = new GameStageRecord
                {
                    stage_index = stageIndex,
                    start_time = startTime,
                    end_time = null,
                    marks = 0,
                    marks_cumulative = 0,
                    marks_limit = 0,
                };
                SetStartStageRecord(stageIndex, st);
            }
        }
        /// <summary>
        /// To create the new GameQuestionData which one for one questioning
        /// </summary>
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime)
        {
            if (record != null)
            {
                //  If existing, replace with the new one for the meantime
                var qrec = new GameQuestionRecord
                {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    start_time = startTime,
                    end_time = null
                };
                SetStartQuestionRecord(stageIndex, questionIndex, qrec);
            }
        }
        /// <summary>
        /// when the stage end, to call this function in GameRecordModel
        /// </summary>
        public void CreateEndStageRecord(int stageIndex, float endTime)
        {
            // Call after CreateStartStageData for the same stage; otherwise the end time goes onto
            // a record that is not kept.
            if (record != null)
            {
                var stage_record = GetStageRecord(stageIndex);
                stage_record.end_time = endTime;
            }
        }
        /// <summary>
        /// when the questioning end, to call this function in GameRecordModel
        /// </summary>
        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
        {
            // Call after CreateStartQuestionData for the same indices; otherwise the end time goes
            // onto a record that is not kept.
            Debug.Log("Create End Question Record");

            if (record != null)
            {
                var question_record = GetQuestionRecord(stageIndex, questionIndex);
                question_record.end_time = endTime;
            }
        }
        /// <summary>
        /// Adds one detail record per block group, each copying the question's indices and start
        /// time. Null or empty input adds nothing. Repeated calls append again, so the same groups
        /// can be listed more than once.
        /// </summary>
        public void SaveBlockQuestions(int stageIndex, int questionIndex, List<BlockQuestion> blockQuestion)
        {
            if(blockQuestion != null && blockQuestion.Count > 0)
            {
                var questionRecord = GetQuestionRecord(stageIndex, questionIndex);

                GameQuestionDetailRecord blockDetailRecord = null;
                for (int i = 0; i < blockQuestion.Count; i++)
                {
                    blockDetailRecord = new GameQuestionDetailRecord();
                    blockDetailRecord.question_index = questionRecord.question_index;
                    blockDetailRecord.stage_index = questionRecord.stage_index;
                    blockDetailRecord.start_time = questionRecord.start_time;
                    blockDetailRecord.element_index = blockQuestion[i].blockGroupIndex.ToString();
                    BlockAttrRecord blockAttrRecord;
                    blockDetailRecord.block_attr = blockAttrRecord = new BlockAttrRecord();
                    blockAttrRecord.block_index = blockQuestion[i].blockGroupIndex;
                    blockAttrRecord.type = blockQuestion[i].type;
                    blockAttrRecord.color_index = blockQuestion[i].colorIndex;

                    string imageTypes = string.Empty;
                    // Indices are appended in blockDatas order with no separator; for example,
                    // image indices 2, 0 and 3 give "203".
                    for (int j = 0; j < blockQuestion[i].blockDatas.Length; j++)
                    {
                        imageTypes += blockQuestion[i].blockDatas[j].imageIndex.ToString();
                    }
                    blockAttrRecord.image_types = imageTypes;

                    questionRecord.questionDetailRecords.Add(blockDetailRecord);
                }
            }            
        }

        /// <summary>
        /// Appends one hint detail whose start_time and spawn_time are both currentTime, and copies
        /// mapPos into an ELLEVO.Vector2 grid position.
        /// </summary>
        public void SaveHintQuestion(int stageIndex, int questionIndex, float currentTime, int currentHintIndex, int colorIndex, BlockGroupHint hint)
        {
            var questionRecord = GetQuestionRecord(stageIndex,questionIndex);

            GameQuestionDetailRecord hintRecord = new GameQuestionDetailRecord();
            hintRecord.question_index = questionRecord.question_index;
            hintRecord.stage_index = questionRecord.stage_index;
            hintRecord.start_time = currentTime;
            hintRecord.element_index = currentHintIndex.ToString();
            HintAttrRecord hintAttr;
            hintRecord.hint_attr = hintAttr = new HintAttrRecord();
            hintAttr.hint_index = currentHintIndex;
            hintAttr.type = hint.type;
            hintAttr.grid_pos = new ELLEVO.Vector2(hint.mapPos.x, hint.mapPos.y);
            hintAttr.color_index = colorIndex;
            hintAttr.spawn_time = currentTime;
            questionRecord.questionDetailRecords.Add(hintRecord);
           
        }
        /// <summary>
        /// Stores the grid size, layout and both answer lists on the question and sets is_correct
        /// to true.
        /// </summary>
        public void SaveQuestionAns(int stageIndex, int questionIndex, int gridSize, int[,] layout, List<Dictionary<string, ELLEVO.Vector2>> modelAns, List<Dictionary<string, ELLEVO.Vector2>> playerAns)
        {
            if (record != null)
            {
                var question_record = GetQuestionRecord(stageIndex, questionIndex);
                question_record.grid_size = gridSize;
                question_record.layout = layout;
                question_record.model_ans = modelAns;
                question_record.player_ans = playerAns;
                question_record.is_correct = true;
            }
        }
        /// <summary>
        /// Pairs with SaveStartGameTime: end_datetime is wall-clock time, while end_time and
        /// play_time are the values passed in.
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
        //  save game star and total mark
        public void SaveEndGameResult(int? star, bool active, int? endLevel = null)
        {
            // A null marks value becomes 0 so the record has a total. star and endLevel are stored
            // as given, including null.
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
        /// <summary>
        /// Stores the list object itself on the record, so later changes the caller makes to it
        /// show in the record.
        /// </summary>
        public void SaveStats(List<GameStatisticRecord> _stats)
        {
            record.stats = _stats;

            string data = string.Empty;
            for (int i = 0; i < record.stats.Count; i++)
            {
                if (i < _stats.Count)
                {
                    data += " " + record.stats[i].type + ":" + _stats[i].value;
                }
            }
        }
        public void SaveGameMarks(int totalMarks)
        {
            // Overwrites the total, whereas SaveEndGameResult only fills a null total with 0.
            if (record != null)
            {
                record.marks = totalMarks;
            }
        }

        //  save stage marks
        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit)
        {
            if (record != null)
            {
                var stage_record = GetStageRecord(stageIndex);
                stage_record.marks = marks;
                stage_record.marks_cumulative = totalMarks;
                stage_record.marks_limit = marksLimit;
            }
        }
        //  save question mark
        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
        {
            // Sets the same fields as SaveStageMarks, but on the question record. A question that
            // was never started gets a record outside the session, so these values are not kept.
            if (record != null)
            {
                var question_record = GetQuestionRecord(stageIndex, questionIndex);
                question_record.marks = marks;
                question_record.marks_cumulative = totalMarks;
                question_record.marks_limit = marksLimit;
            }
        }
		
		/// <summary>
		/// Appends without checking for duplicates; SaveEndDrag reads the last entry of this list.
		/// </summary>
		public void SaveGameInputRecord(GameInputRecord gameInputRecord)
		{
			if(record != null)
			{
				record.inputRecords.Add(gameInputRecord);
			}
		}
		
		public void SaveStartDrag(int stageIndex, int questionIndex,float startTime, Vector3 startPos, float reactTime, int fishGroupId, int startGrid)
		{
			if(record != null)
			{
				GameInputRecord gameInputRec = new GameInputRecord();
			}
		}
		
		public void SaveDragging(int stageIndex, int questionIndex, int fishGroupId, float currentTime, Vector3 worldPos)
		{
			if(record!=null)
			{
			}
		}
		public void SaveEndDrag(int stageIndex, int questionIndex,int fishGroupId, float currentTime, int endGrid, Vector3 worldPos, bool isError)
		{
			if(record != null)
			{
				// Reads the newest input record, so at least one input must already be saved, and
				// its element must hold an integer string for int.Parse.
				GameInputRecord gameInputRec = record.inputRecords[record.inputRecords.Count - 1];
				
				if(gameInputRec.stage_index == stageIndex && gameInputRec.question_index == questionIndex && int.Parse(gameInputRec.element) == fishGroupId)
				{
				}
			}
		}
		
		public void SaveClick(int stageIndex, int questionIndex,float startTime, float endTime, float reactTime, int fishGroupId, int startGrid, int endGrid, Vector3 startWorldPos, Vector3 endWorldPos)
		{
			if(record != null)
			{
				GameInputRecord gameInputRec = new GameInputRecord();
			}
		}
		
		public void SaveDragError(int stageIndex, int questionIndex,float startTime, float endTime, float reactTime, int fishGroupId, int startGrid, int endGrid, Vector3 startWorldPos, Vector3 endWorldPos)
		{
			if(record != null)
			{
				GameInputRecord gameInputRec = new GameInputRecord();
			}
		}
		
		public void SaveClickError(int stageIndex, int questionIndex,float startTime, float endTime, float reactTime, int fishGroupId, int startGrid, int endGrid, Vector3 startWorldPos, Vector3 endWorldPos)
		{
			if(record != null)
			{
				GameInputRecord gameInputRec = new GameInputRecord();
			}
		}
		
		public void SaveAssortedInput(int stageIndex, int questionIndex,AssortedInput _input, float startTime, Vector2 worldPos)
		{
			Debug.Log("SaveAssortedInput: , _input = "+_input);
		}
    }

   

}
