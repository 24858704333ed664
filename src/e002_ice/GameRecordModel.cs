/*
 * Keeps the session's single GameRecord and fills it in as play goes on. CreateRecord starts the
 * record, the start and end methods add or update stage and question entries, and the Save methods
 * attach times, marks, inputs and results. Most methods do nothing while no record exists, but
 * SaveStats, CreateStageDetails and CreateQuestionDetails use the record directly. Stages and
 * questions are found by their stage_index and question_index values, except in the two
 * Create…Details methods, which index the lists by position. When a lookup finds nothing, the
 * getters log a warning and return a new record that is not added to the tree, so values written
 * to it are not kept.
 */
using System.Collections.Generic;
using UnityEngine;

namespace e002_ice
{
    public class GameRecordModel : GameRecordModelBase< GameRecordModel >
    {
        public GameRecord record { get; set; }

        /// <summary>
        /// Awake, Start and each level load all point instance at this component, so instance
        /// refers to it from Awake on and again after every scene load.
        /// </summary>
        private void Start()
		{
			instance = this;
		}

		private void OnLevelWasLoaded ( int level )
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
		/// Adds the stage record if no entry has this stage_index. Otherwise it replaces that entry
		/// in place but carries its questionRecords over. So restarting stage 0 keeps its
		/// questions, while its start time, marks and stageDetailRecords come from the new record.
		/// </summary>
		void SetStartStageRecord(int stageIndex, GameStageRecord stageRec)
		{
			int rec = record.stageRecords.FindIndex (x => (x.stage_index == stageIndex) && (x.stage_index != null));

			if (rec == -1) 
			{
				record.stageRecords.Add (stageRec);
			} 
			else 
			{
				Debug.Log ("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");

				stageRec.questionRecords = record.stageRecords [rec].questionRecords;
				record.stageRecords [rec] = stageRec;
			}

		}

		/// <summary>
		/// Uses the same add-or-replace rule for questions, carrying questionDetailRecords over. If
		/// the stage was never started, GetStageRecord returns a detached placeholder, and the
		/// question is added to that placeholder instead of the record.
		/// </summary>
		void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec)
		{
			GameStageRecord currentStageRec = GetStageRecord (stageIndex);
			List<GameQuestionRecord> qArray = currentStageRec.questionRecords;
			int quest = qArray.FindIndex (x => (x.question_index == questionIndex) && (x.question_index != null));

			if (quest == -1) 
			{
				qArray.Add (qRec);
			} 
			else 
			{
				Debug.Log ("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords = qArray[quest].questionDetailRecords;
				qArray [quest] = qRec;
			}
		}

		/// <summary>
		/// Returns the stored stage entry with this stage_index. If there is none, it logs a
		/// warning and returns a new, unattached record with that index. It returns null only when
		/// no record exists.
		/// </summary>
		GameStageRecord GetStageRecord(int stageIndex)
		{
			if (record != null) {

				GameStageRecord stageRec = new GameStageRecord ();
				int stage = record.stageRecords.FindIndex (x => (x.stage_index == stageIndex) && (x.stage_index != null));

				if (stage != -1) 
				{
					stageRec = record.stageRecords [stage];
				} 
				else 
				{
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					stageRec = new GameStageRecord ()
					{ 
						stage_index = stageIndex,
					};
				}

				return stageRec;
			}
			return null;
		}

		/// <summary>
		/// Finds the stage the same way GetStageRecord does, then finds the question within it by
		/// question_index, with the same unattached fallback at each level. For example, asking for
		/// stage 1 question 3 when there is no stage 1 gives a fresh record with indices 1 and 3
		/// that nothing else can see.
		/// </summary>
		GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex)
		{
			if (record != null) {

				GameStageRecord stageRec = new GameStageRecord();
				GameQuestionRecord questRec = new GameQuestionRecord();
				int stage = record.stageRecords.FindIndex (x => (x.stage_index == stageIndex) && (x.stage_index != null));

				if (stage != -1) 
				{
					stageRec = record.stageRecords [stage];
				} 
				else 
				{
					Debug.Log ("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					stageRec = new GameStageRecord ()
					{ 
						stage_index = stageIndex,
					};
				}
                // The stage variable is reused here to hold the question's position.
                stage = stageRec.questionRecords.FindIndex(x => (x.question_index == questionIndex) && (x.question_index != null));
                if (stage != -1)
                {
                    questRec = stageRec.questionRecords[stage];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    questRec = new GameQuestionRecord()
                    {
                        stage_index = stageIndex,
                        question_index = questionIndex
                    };
                }

				return questRec;
			}
			return null;
		}

		/// <summary>
		/// Replaces any existing record. isTraining is true only when GameGM's current engine is
		/// the training engine, and marks starts at 0.
		/// </summary>
		public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel)
		{
            GameRecord re = new GameRecord() {
                scope = _scope,
                t_id = _tId,
                t_name = _tName,
                isTraining = GameGM.instance.currentGameEngine == GameController.GameEngine.training? true : false,
                start_level = startLevel,
                marks = 0
            };
            this.record = re;
		}

