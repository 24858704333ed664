/*
 * Builds the session record for the antonym game in memory: one GameRecord holding stage records,
 * each holding question records, each holding per-bubble detail records, plus a flat list of input
 * records. CreateRecord has to run first, because most public methods do nothing while record is
 * null and the rest dereference it. Lookups match on stage_index, question_index and
 * element_index; on a miss the getters log a warning and return a fresh object instead of
 * throwing. Each Unity callback assigns the static instance, so the component whose Awake, Start
 * or level-load ran last is the one used.
 */
using System.Linq;
using UnityEngine;
using ELLEVO;
using System.Collections.Generic;

namespace l002_antonym {
	public class GameRecordModel : GameRecordModelBase<GameRecordModel> {
		/// <summary>
		/// Null until CreateRecord runs; the null checks throughout this class test this property.
		/// </summary>
		public GameRecord record { get; set; }

		private void Start() {
			instance = this;
		}

		private void OnLevelWasLoaded(int level) {
			instance = this;
		}

		private void Awake() {
			instance = this;
		}

		private void OnDestroy() {

		}

		/// <summary>
		/// Adds the record when no entry has the same stage_index; otherwise it replaces that entry
		/// but carries over the old entry's questionRecords, so starting stage 2 a second time
		/// keeps questions already logged under stage 2 and only resets its times and marks.
		/// </summary>
		private void SetStartStageRecord(int stageIndex, GameStageRecord stageRec) {
			int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
			if(index == -1) {
				record.stageRecords.Add(stageRec);
			} else {
				Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
				stageRec.questionRecords = record.stageRecords[index].questionRecords;
				record.stageRecords[index] = stageRec;
			}
		}

		/// <summary>
		/// Same replace-or-add rule one level down: an existing question with this question_index
		/// is replaced, keeping its questionDetailRecords.
		/// </summary>
		private void SetStartQuestionRecord(int stageIndex, int questionIndex, GameQuestionRecord qRec) {
			GameStageRecord stageRec = GetStageRecord(stageIndex);
			List<GameQuestionRecord> questionRecs = stageRec.questionRecords;
			int index = questionRecs.FindIndex(x => x.question_index == questionIndex);
			if(index == -1) {
				questionRecs.Add(qRec);
			} else {
				Debug.Log("<color=brown> ------WARNING! You are now overwriting existing data!! Please make sure if you really want to change such datas------</color>");
				qRec.questionDetailRecords = questionRecs[index].questionDetailRecords;
				questionRecs[index] = qRec;
			}
		}

		/// <summary>
		/// Searches by stage_index, not list position. A miss logs a warning and returns a new
		/// record with only stage_index set; the list itself is left unchanged. Returns null only
		/// when no record exists yet.
		/// </summary>
		private GameStageRecord GetStageRecord(int stageIndex) {
			GameStageRecord stageRec = null;
			if (record != null) {
				int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
				if(index != -1) {
					stageRec = record.stageRecords[index];
				} else {
					Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					stageRec = new GameStageRecord() { stage_index = stageIndex };
				}
				return stageRec;
			}
			return null;
		}

		/// <summary>
		/// Two-level search: the stage by stage_index, then the question by question_index inside
		/// it, with the same warn-and-create fallback at each level; the objects made before the
		/// search are replaced on both paths.
		/// </summary>
		private GameQuestionRecord GetQuestionRecord(int stageIndex, int questionIndex) {
			if (record != null) {
				GameStageRecord stageRec = new GameStageRecord();
				GameQuestionRecord questionRec = new GameQuestionRecord();
				int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
				if (index != -1) {
					stageRec = record.stageRecords[index];
				} else {
					Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					stageRec = new GameStageRecord() { stage_index = stageIndex };
				}
				index = stageRec.questionRecords.FindIndex(x => x.question_index == questionIndex);
				if (index != -1) {
					questionRec = stageRec.questionRecords[index];
				} else {
					Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					questionRec = new GameQuestionRecord() { stage_index = stageIndex, question_index = questionIndex };
				}
				return questionRec;
			}
			return null;
		}

