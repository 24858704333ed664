/*
 * Builds one GameRecord per play session as a tree: a list of stage records, each holding question
 * records, plus a flat list of input records. CreateRecord must run first, and most public save
 * methods do nothing while record is null. Start methods add or replace entries keyed by stage and
 * question index, and the later save methods look those entries up by the same keys and write into
 * them. A lookup that misses logs a warning and returns a new record that is not attached to the
 * tree, so writes to it are not stored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace v011_mostcolor {
    public class GameRecordModel : GameRecordModelBase<GameRecordModel> {
        public GameRecord record { get; set; }

        public GameRecordModel() : base() {
        }

        /// <summary>
        /// The shared instance is also reassigned in Awake and OnLevelWasLoaded, so the most recent
        /// of those calls sets it.
        /// </summary>
        private void Start () {
            instance = this;
        }

        private void OnLevelWasLoaded (int level) {
            instance = this;
        }

        void Awake() {
            instance = this;
        }

        void OnDestroy () {
        }

        /// <summary>
        /// Adds the stage, or replaces the entry with the same stage_index. For example, starting
        /// stage 2 a second time swaps in the new timing and zeroed marks but keeps stage 2's
        /// question list.
        /// </summary>
        void SetStartStageRecord (int stageIndex, GameStageRecord stageRec) {
            int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex && x.stage_index != null);
            if (index == -1) {
                //List does NOT contain such element
                record.stageRecords.Add(stageRec); //add it
            } else {
                //List contains such element already
                Debug.Log($"<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                // Carries the old question records over so that replacing a stage does not drop
                // questions already recorded for it.
                stageRec.questionRecords = record.stageRecords[index].questionRecords;
                record.stageRecords[index] = stageRec; //update it
            }
        }

        /// <summary>
        /// The stage must already be stored through CreateStartStageData, so that the question
        /// lands in the stored stage's list. A repeated question index replaces the entry but keeps
        /// its questionDetailRecords.
        /// </summary>
        void SetStartQuestionRecord (int stageIndex, int questionIndex, GameQuestionRecord qRec) {
            GameStageRecord stageRec = GetStageRecord(stageIndex);
            List<GameQuestionRecord> list = stageRec.questionRecords;
            int index = list.FindIndex(x => x.question_index == questionIndex && x.question_index != null);
            if (index == -1) {
                //List does NOT contain such element
                list.Add(qRec); //add it
            } else {
                //List contains such element already
                Debug.Log($"<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                qRec.questionDetailRecords = list[index].questionDetailRecords;
                list[index] = qRec; //update it
            }
        }

        /// <summary>
        /// Returns the stored stage with this index. When there is none, it returns a fresh
        /// GameStageRecord holding only the index, which is never added to stageRecords. It returns
        /// null when no record exists.
        /// </summary>
        private GameStageRecord GetStageRecord (int stageIndex) {
            if (record != null) {
                GameStageRecord tmpStageRec;
                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex && x.stage_index != null);
                if (index != -1) {
                    //List does contain such element
                    tmpStageRec = record.stageRecords[index]; //get it
                } else {
                    //List does NOT contain such element
                    Debug.Log($"<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    tmpStageRec = new GameStageRecord { stage_index = stageIndex };//create the dummy one
                }
                return tmpStageRec;
            }
            return null;
        }

        /// <summary>
        /// A two-level lookup, first the stage and then the question within it, with the same
        /// unattached fallback at each level. A missing stage leads to a missing question, so the
        /// result is a fresh question record carrying both indexes.
        /// </summary>
        private GameQuestionRecord GetQuestionRecord (int stageIndex, int questionIndex) {
            if (record != null) {
                // The objects created here are replaced in every branch below.
                GameStageRecord tmpStageRec = new GameStageRecord();
                GameQuestionRecord tmpQRec = new GameQuestionRecord();
                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex && x.stage_index != null);
                if (index != -1) {
                    //List does contain such element
                    tmpStageRec = record.stageRecords[index]; //get it
                } else {
                    //List does NOT contain such element
                    Debug.Log($"<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    tmpStageRec = new GameStageRecord { stage_index = stageIndex };//create the dummy one
                }

                index = tmpStageRec.questionRecords.FindIndex(x => x.question_index == questionIndex && x.question_index != null);
                if (index != -1) {
                    //List does contain such element
                    tmpQRec = tmpStageRec.questionRecords[index]; //get it
                } else {
                    //List does NOT contain such element
                    Debug.Log($"<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    tmpQRec = new GameQuestionRecord { stage_index = stageIndex, question_index = questionIndex };//create the dummy one
                }
                return tmpQRec;
            }
            return null;
        }

        /// <summary>
        /// Replaces any previous record. isTraining reflects whether the current game engine is the
        /// training one, marks starts at 0, and startLevel may be null.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel) {
            GameRecord newRecord = new GameRecord {
                scope = _scope,
                t_id = _tId,
                t_name = _tName,
                isTraining = (GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false),
                start_level = startLevel,
                marks = 0
            };

            record = newRecord;
        }

        /// <summary>
        /// start_datetime takes the wall clock from TimeTool, while start_time takes the game-clock
        /// value passed in.
        /// </summary>
        public void SaveStartGameTime (float gameTime) {
            if (record != null) {
                record.start_datetime = TimeTool.CurrentTime;
                record.start_time = gameTime; //save game time elapsed when game start
            }
        }

        /// <summary>
        /// end_time stays null and the marks fields stay 0 until CreateEndStageRecord and
        /// SaveStageMarks fill them.
        /// </summary>
        public void CreateStartStageData (int stageIndex, float startTime) {
            if (record != null) {
                GameStageRecord stageRec = new GameStageRecord {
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

        public void CreateStartQuestionData (int stageIndex, int questionIndex, float startTime) {
            if (record != null) {
                GameQuestionRecord qRec = new GameQuestionRecord {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    start_time = startTime,
                    end_time = null
                };

                SetStartQuestionRecord(stageIndex, questionIndex, qRec);
            }
        }

        /// <summary>
        /// The value is only kept when the stage was started earlier; otherwise it goes to the
        /// unattached fallback from GetStageRecord.
        /// </summary>
        public void CreateEndStageRecord (int stageIndex, float endTime) {
            if (record != null) {
                GameStageRecord stageRec = GetStageRecord(stageIndex);
                //Change value of Non-constructor fields
                stageRec.end_time = endTime;
            }
        }

        public void CreateEndQuestionRecord (int stageIndex, int questionIndex, float endTime) {
            if (record != null) {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                qRec.end_time = endTime;
            }
        }

        public void SaveEndGameTime (float gameTime, float playTime) {
            if (record != null) {
                record.end_datetime = TimeTool.CurrentTime;
                record.end_time = gameTime; //save game time elapsed when game end
                record.play_time = playTime; //save play time
            }
        }

        /// <summary>
        /// A null marks becomes 0 while an existing total is kept. star and endLevel may be null.
        /// </summary>
        public void SaveEndGameResult (int? star, bool active, int? endLevel = null) {
            if (record != null) {
                if (!record.marks.HasValue) {
                    record.marks = 0;
                }
                record.star = star;
                record.active = active;
                record.end_level = endLevel;
            }
        }

        /// <summary>
        /// There is no null check on record here, so CreateRecord must have run before this is
        /// called.
        /// </summary>
        public void SaveStats (List<GameStatisticRecord> _stats) {
            record.stats = _stats;

            string log = string.Empty;
            for (int i=0; i<record.stats.Count; i++) {
                if (i < _stats.Count) {
                    log += $" {record.stats[i].type}:{_stats[i].value}";
                }
            }
        }

        public void SaveGameMarks (int totalMarks) {
            if (record != null) {
                record.marks = totalMarks;
            }
        }

        /// <summary>
        /// marks is this stage's score, totalMarks is the running total so far, and marksLimit is
        /// the stage's cap.
        /// </summary>
        public void SaveStageMarks (int stageIndex, int marks, int totalMarks, int marksLimit) {
            if (record != null) {
                GameStageRecord stageRec = GetStageRecord(stageIndex);
                stageRec.marks = marks; //this stage marks
                stageRec.marks_cumulative = totalMarks; //overall/cumulative marks
                stageRec.marks_limit = marksLimit;
            }
        }

        public void SaveQuestionMarks (int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit) {
            if (record != null) {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                qRec.marks = marks; //this question marks
                qRec.marks_cumulative = totalMarks; //overall/cumulative marks
                qRec.marks_limit = marksLimit;
            }
        }

        public void SaveAssortedInput (int stageIndex, int questionIndex, AssortedInput _input, float startTime, Vector2 worldPos) {
            Debug.Log($"SaveAssortedInput: , _input = {_input}");
        }

        /// <summary>
        /// Stores the question's setup: the in-game level, the layout and per-colour counts lists,
        /// and the id of the correct colour, which may be null.
        /// </summary>
        public void SaveStartQuestionInfo (int stageIndex, int questionIndex, int inGameLevel, List<int> layout, List<int> colorCount, int? ansColorId) {
            if (record != null) {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);
                qRec.level = inGameLevel;
                qRec.layout = layout;
                qRec.color_count = colorCount;
                qRec.correct_color_index = ansColorId;
            }
        }

        /// <summary>
        /// Any of the three answer values may be null and is stored as given.
        /// </summary>
        public void SaveEndQuestionResult (int stageIndex, int questionIndex, int? playerColorId, int? playerPosId, bool? isCorrect) {
            if (record != null) {
                GameQuestionRecord qRec = GetQuestionRecord(stageIndex, questionIndex);

                qRec.player_ans_color_index = playerColorId;
                qRec.player_ans = playerPosId;
                qRec.is_correct = isCorrect;

            }
        }

        /// <summary>
        /// Builds an input record with action "click" and a single TouchRecord holding the time and
        /// screen position, then appends it to inputRecords. It returns the index that IndexOf
        /// finds for the new record, for later use with SaveInputMarks. It returns -1 when no
        /// record exists.
        /// </summary>
        public int CreateStartInputRecord (int stageIndex, int questionIndex, float? response, float? reaction, 
            string elementId, bool? isCorrect, int colorId, float time, Vector2 pos) {
            if (record != null) {
                GameInputRecord inputRec = new GameInputRecord {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    response_time = response,
                    reaction_time = reaction,
                    action = "click",
                    element = elementId,
                    is_correct = isCorrect,
                    color_index = colorId
                };

                ELLEVO.TouchRecord t = new ELLEVO.TouchRecord();
                t.t = time;
                // Converts to the ELLEVO vector type that TouchRecord stores.
                t.p = new ELLEVO.Vector2(pos.x, pos.y);
                inputRec.action_detail.Add(t);

                record.inputRecords.Add(inputRec);
                return record.inputRecords.IndexOf(inputRec);
            }
            return -1;
        }

        /// <summary>
        /// Indexes the list directly, so an ID outside the list, including the -1 from
        /// CreateStartInputRecord, throws ArgumentOutOfRangeException.
        /// </summary>
        private GameInputRecord GetInputRecord (int inputRecID) {
            if (record != null) {
                GameInputRecord inputRec = new GameInputRecord();
                inputRec = record.inputRecords[inputRecID];

                return inputRec;
            }
            return null;
        }

        /// <summary>
        /// recID is the value returned by CreateStartInputRecord.
        /// </summary>
        public void SaveInputMarks (int recID, int marks, int totalMarks, int marksLimit) {
            if (record != null) {
                GameInputRecord inputRec = GetInputRecord(recID);
                inputRec.marks = marks; //this input marks
                inputRec.marks_cumulative = totalMarks; //overall/cumulative marks
                inputRec.marks_limit = marksLimit;
            }
        }
    }

    /// <summary>
    /// One click with its timing, correctness, colour and scores. action_detail starts empty so
    /// that a touch can be added right away.
    /// </summary>
    public class GameInputRecord : GameInputRecordBase {
        public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public string action { get; set; }
        public string element { get; set; }
        public bool? is_correct { get; set; }
        public int color_index { get; set; }
        public int? marks { get; set; }
        public int? marks_limit { get; set; }
        public int? marks_cumulative { get; set; }
        public List<ELLEVO.TouchRecord> action_detail { get; set; }

        public GameInputRecord () : base () {
            action_detail = new List<ELLEVO.TouchRecord>();
        }
    }

    public class GameQuestionDetailRecord : GameQuestionDetailRecordBase {
        public GameQuestionDetailRecord () : base () {

        }
    }

    /// <summary>
    /// Question state filled in across SaveStartQuestionInfo, SaveEndQuestionResult and
    /// SaveQuestionMarks. The detail list starts empty so that replacing a question can carry it
    /// over.
    /// </summary>
    public class GameQuestionRecord : GameQuestionRecordBase {
        public int? level { get; set; }
        public List<int> layout { get; set; }
        public List<int> color_count { get; set; }
        public int? correct_color_index { get; set; }
        public int? player_ans_color_index { get; set; }
        public int? player_ans { get; set; }
        public bool? is_correct { get; set; }
        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }

        public GameQuestionRecord () : base () {
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }
    }

    /// <summary>
    /// Both lists start empty, so FindIndex and Add in the model never meet null.
    /// </summary>
    public class GameRecord : TrainingGameRecord {
        public List<GameStageRecord> stageRecords  { get; set;}
        public List<GameInputRecord> inputRecords { get; set; }
        public GameRecord () : base() {
            stageRecords = new List<GameStageRecord>();
            inputRecords = new List<GameInputRecord>();
        }
    }

    /// <summary>
    /// questionRecords starts empty so that question lookups on a new stage, including the fallback
    /// one, find nothing instead of failing.
    /// </summary>
    public class GameStageRecord : GameStageRecordBase {
        public List<GameQuestionRecord> questionRecords { get; set; }

        public GameStageRecord () : base () {
            questionRecords = new List<GameQuestionRecord>();
        }
    }
}
