/*
 * Builds one in-memory play record for the conveyor-belt game, together with the data classes it
 * is made of. CreateRecord starts a GameRecord, and the stage and question Create/Save methods
 * then fill a tree of stage records. Each stage holds question records, and each question holds
 * per-box detail records, matched by stage_index, question_index and element_index; a flat list of
 * click inputs sits beside the tree. Most public methods do nothing while record is null, so
 * CreateRecord must run first. A lookup that misses logs a warning and hands back a fresh object
 * that is not added to the tree, so values written to it are not kept.
 */
using ELLEVO;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace a003_conveyorbelt {
    public class GameRecordModel : GameRecordModelBase<GameRecordModel> {
        public GameRecord record { get; set; }

        /// <summary>
        /// Start, Awake and every scene load all point the shared instance at this component.
        /// </summary>
        void Start() {
            instance = this;
        }

        void OnLevelWasLoaded(int level) {
            instance = this;
        }

        void Awake() {
            instance = this;
        }

        void OnDestroy() {
        }

        /// <summary>
        /// Adds stageRec when no stage with this stage_index exists. Otherwise it replaces the
        /// existing entry in place, carrying over only its questionRecords, so the old entry's
        /// stageDetailRecords are not kept. There is no record null check here; the public callers
        /// do it.
        /// </summary>
        void SetStartStageRecord(int stageIndex, GameStageRecord stageRec) {
            //Check if any record with same stage index does exist
            int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);

            if (index == -1) {
                record.stageRecords.Add(stageRec);
            }
            else {
                // Overwriting is allowed and only logged, so starting the same stage twice resets
                // its times and marks.
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                //copy existing records
                stageRec.questionRecords = record.stageRecords[index].questionRecords;
                record.stageRecords[index] = stageRec;
            }
        }

        void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec) {
            // If the stage is missing, GetStageRecord returns a detached dummy, and the question
            // is added to that dummy instead of to record.
            var stageRec = GetStageRecord(stageIndex);
            var questionsRec = stageRec.questionRecords;

            //Check if any record with same question id does exist
            int index = questionsRec.FindIndex(x => x.question_index == questionIndex);

            if (index == -1) {
                questionsRec.Add(qRec);
            }
            else {
                Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
                //copy existing question details records
                qRec.questionDetailRecords = questionsRec[index].questionDetailRecords;
                questionsRec[index] = qRec;
            }
        }

        /// <summary>
        /// Does a linear search by stage_index and returns null only when record is null. With
        /// stages 0, 1 and 2 stored, asking for stage 3 gives a new GameStageRecord with
        /// stage_index 3 that is not in stageRecords.
        /// </summary>
        GameStageRecord GetStageRecord(int stageIndex) {
            if (record != null) {
                GameStageRecord retStage;
                //Find Stage data empty object
                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
                if (index != -1) {
                    retStage = record.stageRecords[index];
                }
                else {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    //create dummy object to cater for error
                    retStage = new GameStageRecord { stage_index = stageIndex };
                }

                return retStage;
            }

            return null;
        }

        /// <summary>
        /// Looks up the stage and then, inside it, the question by question_index, using a detached
        /// dummy at whichever level misses. The two objects created first are placeholders that are
        /// always overwritten.
        /// </summary>
        GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex) {
            if (record != null) {
                GameStageRecord stageRec = new GameStageRecord();
                GameQuestionRecord questionRec = new GameQuestionRecord();
                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);

                if (index != -1) {
                    stageRec = record.stageRecords[index];
                }
                else {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    //create dummy object to cater for error
                    stageRec = new GameStageRecord { stage_index = stageIndex };
                }

                //Find correct question
                index = stageRec.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (index != -1) {
                    questionRec = stageRec.questionRecords[index];
                }
                else {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    //create dummy object to cater for error
                    questionRec = new GameQuestionRecord { stage_index = stageIndex, question_index = questionIndex };
                }

                return questionRec;
            }

            return null;
        }



        /// <summary>
        /// Replaces any previous record, dropping all of its stages and inputs. isTraining is true
        /// only when the GameGM engine is the training engine, and marks start at 0.
        /// </summary>
        public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel) {
            record = new GameRecord {
                scope = _scope,
                t_id = _tId,
                t_name = _tName,
                isTraining = (GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false),
                start_level = startLevel,
                marks = 0
            };
        }

        /// <summary>
        /// Stores both the wall-clock time from TimeTool and the in-game clock value passed in.
        /// </summary>
        public void SaveStartGameTime(float gameTime) {
            if (record != null) {
                record.start_datetime = TimeTool.CurrentTime;
                record.start_time = gameTime;
            }
        }

        /// <summary>
        /// end_time stays null until CreateEndStageRecord runs. Calling this again for the same
        /// stage replaces the stage's fields but keeps its question records.
        /// </summary>
        public void CreateStartStageData(int stageIndex, float startTime) {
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

        /// <summary>
        /// Needs CreateStartStageData for this stageIndex first, otherwise the question lands in a
        /// dummy stage and is not stored.
        /// </summary>
        public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime) {
            if (record != null) {
                GameQuestionRecord questRec = new GameQuestionRecord {
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    start_time = startTime,
                    end_time = null
                };

                SetStartQuestionRecord(stageIndex, questionIndex, questRec);
            }
        }

        /// <summary>
        /// Writes end_time into the stored stage, or into a discarded dummy if no stage has this
        /// index.
        /// </summary>
        public void CreateEndStageRecord(int stageIndex, float endTime) {
            if (record != null) {
                var stageRec = GetStageRecord(stageIndex);
                stageRec.end_time = endTime;
            }
        }


        /// <summary>
        /// Both the stage and the question must already exist, or the end time goes to a dummy.
        /// </summary>
        public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime) {
            Debug.Log("Create End Question Record");
            if (record != null) {
                var questionRec = GetQuestionRecord(stageIndex, questionIndex);
                questionRec.end_time = endTime;
            }
        }


        /// <summary>
        /// play_time is stored as given and is not derived from the start and end times.
        /// </summary>
        public void SaveEndGameTime(float gameTime, float playTime) {
            if (record != null) {
                record.end_datetime = TimeTool.CurrentTime;
                record.end_time = gameTime;
                record.play_time = playTime;
            }
        }

        /// <summary>
        /// marks is reset to 0 only while it is still null, so a value from SaveGameMarks is kept.
        /// star and endLevel may be null.
        /// </summary>
        public void SaveEndGameResult(int? star, bool active, int? endLevel = null) {
            if (record != null) {
                if (record.marks == null)
                    record.marks = 0;
                record.star = star;
                record.active = active;
                record.end_level = endLevel;
            }
        }

        public void SaveStats(List<GameStatisticRecord> _stats) {
            // Unlike the other savers, this assigns without checking record, so record must
            // already exist.
            record.stats = _stats;

            string sendString = String.Empty;
            for (int i = 0; i < record.stats.Count; i++) {
                if (i < _stats.Count) {
                    sendString += " " + record.stats[i].type + ":" + _stats[i].value;
                }
            }
        }

        public void SaveGameMarks(int totalMarks) {
            if (record != null) {
                record.marks = totalMarks;
            }
        }

        /// <summary>
        /// All three values are copied as given; nothing is summed here. They go to a dummy if the
        /// stage is missing.
        /// </summary>
        public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit) {
            if (record != null) {
                var stageRec = GetStageRecord(stageIndex);
                stageRec.marks = marks;
                stageRec.marks_cumulative = totalMarks;
                stageRec.marks_limit = marksLimit;
            }
        }

        /// <summary>
        /// Same pattern as SaveStageMarks, one level down at the question record.
        /// </summary>
        public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit) {
            if (record != null) {
                var questionRec = GetQuestionRecord(stageIndex, questionIndex);
                questionRec.marks = marks;
                questionRec.marks_cumulative = totalMarks;
                questionRec.marks_limit = marksLimit;
            }
        }


        /// <summary>
        /// Records one click as an input entry whose element is the switch id as text. The screen
        /// position is converted to world space through Camera.main, and only x and y are kept in a
        /// single TouchRecord stamped with the response time.
        /// </summary>
        public void SaveClick(int stageIndex, int questionIndex, float responseTime, float reactTime, int switchId, UnityEngine.Vector3 inGamePos) {
            if (record != null) {
                var inputRec = new GameInputRecord {
                    response_time = responseTime,
                    reaction_time = reactTime,
                    stage_index = stageIndex,
                    question_index = questionIndex,
                    action = InputActions.click.ToString(),
                    element = switchId.ToString()
                };
                // ScreenToWorldPoint uses inGamePos.z as the distance from the camera. For a
                // perspective camera, a z of 0 maps every point to the camera position.
                UnityEngine.Vector3 worldPos = Camera.main.ScreenToWorldPoint(inGamePos);
                ELLEVO.TouchRecord ge = new ELLEVO.TouchRecord();
                ge.t = responseTime;
                ge.p = new ELLEVO.Vector2(worldPos.x, worldPos.y);
                // Replaces the list the constructor created, which then holds exactly one touch.
                inputRec.action_detail = new List<ELLEVO.TouchRecord>();
                inputRec.action_detail.Add(ge);

                // Clicks go into the flat inputRecords list, not into the stage or question tree.
                record.inputRecords.Add(inputRec);
            }
        }


        public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, UnityEngine.Vector2 worldPos) {
            Debug.Log("SaveAssortedInput: , _input = " + _input);
        }



        public void SaveUnlockInfo(int unlockLevel, string unlockFactor) {
            if (record != null) {
                record.unlock_level = unlockLevel;
                record.unlock_factor = unlockFactor;
            }
        }




        /// <summary>
        /// Does a three-level lookup: stage by stage_index, question by question_index, then detail
        /// by element_index compared with boxId as a string. For example, boxId 7 matches
        /// element_index "7". Any miss returns a detached dummy.
        /// </summary>
        GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex, int boxId) {
            if (record != null) {
                GameStageRecord stageRec = new GameStageRecord();
                GameQuestionRecord questionRec = new GameQuestionRecord();
                GameQuestionDetailRecord questionDetailRec = new GameQuestionDetailRecord();
                int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);

                if (index != -1) {
                    stageRec = record.stageRecords[index];
                }
                else {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    //create dummy object to cater for error
                    stageRec = new GameStageRecord { stage_index = stageIndex };
                }

                //Find correct question
                index = stageRec.questionRecords.FindIndex(x => x.question_index == questionIndex);
                if (index != -1) {
                    questionRec = stageRec.questionRecords[index];
                }
                else {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    //create dummy object to cater for error
                    questionRec = new GameQuestionRecord { stage_index = stageIndex, question_index = questionIndex };
                }

                //Find correct question detail
                index = questionRec.questionDetailRecords.FindIndex(x => x.element_index == boxId.ToString());
                if (index != -1) {
                    questionDetailRec = questionRec.questionDetailRecords[index];
                }
                else {
                    Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
                    //create dummy object to cater for error
                    questionDetailRec = new GameQuestionDetailRecord { stage_index = stageIndex, question_index = questionIndex, element_index = boxId.ToString() };
                }

                return questionDetailRec;
            }

            return null;
        }

        /// <summary>
        /// record must be set, since GetQuestionDetailRecord returns null otherwise. The detail
        /// should come from CreateQuestionDetails with the same box index, or the values go to a
        /// dummy.
        /// </summary>
        public void CreateEndQuestionDetails(int stageIndex, int questionIndex, bool _isCorrect, int boxId, int playerAns, float disappearTime) {
            var questionDetailRec = GetQuestionDetailRecord(stageIndex, questionIndex, boxId);
            questionDetailRec.end_time = disappearTime;
            questionDetailRec.player_ans = playerAns;
            questionDetailRec.is_correct = _isCorrect;
        }

        /// <summary>
        /// Indexes stageRecords by list position rather than by searching stage_index, so stage n
        /// must sit at position n, as when stages are created in order from 0. An index past the
        /// end throws ArgumentOutOfRangeException.
        /// </summary>
        public void CreateStageDetails(int _stageIndex, int endpoint_index, EndPointAttrRecord _attr)
        {
            GameStageDetailRecord aRec = new GameStageDetailRecord
            {
                stage_index = _stageIndex,
                endpoint_index = endpoint_index,
                endpoint_attr = _attr
            };

            this.record.stageRecords[_stageIndex].stageDetailRecords.Add(aRec);
        }

        /// <summary>
        /// Uses the same positional indexing for both stage and question. element_index is the box
        /// index as text, which GetQuestionDetailRecord later matches; a null box_index gives an
        /// empty string.
        /// </summary>
        public void CreateQuestionDetails(int _stageIndex, int _questionIndex, BoxAttrRecord _attr, float startTime, List<int> _possibleAns)
        {
            GameQuestionDetailRecord aRec = new GameQuestionDetailRecord();
            aRec.start_time = startTime;
            aRec.box_attr = _attr;
            aRec.element_index = _attr.box_index.ToString();
            aRec.possible_correct_ans = _possibleAns;

            this.record.stageRecords[_stageIndex].questionRecords[_questionIndex].questionDetailRecords.Add(aRec);
        }
    }

    /// <summary>
    /// Serializable snapshot of one box. The parameterless constructor leaves every field null and
    /// type empty. The other constructor stores the BoxType name as text and allows a null second
    /// colour.
    /// </summary>
    [System.Serializable]
    public class BoxAttrRecord {
        public int? box_index;
        public string type;
        public int? color_index1;
        public int? color_index2;
        public bool? is_express;
        public BoxAttrRecord() {
            box_index = null;
            is_express = null;
            color_index1 = null;
            color_index2 = null;
            type = string.Empty;
        }
        public BoxAttrRecord(int index, bool _isExpress, BoxType _type, int _colorIndex1, int? _colorIndex2) {
            box_index = index;
            is_express = _isExpress;
            color_index1 = _colorIndex1;
            color_index2 = _colorIndex2;
            type = _type.ToString();
        }
    }

    /// <summary>
    /// Endpoint counterpart of BoxAttrRecord. The index and box count come from EndPointAttr, and
    /// the type is taken from the type of its boxAttr.
    /// </summary>
    [System.Serializable]
    public class EndPointAttrRecord {
        public int? endpoint_index;
        public string type;
        public int? box_count;
        public int? color_index1;
        public int? color_index2;
        public EndPointAttrRecord() {
            endpoint_index = null;
            box_count = null;
            color_index1 = null;
            color_index2 = null;
            type = string.Empty;
        }
        public EndPointAttrRecord(EndPointAttr attr, int _colorIndex1, int? _colorIndex2) {
            endpoint_index = attr.endPointIndex;
            box_count = attr.boxCount;
            color_index1 = _colorIndex1;
            color_index2 = _colorIndex2;
            type = attr.boxAttr.type.ToString();
        }
    }


    /// <summary>
    /// One player input. action_detail starts empty, so entries can be added without a null check.
    /// </summary>
    public class GameInputRecord {
        public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public int? stage_index { get; set; }
        public int? question_index { get; set; }
        public string action { get; set; }
        public string element { get; set; }
        public List<ELLEVO.TouchRecord> action_detail { get; set; }

        public GameInputRecord() {
            action_detail = new List<ELLEVO.TouchRecord>();
        }
    }

    /// <summary>
    /// Per-box result inside a question. The stage and question indexes start at 0 rather than
    /// null, and CreateQuestionDetails leaves them there. Times, answer and correctness stay null
    /// until they are set.
    /// </summary>
    public class GameQuestionDetailRecord {
        public GameQuestionDetailRecord() {
            stage_index = 0;
            question_index = 0;
            start_time = null;
            end_time = null;
            element_index = null;
            box_attr = null;
            is_correct = null;
            possible_correct_ans = new List<int>();
            player_ans = null;
        }

        public int? question_index { get; set; }
        public int? stage_index { get; set; }
        public float? start_time { get; set; }
        public float? end_time { get; set; }
        public string element_index { get; set; }
        public BoxAttrRecord box_attr { get; set; }
        public List<int> possible_correct_ans { get; set; }
        public int? player_ans { get; set; }
        public bool? is_correct { get; set; }
    }

    /// <summary>
    /// The detail list is created empty, so a search in a fresh or dummy question finds nothing
    /// instead of hitting null.
    /// </summary>
    public class GameQuestionRecord {
        public GameQuestionRecord() {
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }

        public int? question_index { get; set; }
        public int? stage_index { get; set; }
        public float? start_time { get; set; }
        public float? end_time { get; set; }
        public int? marks { get; set; }
        public int? marks_cumulative { get; set; }
        public int? marks_limit { get; set; }
        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
    }



    /// <summary>
    /// Adds the input and stage lists to the inherited fields, and both start empty.
    /// </summary>
    public class GameRecord : TrainingGameRecord {

        public GameRecord() {
            inputRecords = new List<GameInputRecord>();
            stageRecords = new List<GameStageRecord>();
        }

        public List<GameInputRecord> inputRecords { get; set; }
        public List<GameStageRecord> stageRecords { get; set; }
    }

    /// <summary>
    /// endpoint_attr starts as an empty EndPointAttrRecord, while endpoint_index stays null until
    /// it is set.
    /// </summary>
    public class GameStageDetailRecord {

        public GameStageDetailRecord() {
            stage_index = null;
            endpoint_attr = new EndPointAttrRecord();
        }

        public int? stage_index { get; set; }
        public int? endpoint_index { get; set; }
        public EndPointAttrRecord endpoint_attr { get; set; }
    }

    /// <summary>
    /// Both child lists start empty, so a freshly made dummy stage can be searched without a null
    /// check.
    /// </summary>
    public class GameStageRecord {

        public GameStageRecord() {
            questionRecords = new List<GameQuestionRecord>();
            stageDetailRecords = new List<GameStageDetailRecord>();
        }

        public int? stage_index { get; set; }
        public float? start_time { get; set; }
        public float? end_time { get; set; }
        public int? marks { get; set; }
        public int? marks_cumulative { get; set; }
        public int? marks_limit { get; set; }
        public List<GameQuestionRecord> questionRecords { get; set; }
        public List<GameStageDetailRecord> stageDetailRecords { get; set; }
    }

    public class QuestionData {
        public QuestionData() {
        }

    }
}