		/// <summary>
		/// Replaces any earlier record outright. isTraining is true only when GameGM's current
		/// engine equals GameController.GameEngine.training, and marks start at 0.
		/// </summary>
		public void CreateRecord(string _scope, int _tId, string _tName, int? startLevel) {
			GameRecord _record = new GameRecord();
			_record.scope = _scope;
			_record.t_id = _tId;
			_record.t_name = _tName;
			_record.isTraining = GameGM.instance.currentGameEngine == GameController.GameEngine.training ? true : false;
			_record.start_level = startLevel;
			_record.marks = 0;

			record = _record;
		}

		/// <summary>
		/// Stores a wall-clock stamp from TimeTool.CurrentTime alongside the caller's game-time
		/// value; SaveEndGameTime does the same for the end.
		/// </summary>
		public void SaveStartGameTime(float gameTime) {
			if (record != null) {
				record.start_datetime = TimeTool.CurrentTime;
				record.start_time = gameTime;
			}
		}

		/// <summary>
		/// end_time starts null and marks start at 0; CreateEndStageRecord and SaveStageMarks fill
		/// them in later.
		/// </summary>
		public void CreateStartStageData(int stageIndex, float startTime) {
			if(record != null) {
				GameStageRecord stageRecord = new GameStageRecord();
				stageRecord.stage_index = stageIndex;
				stageRecord.start_time = startTime;
				stageRecord.end_time = null;
				stageRecord.marks = 0;
				stageRecord.marks_cumulative = 0;
				stageRecord.marks_limit = 0;

				SetStartStageRecord(stageIndex, stageRecord);
			}
		}

		/// <summary>
		/// end_time stays null until CreateEndQuestionRecord writes it.
		/// </summary>
		public void CreateStartQuestionData(int stageIndex, int questionIndex, float startTime) {
			if(record != null) {
				GameQuestionRecord questionRecord = new GameQuestionRecord();
				questionRecord.stage_index = stageIndex;
				questionRecord.question_index = questionIndex;
				questionRecord.start_time = startTime;
				questionRecord.end_time = null;

				SetStartQuestionRecord(stageIndex, questionIndex, questionRecord);
			}
		}

		/// <summary>
		/// GetStageRecord only returns null when record is null, which the guard above rules out.
		/// </summary>
		public void CreateEndStageRecord(int stageIndex, float endTime) {
			if (record != null) {
				GameStageRecord stageRecord = GetStageRecord(stageIndex);
				stageRecord.end_time = endTime;
			}
		}

		public void CreateEndQuestionRecord(int stageIndex, int questionIndex, float endTime) {
			Debug.Log("Create End Question Record");
			if (record != null) {
				GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
				questionRecord.end_time = endTime;
			}
		}

		public void SaveEndGameTime(float gameTime, float playTime) {
			if (record != null) {
				record.end_datetime = TimeTool.CurrentTime;
				record.end_time = gameTime;
				record.play_time = playTime;
			}
		}

		/// <summary>
		/// marks is reset to 0 only when still null, so a total already written by SaveGameMarks
		/// survives; star and endLevel may be null.
		/// </summary>
		public void SaveEndGameResult(int? star, bool active, int? endLevel = null) {
			if (record != null) {
				if (record.marks == null) {
					record.marks = 0;
				}
				record.star = star;
				record.active = active;
				record.end_level = endLevel;
			}
		}

		/// <summary>
		/// Needs record set, since it dereferences record directly; the caller's list is stored as
		/// given.
		/// </summary>
		public void SaveStats(List<GameStatisticRecord> _stats) {
			record.stats = _stats;
			string txt = string.Empty;
			for (int i = 0; i < record.stats.Count; i++) {
				if (i < _stats.Count)
					txt += " " + record.stats[i].type + ":" + _stats[i].value;
			}
		}

		public void SaveGameMarks(int totalMarks) {
			if (record != null) {
				record.marks = totalMarks;
			}
		}

		/// <summary>
		/// marks is the stage's own score, totalMarks the running total so far and marksLimit the
		/// cap, each written into the stage found by stage_index.
		/// </summary>
		public void SaveStageMarks(int stageIndex, int marks, int totalMarks, int marksLimit) {
			if (record != null) {
				GameStageRecord stageRec = GetStageRecord(stageIndex);
				stageRec.marks = marks;
				stageRec.marks_cumulative = totalMarks;
				stageRec.marks_limit = marksLimit;
			}
		}