		/// <summary>
		/// Stores both the wall-clock time from TimeTool and the given game time.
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
		/// Starts a stage with zero marks and no end time; calling this again for the same stage
		/// index goes through SetStartStageRecord's replace rule.
		/// </summary>
		public void CreateStartStageData(int stageIndex, float startTime)
		{
			if (record != null) 
			{
				GameStageRecord currentStageRec = new GameStageRecord ()
				{ 
					stage_index = stageIndex,
					start_time = startTime,
					end_time = null,
					marks = 0,
					marks_cumulative = 0,
					marks_limit = 0
				};

				SetStartStageRecord (stageIndex, currentStageRec);
			}
		}

		/// <summary>
		/// A question started for a stage that has no stage entry is not kept; see
		/// SetStartQuestionRecord.
		/// </summary>
		public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime)
		{
			if (record != null) 
			{                

				GameQuestionRecord currentQuestRec = new GameQuestionRecord ()
				{ 
					stage_index = stageIndex,
					question_index = questionIndex,
					start_time = startTime,
					end_time = null
				};               

				SetStartQuestionRecord (stageIndex, questionIndex, currentQuestRec);
			}
		}

		/// <summary>
		/// Sets end_time on the stored stage; an unknown stage index only updates a throwaway
		/// placeholder.
		/// </summary>
		public void CreateEndStageRecord(int stageIndex, float endTime)
		{
			if (record != null) 
			{
                GameStageRecord currentStageRec = GetStageRecord(stageIndex);
                currentStageRec.end_time = endTime;
		    }
		}

		public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime)
		{
			if (record != null) 
			{                

                GameQuestionRecord currentQuestRec = GetQuestionRecord(stageIndex, questionIndex); 
				currentQuestRec.end_time = endTime;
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
		/// marks is set to 0 if it is still null, so a record finished here never leaves marks
		/// null.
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

        /// <summary>
        /// Unlike most savers, this has no record check, so it throws if CreateRecord has not run.
        /// The record keeps the caller's list object itself.
        /// </summary>
        public void SaveStats(List<GameStatisticRecord> _stats)
        {
            record.stats = _stats;
            string output = string.Empty;

            for (int i = 0; i < record.stats.Count; ++i)
            {
                if (i < _stats.Count)
                {
                    output = output + " "+record.stats[i].type + ":" + _stats[i].value;
                }

            }
        }

		public void SaveGameMarks(int totalMarks )
		{
			if (record != null) 
			{
                record.marks = totalMarks;
			}
            
		}

		/// <summary>
		/// Writes the stage marks, the running total and the limit onto the stored stage entry, or
		/// onto a discarded placeholder if the stage is unknown.
		/// </summary>
		public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit)
		{
			if (record != null) 
			{
                GameStageRecord currentStageRec = GetStageRecord(stageIndex); 
                currentStageRec.marks = marks;
                currentStageRec.marks_cumulative = totalMarks;
                currentStageRec.marks_limit = marksLimit;
			}
		}

		public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit)
		{
			if (record != null) 
			{
                GameQuestionRecord currentQuestRec = GetQuestionRecord(stageIndex, questionIndex); 
                currentQuestRec.marks = marks;
                currentQuestRec.marks_cumulative = totalMarks;
                currentQuestRec.marks_limit = marksLimit;
			}

		}
        
		/// <summary>
		/// Appends one input entry per tap. value and element are the nullable ints converted to
		/// text. The screen position is turned into a world point through the main camera, and only
		/// its x and y are kept, with respTime as the touch time.
		/// </summary>
		public void SaveClick(int stageIndex, int questionIndex, float respTime, float reactTime, int? _value, int? iceIndex, string _action, string _answerInBox, bool? _isCorrect, bool? _isBomb, Vector3 inGamePos)
		{
			if (record != null) 
			{

				GameInputRecord input = new GameInputRecord () 
				{ 	
					response_time = respTime,
					reaction_time = reactTime,
					stage_index = stageIndex,
					question_index = questionIndex,
					value = _value.ToString(),
					action = _action,
					element = iceIndex.ToString(),
					number_in_answerbox = _answerInBox,
					is_correct = _isCorrect,
					is_bomb = _isBomb
				};

				Vector3 v = Camera.main.ScreenToWorldPoint (inGamePos);
				ELLEVO.TouchRecord tr = new ELLEVO.TouchRecord ()
				{ 	
					t = respTime,
					p = new ELLEVO.Vector2(v.x,v.y)           
				};              

				// Replaces the list the constructor made, leaving exactly one touch sample.
				input.action_detail = new List<ELLEVO.TouchRecord> ();
				input.action_detail.Add (tr);

				record.inputRecords.Add (input);
			}
		}

		/// <summary>
		/// Has the same shape as SaveClick, but for the reset action: the answer, element and flags
		/// are all null, and the action is the enum name of InputActions.reset.
		/// </summary>
		public void SaveResetClick(int stageIndex, int questionIndex, float respTime, float reactTime, Vector3 inGamePos )
		{
			if (record != null) 
			{

				GameInputRecord input = new GameInputRecord () 
				{ 	
					response_time = respTime,
					reaction_time = reactTime,
					stage_index = stageIndex,
					question_index = questionIndex,
					value = null,
					action = InputActions.reset.ToString(),
					element = null,
					number_in_answerbox = null,
					is_correct = null,
                    is_bomb = null
                };

				Vector3 v = Camera.main.ScreenToWorldPoint (inGamePos);
				ELLEVO.TouchRecord tr = new ELLEVO.TouchRecord ()
				{ 	
					t = respTime,
					p = new ELLEVO.Vector2(v.x,v.y)           
				};              

				input.action_detail = new List<ELLEVO.TouchRecord> ();
				input.action_detail.Add (tr);

				record.inputRecords.Add (input);
			}
		}

		/// <summary>
		/// Only logs the input; nothing is added to the record.
		/// </summary>
		public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, Vector2 worldPos)
		{
			Debug.Log ("SaveAssortedInput: , _input = " + _input);
		}

        /// <summary>
        /// Marks the end of an ice block. The entry is looked up by stage and by an element_index
        /// equal to the ice index as text, which is the form CreateStageDetails stores.
        /// </summary>
        public void SaveIceDisappear(int stageIndex, bool? isBombed, int _index, float endTime)
        {
            if (record != null)
            {
                GameStageDetailRecord currentStageDetailRec = GetGameStageDetailRecord(stageIndex, _index);
                currentStageDetailRec.is_bombed = isBombed;
                currentStageDetailRec.end_time = endTime;
            }
        }

        /// <summary>
        /// Uses _stageIndex as a list position rather than matching stage_index, so stages must
        /// have been started in order from 0 for the entry to land in the right stage. There is no
        /// record check.
        /// </summary>
        public void CreateStageDetails(int _stageIndex, float startTime, IceAttrRecord _iceAttr )
		{
			GameStageDetailRecord currentStageDetailRec = new GameStageDetailRecord()
			{ 
				stage_index = _stageIndex,
				start_time = startTime,
                column_index = _iceAttr.column_index,
                ice_attr = _iceAttr,
				element_index = _iceAttr.ice_index.ToString()
			};

			record.stageRecords [_stageIndex].stageDetailRecords.Add (currentStageDetailRec);
		}

		/// <summary>
		/// Uses the same positional rule for both stage and question: stage 2 question 4 means the
		/// fifth question of the third started stage.
		/// </summary>
		public void CreateQuestionDetails(int _stageIndex, int _questionIndex, string _question, string _operation)
		{
			GameQuestionDetailRecord currentQuestDetailRec = new GameQuestionDetailRecord()
			{ 
				question_index = _questionIndex,
				stage_index = _stageIndex,
				question = _question,
				operation = _operation
			};


			record.stageRecords [_stageIndex].questionRecords[_questionIndex].questionDetailRecords.Add (currentQuestDetailRec);
		}

		/// <summary>
		/// correctAnswer is stored as text; results go onto the stored question or onto a discarded
		/// placeholder.
		/// </summary>
		public void SaveEndQuestionData(int stageIndex, int questionIndex, bool? isCorrect, int? correctAnswer, string playerAnswer)
		{
			if (record != null) 
			{
				GameQuestionRecord currentQuestRec = GetQuestionRecord (stageIndex, questionIndex);
				currentQuestRec.is_correct = isCorrect;
				currentQuestRec.correct_ans = correctAnswer.ToString();
				currentQuestRec.player_ans = playerAnswer;
			}
		}

        /// <summary>
        /// The stage match here does not exclude a null stage_index, so a null stageIndex matches a
        /// stage whose index is null. The first detail whose element_index equals iceIndex as text
        /// is returned.
        /// </summary>
        GameStageDetailRecord GetGameStageDetailRecord(int? stageIndex, int? iceIndex)
        {
            if (record != null)
            {

                GameStageRecord stageRec = new GameStageRecord();
                GameStageDetailRecord detailRec = new GameStageDetailRecord();
                int stage = record.stageRecords.FindIndex(x => (x.stage_index == stageIndex));

                if (stage != -1)
                {
                    stageRec = record.stageRecords[stage];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    stageRec = new GameStageRecord()
                    {
                        stage_index = stageIndex,
                    };
                }
                stage = stageRec.stageDetailRecords.FindIndex(x => ((x.element_index == iceIndex.ToString())));

                if (stage != -1)
                {
                    detailRec = stageRec.stageDetailRecords[stage];
                }
                else
                {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    detailRec = new GameStageDetailRecord()
                    {
                        stage_index = stageIndex,
                        element_index = iceIndex.ToString()
                    };
                }

                return detailRec;
            }
            return null;
          }
    }
}
