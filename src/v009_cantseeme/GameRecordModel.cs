/*
 * Builds and fills a single GameRecord for one play session, from start time through stages,
 * questions, per-element details, clicks, marks and the final result. CreateRecord must run first.
 * The other methods that touch record check it for null, except SaveStats, CreateStartStageDetails
 * and CreateStartQuestionDetail, which dereference it directly. Start methods add or replace
 * entries. The private Get helpers look entries up by stage, question or umbrella index so the end
 * and marks methods can update them in place. When a lookup fails, a warning is logged and a fresh
 * object not attached to record is returned, so values written to it are not kept.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

namespace v009_cantseeme{
public class GameRecordModel : GameRecordModelBase<GameRecordModel>{
    public GameRecordModel(){}

    /// <summary>
    /// The session being built; null until CreateRecord runs, and replaced wholesale by each later
    /// CreateRecord call.
    /// </summary>
    public GameRecord record {get;set;}

    /// <summary>
    /// Start, Awake and OnLevelWasLoaded each point instance at this object, so instance is set as
    /// early as Awake and set again after a scene load.
    /// </summary>
    void Start(){
        instance = this;
    }

	void OnLevelWasLoaded(int level){
		instance = this;
	}

    void Awake(){
        instance = this;
    }

    void OnDestroy(){
    }

    /// <summary>
    /// Appends the stage or, if one with the same stage_index exists, replaces it while moving the
    /// old questionRecords across. The old stageDetailRecords are not carried over, so the new
    /// stage keeps the empty list from its constructor. Example: starting stage 2 twice keeps stage
    /// 2's questions but resets its times and marks.
    /// </summary>
    void SetStartStageRecord(int stageIndex, GameStageRecord stageRec){
        int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex && x.stage_index != null);
        if(index == -1){
            record.stageRecords.Add(stageRec);
        }else{
            Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
            stageRec.questionRecords = record.stageRecords[index].questionRecords;
            record.stageRecords[index] = stageRec;
        }
    }

    /// <summary>
    /// Same add-or-replace rule one level down: a restarted question keeps its
    /// questionDetailRecords. If the stage is missing, GetStageRecord returns a detached stage, and
    /// the question is added to a list that record does not hold.
    /// </summary>
    void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec){
        GameStageRecord stageRec = GetStageRecord(stageIndex);
        List<GameQuestionRecord> question = stageRec.questionRecords;
        int index = question.FindIndex(x => x.question_index == questionIndex && x.question_index != null);
        if(index == -1){
            question.Add(qRec);
        }else{
            Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
            qRec.questionDetailRecords = question[index].questionDetailRecords;
            question[index] = qRec;
        }
    }

    /// <summary>
    /// Returns the stored stage with this index, or a new stage carrying only stage_index that is
    /// not added to record; returns null only when record is null.
    /// </summary>
    GameStageRecord GetStageRecord(int stageIndex){
        if(record != null){
            GameStageRecord stage;
            int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex && x.stage_index != null);
            if(index != -1){
                stage = record.stageRecords[index];
            }else{
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                stage = new GameStageRecord{
                    stage_index = stageIndex
                };
            }
            return stage;
        }
        return null;
    }

    /// <summary>
    /// Looks up the stage, then the question inside it, and each step falls back to a new detached
    /// object. A missing stage has an empty question list, so it always yields a detached question
    /// too.
    /// </summary>
    GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex){
        if(record != null){
            GameStageRecord stage = new GameStageRecord();
            GameQuestionRecord question = new GameQuestionRecord();
            int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex && x.stage_index != null);
            if(index != -1){
                stage = record.stageRecords[index];
            }else{
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                stage = new GameStageRecord{
                    stage_index = stageIndex
                };
            }
            index = stage.questionRecords.FindIndex(x => x.question_index == questionIndex && x.question_index != null);
            if(index != -1){
                question = stage.questionRecords[index];
            }else{
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                question = new GameQuestionRecord{
                    stage_index = stageIndex,
                    question_index = questionIndex
                };
            }
            return question;
        }
        return null;
    }

    /// <summary>
    /// Starts a fresh session and drops any earlier one. marks begins at 0, and isTraining is true
    /// only when GameGM's current engine is the training engine.
    /// </summary>
    public void CreateRecord(string _scope, int _tId, string _tName, int ? startLevel){
        record = new GameRecord{
            scope = _scope,
            t_id = _tId,
            t_name = _tName,
            isTraining = (GameGM.instance.currentGameEngine == GameController.GameEngine.training)? true: false,
            start_level = startLevel,
            marks = 0
        };
    }
        
    /// <summary>
    /// Stores wall-clock time from TimeTool alongside the game-clock time passed in.
    /// </summary>
    public void SaveStartGameTime(float gameTime){
        if(record != null){
            record.start_datetime = TimeTool.CurrentTime;
            record.start_time = gameTime;
        }
    }

    /// <summary>
    /// Creates a stage with end_time null and all three marks fields at 0, then lets
    /// SetStartStageRecord add it or replace an existing one.
    /// </summary>
    public void CreateStartStageData(int stageIndex, float startTime){
        if(record != null){
            GameStageRecord stage = new GameStageRecord();
            stage.stage_index = stageIndex;
            stage.start_time = startTime;
            stage.end_time = null;
            stage.marks = 0;
            stage.marks_cumulative = 0;
            stage.marks_limit = 0;
            SetStartStageRecord(stageIndex, stage);
        }
    }

    /// <summary>
    /// Question counterpart of CreateStartQuestionData's stage version; end_time stays null until
    /// CreateEndQuestionRecord runs.
    /// </summary>
    public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime){
        if(record != null){
            GameQuestionRecord question = new GameQuestionRecord();
            question.stage_index = stageIndex;
            question.question_index = questionIndex;
            question.start_time = startTime;
            question.end_time = null;
            SetStartQuestionRecord(stageIndex, questionIndex, question);
        }
    }

    /// <summary>
    /// Sets the end time on the stage found by index; if that stage was never started, the time
    /// lands on a detached stage and is lost.
    /// </summary>
    public void CreateEndStageRecord(int stageIndex, float endTime){
        if(record != null){
            GameStageRecord stage = GetStageRecord(stageIndex);
            stage.end_time = endTime;
        }
    }

    public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime){
        if(record != null){
            GameQuestionRecord question = GetQuestionRecord(stageIndex, questionIndex);
            question.end_time = endTime;
        }
    }

    /// <summary>
    /// play_time is stored as given; it is not derived here from the start and end times.
    /// </summary>
    public void SaveEndGameTime(float gameTime, float playTime){
        if(record != null){
            record.end_datetime = TimeTool.CurrentTime;
            record.end_time = gameTime;
            record.play_time = playTime;
        }
    }

    /// <summary>
    /// marks is set to 0 if still null, so after this call it holds a number; star and endLevel may
    /// stay null.
    /// </summary>
    public void SaveEndGameResult(int? star, bool active, int ? endLevel = null){
        if(record != null){
			if(record.marks == null){
            record.marks = 0;
			}
            record.star = star;
            record.active = active;
            record.end_level = endLevel;
        }
    }

    /// <summary>
    /// Stores the list as given without a null check on record. The loop only builds type:value
    /// pairs into a local string.
    /// </summary>
    public void SaveStats(List<GameStatisticRecord> _stats){
        record.stats = _stats;
        string statsStr = string.Empty;
        for(int i=0; i<record.stats.Count; i++){
            if(i < _stats.Count){
                statsStr += " " + record.stats[i].type + ":" + _stats[i].value;
            }
        }
    }

    /// <summary>
    /// Overwrites the session total; stage and question marks are not summed here.
    /// </summary>
    public void SaveGameMarks(int totalMarks){
        if(record != null){
            record.marks = totalMarks;
        }
    }

    /// <summary>
    /// Writes the stage's marks, running total and limit onto the stage found by index.
    /// </summary>
    public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit){
        if(record != null){
            GameStageRecord stage = GetStageRecord(stageIndex);
            stage.marks = marks;
            stage.marks_cumulative = totalMarks;
            stage.marks_limit = marksLimit;
        }
    }

    /// <summary>
    /// Question counterpart of SaveStageMarks, using GetQuestionRecord's stage-then-question
    /// lookup.
    /// </summary>
    public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit){
        if(record != null){
            GameQuestionRecord question = GetQuestionRecord(stageIndex, questionIndex);
            question.marks = marks;
            question.marks_cumulative = totalMarks;
            question.marks_limit = marksLimit;
        }
    }   

	/// <summary>
	/// Adds a new input entry on every call, so repeated clicks on one umbrella produce several
	/// entries. element holds the umbrella id as text. The main camera converts the screen position
	/// to world space, using its z as the distance from the camera. Only the world x and y are
	/// kept, with startTime, in the single touch sample.
	/// </summary>
	public void SaveClick(int stageIndex, int questionIndex, bool? isCorrect, float startTime, float reactTime, int umbrellaId, Vector3 inGamePos)
	{
		if (record != null)
		{
			GameInputRecord inputRecord = new GameInputRecord();
			inputRecord.response_time = startTime;
			inputRecord.reaction_time = reactTime;
			inputRecord.stage_index = stageIndex;
			inputRecord.question_index = questionIndex;
			inputRecord.is_correct = isCorrect;
			inputRecord.action = InputActions.click.ToString();
			inputRecord.element = umbrellaId.ToString();
			Vector3 worldPosition = Camera.main.ScreenToWorldPoint(inGamePos);
            ELLEVO.TouchRecord touchRecord;
            touchRecord = new ELLEVO.TouchRecord{ t = startTime, p = new ELLEVO.Vector2(worldPosition.x, worldPosition.y) };
			inputRecord.action_detail = new List<ELLEVO.TouchRecord>();
            inputRecord.action_detail.Add(touchRecord);
            record.inputRecords.Add(inputRecord);
		}
	}
    #region training input record
    /// <summary>
    /// Only logs the input; nothing is stored in record.
    /// </summary>
    public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, Vector2 worldPos){
        Debug.Log("SaveAssortedInput: , _input = " + _input);
    }
    #endregion

    /// <summary>
    /// Returns the first input whose element text equals the umbrella id and whose stage matches,
    /// so with several clicks on one umbrella in a stage the earliest is chosen. A miss yields a
    /// detached record holding only element.
    /// </summary>
    GameInputRecord GetInputRecord(int? stageIndex, int? umbrellaId){
		if(record != null){
			GameInputRecord input = new GameInputRecord();
			int index = record.inputRecords.FindIndex(x => (x.element == umbrellaId.ToString()) && (x.stage_index == stageIndex));
			if(index != -1){
				input = record.inputRecords[index];
			}else{
				Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
				input = new GameInputRecord{
					element = umbrellaId.ToString()
				};
			}
			return input;
		}
		return null;
    }

    /// <summary>
    /// Finds the stage, then the detail whose element_index equals the umbrella id as text. That id
    /// must match the elementIndex given to CreateStartStageDetails. Each miss logs a warning and
    /// falls back to a detached object.
    /// </summary>
    GameStageDetailRecord GetGameStageDetailRecord(int? stageIndex, int ? umbrellaId){
        if(record != null){
            GameStageRecord stage = new GameStageRecord();
            GameStageDetailRecord stageDetail = new GameStageDetailRecord();
            int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
            if(index != -1){
                stage = record.stageRecords[index];
            }else{
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                stage = new GameStageRecord{
                    stage_index = stageIndex
                };
            }
            index = stage.stageDetailRecords.FindIndex(x => x.element_index == umbrellaId.ToString());
            if(index != -1){
                stageDetail = stage.stageDetailRecords[index];
            }else{
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                stageDetail = new GameStageDetailRecord{
                    stage_index = stageIndex, 
                    element_index = umbrellaId.ToString()
                };
            }
            return stageDetail;
        }
        return null;
    }

    /// <summary>
    /// Three-level lookup: stage, then question, then the first detail in that question whose
    /// question_index matches. Details are filtered only by question_index, so when a question
    /// holds several details the first one is returned.
    /// </summary>
    GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex){
        if(record != null){
            GameStageRecord stage = new GameStageRecord();
            GameQuestionRecord question = new GameQuestionRecord();
            GameQuestionDetailRecord qDetailRec = new GameQuestionDetailRecord();
            int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex && x.stage_index != null);
            if(index != -1){
                stage = record.stageRecords[index];
            }else{
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                stage = new GameStageRecord{
                    stage_index = stageIndex
                };
            }
            index = stage.questionRecords.FindIndex(x => x.question_index == questionIndex && x.question_index != null);
            if(index != -1){
                question = stage.questionRecords[index];
            }else{
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                question = new GameQuestionRecord{
                    stage_index = stageIndex,
                    question_index = questionIndex
                };
            }
            index = question.questionDetailRecords.FindIndex(x => x.question_index == questionIndex && x.question_index != null);
            if(index != -1){
                qDetailRec = question.questionDetailRecords[index];
            }else{
                Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                qDetailRec = new GameQuestionDetailRecord{
                    stage_index = stageIndex,
                    question_index = questionIndex
                };
            }
            return qDetailRec;
        }
        return null;
    }

    /// <summary>
    /// Appends to stageRecords[_stageIndex] by list position, not by stage_index. Stages must
    /// therefore have been added in order 0, 1, 2 with no gaps, or the detail goes to another stage
    /// or the index throws. start_time comes from GameGM's scaled game time, not from a parameter.
    /// </summary>
    public void CreateStartStageDetails(int _stageIndex, Vector2 startPosition, Vector2 _startVelocity, int _elementIndex, UmbrellaAttrRecord _attr){
        GameStageDetailRecord stageDetails = new GameStageDetailRecord();
        stageDetails.start_time = (GameGM.instance.GetScaledGameTime());
        stageDetails.stage_index = _stageIndex;
		// Widening to Vector3 gives z = 0; only x and y are copied.
		Vector3 svector = (Vector3)startPosition;
		stageDetails.start_position = new ELLEVO.Vector2(svector.x, svector.y);
		Vector3 vector = (Vector3)_startVelocity;
		stageDetails.start_velocity = new ELLEVO.Vector2 (vector.x, vector.y);
        stageDetails.element_index = _elementIndex.ToString();
        stageDetails.umbrella_attr = _attr;
        record.stageRecords[_stageIndex].stageDetailRecords.Add(stageDetails);
    }

    /// <summary>
    /// Writes end time, correctness and end x and y onto this umbrella's detail. If umbrellaId
    /// differs from the elementIndex used at start, the values go to a detached object.
    /// </summary>
    public void SaveEndStageDetails(bool? isCorrect, int stageIndex, int umbrellaId, Vector3 InGamePos,  float disappearTime){
        if(record != null){
        	GameStageDetailRecord stageDetails = GetGameStageDetailRecord(stageIndex, umbrellaId);
			stageDetails.end_time = disappearTime;
			stageDetails.is_correct = isCorrect;
			Vector3 vector = InGamePos;
			stageDetails.end_position = new ELLEVO.Vector2(vector.x, vector.y);
        }
    }

	/// <summary>
	/// The marks go onto the earliest click on this umbrella in the stage, as chosen by
	/// GetInputRecord.
	/// </summary>
	public void SaveInputMarks(int ? stageIndex, int ? umbrellaId, int marks, int totalMarks, int marksLimit)
	{
		if (record != null)
		{
			GameInputRecord inputRecord = GetInputRecord(stageIndex, umbrellaId);
			inputRecord.marks = marks;
			inputRecord.marks_cumulative = totalMarks;
			inputRecord.marks_limit = marksLimit;
		}
	}

	/// <summary>
	/// Writes marks for one umbrella's detail, found by the same element text that
	/// SaveEndStageDetails uses.
	/// </summary>
	public void SaveStageDetailMarks(int? stageIndex, int? umbrellaId, int marks, int totalMarks, int marksLimit)
	{
		if (record != null)
		{
			GameStageDetailRecord stageDetail = GetGameStageDetailRecord(stageIndex, umbrellaId);
			stageDetail.marks = marks;
			stageDetail.marks_cumulative = totalMarks;
			stageDetail.marks_limit = marksLimit;
		}
	}

    /// <summary>
    /// Appends at stageRecords[stage_index].questionRecords[question_index] by list position, so
    /// both indices must equal positions in their lists, and a null index throws on the cast. If
    /// left unset, the detail's default indices of 0 send it to the first question of the first
    /// stage.
    /// </summary>
    public void CreateStartQuestionDetail(GameQuestionDetailRecord qDetail){
        if(record != null){
            int stageIndex = (int)qDetail.stage_index;
            int questionIndex = (int)qDetail.question_index;
            record.stageRecords[stageIndex].questionRecords[questionIndex].questionDetailRecords.Add(qDetail);
        }
    }

    /// <summary>
    /// Writes to the detail chosen by GetQuestionDetailRecord, which is the first one under that
    /// question.
    /// </summary>
    public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit){
        if(record != null){
            GameQuestionRecord question = GetQuestionRecord(stageIndex, questionIndex);
            GameQuestionDetailRecord qDetailRec = GetQuestionDetailRecord(stageIndex, questionIndex);
            qDetailRec.marks = marks;
            qDetailRec.marks_cumulative = totalMarks;
            qDetailRec.marks_limit = marksLimit;
        }
    }

    public void SaveEndQuestionRecordBoolIsCorrect(int stageIndex, int questionIndex, bool ? isCorrect, int ? combo){
        if(record != null){
            GameQuestionRecord question = GetQuestionRecord(stageIndex, questionIndex);
            question.is_correct = isCorrect;
            question.combo = combo;
        }
    }
}
}