		public void SaveQuestionMarks(int stageIndex, int questionIndex, int marks, int totalMarks, int marksLimit) {
			if (record != null) {
				GameQuestionRecord questionRec = GetQuestionRecord(stageIndex, questionIndex);
				questionRec.marks = marks;
				questionRec.marks_cumulative = totalMarks;
				questionRec.marks_limit = marksLimit;
			}
		}

		/// <summary>
		/// Appends one input record per tap. element is the bubble index as text, and a null index
		/// gives an empty string. Selected words and indexes are copied into new lists in selection
		/// order, so later changes to selectedBubbles do not alter the record.
		/// </summary>
		public void SaveClick(int stageIndex, int questionIndex, bool? isCorrect, float startTime, float reactTime, string action, BubbleAttrRecord bubbleAttr, List<BubbleAttr> selectedBubbles, UnityEngine.Vector3 inGamePos) {
			if (record != null) {
				GameInputRecord _record = new GameInputRecord();
				_record.response_time = startTime;
				_record.reaction_time = reactTime;
				_record.is_correct = isCorrect;
				_record.stage_index = stageIndex;
				_record.question_index = questionIndex;
				_record.action = action;
				_record.element = bubbleAttr.index.ToString();
				_record.bubble_attr = bubbleAttr;
				List<int> indexes = new List<int>();
				List<string> words = new List<string>();
				foreach(BubbleAttr element in selectedBubbles) {
					indexes.Add(element.index);
					words.Add(element.word);
				}
				_record.selected_words = new List<string>(words);
				_record.selected_bubbles = new List<int>(indexes);

				// inGamePos is treated as a screen position and converted through Camera.main to
				// world space; only x and y are kept, paired with startTime as the single touch
				// entry.
				UnityEngine.Vector3 screenPos = Camera.main.ScreenToWorldPoint(inGamePos);

				TouchRecord t = new TouchRecord();
				t.t = startTime; t.p = new ELLEVO.Vector2(screenPos.x, screenPos.y);
				_record.action_detail = new List<TouchRecord>();
				_record.action_detail.Add(t);

				record.inputRecords.Add(_record);
			}
		}

		public void SaveAssortedInput(int stageIndex, int questionIndex, AssortedInput _input, float startTime, UnityEngine.Vector2 worldPos) {
			UnityEngine.Debug.Log("SaveAssortedInput: , _input = " + _input);
		}

		/// <summary>
		/// Three-level form of GetQuestionRecord that also searches the question's details by
		/// element_index, a string, so callers pass the bubble index through ToString. A miss at
		/// any level yields a fresh object with the keys filled in.
		/// </summary>
		private GameQuestionDetailRecord GetQuestionDetailRecord(int stageIndex, int questionIndex, string _elementIndex) {
			if(record != null) {
				GameStageRecord stageRec = new GameStageRecord();
				GameQuestionRecord questionRec = new GameQuestionRecord();
				GameQuestionDetailRecord questionDetailRecord = new GameQuestionDetailRecord();
				int index = record.stageRecords.FindIndex(x => x.stage_index == stageIndex);
				if(index != -1) {
					stageRec = record.stageRecords[index];
				} else {
					Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					stageRec = new GameStageRecord() { stage_index = stageIndex };
				}
				index = stageRec.questionRecords.FindIndex(x => x.question_index == questionIndex);
				if(index != -1) {
					questionRec = stageRec.questionRecords[index];
				} else {
					Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					questionRec = new GameQuestionRecord() { stage_index = stageIndex, question_index = questionIndex };
				}
				index = questionRec.questionDetailRecords.FindIndex(x => x.element_index == _elementIndex);
				if(index != -1) {
					questionDetailRecord = questionRec.questionDetailRecords[index];
				} else {
					Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					questionDetailRecord = new GameQuestionDetailRecord() { stage_index = stageIndex, question_index = questionIndex, element_index = _elementIndex };
				}
				return questionDetailRecord;
			}
			return null;
		}

		/// <summary>
		/// bubble_attr is compared by reference, since BubbleAttrRecord defines no equality of its
		/// own, together with stage_index; a hit needs the very instance that SaveClick stored.
		/// </summary>
		private GameInputRecord GetInputRecord(int stageIndex, BubbleAttrRecord bubbleAttr) {
			if(record != null) {
				GameInputRecord inputRec = new GameInputRecord();
				int index = record.inputRecords.FindIndex(x => x.bubble_attr == bubbleAttr && x.stage_index == stageIndex);
				if(index != -1) {
					inputRec = record.inputRecords[index];
				} else {
					Debug.Log("<color=brown> ------WARNING! Such End Data does not exist!! Please make sure you are inputing correct data------</color>");
					inputRec = new GameInputRecord() { bubble_attr = bubbleAttr };
				}
				return inputRec;
			}
			return null;
		}

		/// <summary>
		/// Indexes stageRecords and questionRecords by list position rather than by key, so it
		/// relies on those records having been appended in index order from 0; a missing position
		/// throws ArgumentOutOfRangeException. start_time comes from GameGM's GetUnscaledGameTime,
		/// as end_time does in SaveBubbleDisappear.
		/// </summary>
		public void SaveBubbleDetails(int _stageIndex, int _questionIndex, int? _correctAnswer, BubbleAttrRecord _attr) {
			GameQuestionDetailRecord questionDetail = new GameQuestionDetailRecord();
			questionDetail.start_time = GameGM.instance.GetUnscaledGameTime();
			questionDetail.stage_index = _stageIndex;
			questionDetail.question_index = _questionIndex;
			questionDetail.element_index = _attr.index.ToString();
			questionDetail.bubble_attr = _attr;
			questionDetail.correct_ans = _correctAnswer;

			record.stageRecords[_stageIndex].questionRecords[_questionIndex].questionDetailRecords.Add(questionDetail);
		}

		/// <summary>
		/// Finds the detail by the bubble index text, the same key SaveBubbleDetails wrote, then
		/// stamps the end time, the bubble's final attributes and the outcome. With no record the
		/// lookup returns null and the writes throw.
		/// </summary>
		public void SaveBubbleDisappear(int stageIndex, int questionIndex, bool? isCorrect, BubbleAttrRecord _tempRecord) {
			GameQuestionDetailRecord questionDetail = GetQuestionDetailRecord(stageIndex, questionIndex, _tempRecord.index.ToString());

			questionDetail.end_time = GameGM.instance.GetUnscaledGameTime();
			questionDetail.end_bubble_attr = _tempRecord;
			questionDetail.is_correct = isCorrect;
		}

		public void SaveQuestionRecordRemainData(int stageIndex, int questionIndex, int correctCount, int incorrectCount) {
			if(record != null) {
				GameQuestionRecord questionRecord = GetQuestionRecord(stageIndex, questionIndex);
				questionRecord.correct_count = correctCount;
				questionRecord.incorrect_count = incorrectCount;
			}
		}

		/// <summary>
		/// The input is found by the reference match in GetInputRecord, so the same
		/// BubbleAttrRecord instance passed to SaveClick must be passed here.
		/// </summary>
		public void SaveInputMarks(int stageIndex, BubbleAttrRecord bubbleAttr, int marks, int totalMarks, int marksLimit) {
			if(record != null) {
				GameInputRecord inputRec = GetInputRecord(stageIndex, bubbleAttr);
				inputRec.marks = marks;
				inputRec.marks_cumulative = totalMarks;
				inputRec.marks_limit = marksLimit;
			}
		}

		/// <summary>
		/// elementIndex is turned into a string to match element_index as SaveBubbleDetails stored
		/// it, for example 3 becomes "3".
		/// </summary>
		public void SaveQuestionDetailMarks(int stageIndex, int questionIndex, int elementIndex, int marks, int totalMarks, int marksLimit) {
			if(record != null) {
				GameQuestionRecord questionRec = GetQuestionRecord(stageIndex, questionIndex);
				GameQuestionDetailRecord questionDetail = GetQuestionDetailRecord(stageIndex, questionIndex, elementIndex.ToString());
				questionDetail.marks = marks;
				questionDetail.marks_cumulative = totalMarks;
				questionDetail.marks_limit = marksLimit;
			}
		}
	}

	/// <summary>
	/// Snapshot of a bubble's attributes; every member is nullable so a blank record holds nulls
	/// rather than zeros, and pos is converted from UnityEngine.Vector2 to ELLEVO.Vector2.
	/// </summary>
	[System.Serializable]
	public class BubbleAttrRecord {
		public int? index { get; set; }
		public string word { get; set; }
		public ELLEVO.Vector2? pos { get; set; }
		public float? scale { get; set; }
		public int? scale_index { get; set; }
		public int? color_index { get; set; }

		public BubbleAttrRecord(UnityEngine.Vector2 _pos, BubbleAttr _attr) {
			pos = new ELLEVO.Vector2(_pos.x, _pos.y);
			word = _attr.word;
			index = _attr.index;
			scale_index = _attr.scaleIndex;
			scale = _attr.scale;
			color_index = _attr.colorIndex;
		}

		/// <summary>
		/// Blank form used where no bubble is known yet; word is empty rather than null.
		/// </summary>
		public BubbleAttrRecord() {
			word = string.Empty;
			pos = null;
			index = null;
			scale_index = null;
			scale = null;
			color_index = null;
		}
	}

	public class GameInputRecord : GameInputRecordBase {
		public float? response_time { get; set; }
		public float? reaction_time { get; set; }
		public string action { get; set; }
		public string element { get; set; }
		public bool? is_correct { get; set; }
		public BubbleAttrRecord bubble_attr { get; set; }
		public List<string> selected_words { get; set; }
		public List<int> selected_bubbles { get; set; }
		public int? marks { get; set; }
		public int? marks_cumulative { get; set; }
		public int? marks_limit { get; set; }
		public List<ELLEVO.TouchRecord> action_detail { get; set; }

		/// <summary>
		/// The list starts empty so SaveClick can add its touch entry at once.
		/// </summary>
		public GameInputRecord() {
			action_detail = new List<ELLEVO.TouchRecord>();
		}
	}
	public class GameQuestionDetailRecord : GameQuestionDetailRecordBase {
		public int? marks { get; set; }
		public int? marks_limit { get; set; }
		public int? marks_cumulative { get; set; }
		public string element_index { get; set; }
		public float? start_time { get; set; }
		public float? end_time { get; set; }
		public BubbleAttrRecord bubble_attr { get; set; }
		public BubbleAttrRecord end_bubble_attr { get; set; }
		public bool? is_correct { get; set; }
		public int? correct_ans { get; set; }

		/// <summary>
		/// Both attribute records start as blank objects, so bubble_attr and end_bubble_attr are
		/// non-null before SaveBubbleDetails or SaveBubbleDisappear set them.
		/// </summary>
		public GameQuestionDetailRecord() {
			stage_index = 0;
			question_index = 0;
			element_index = string.Empty;
			start_time = null;
			end_time = null;
			bubble_attr = new BubbleAttrRecord();
			is_correct = null;
			end_bubble_attr = new BubbleAttrRecord();
			correct_ans = null;
			marks = null;
			marks_limit = null;
			marks_cumulative = null;
		}
	}
	public class GameQuestionRecord : GameQuestionRecordBase {
		public int? correct_count { get; set; }
		public int? incorrect_count { get; set; }
		public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }

		public GameQuestionRecord() {
			questionDetailRecords = new List<GameQuestionDetailRecord>();
		}
	}
	public class GameRecord : TrainingGameRecord {
		public List<GameInputRecord> inputRecords { get; set; }
		public List<GameStageRecord> stageRecords { get; set; }

		/// <summary>
		/// Both lists start empty, so the Add calls and FindIndex searches above work on a fresh
		/// record.
		/// </summary>
		public GameRecord() {
			inputRecords = new List<GameInputRecord>();
			stageRecords = new List<GameStageRecord>();
		}
	}
	public class GameStageRecord : GameStageRecordBase {
		public List<GameQuestionRecord> questionRecords { get; set; }

		/// <summary>
		/// The list starts empty so a newly created stage can take questions straight away.
		/// </summary>
		public GameStageRecord() {
			questionRecords = new List<GameQuestionRecord>();
		}
	}
}
