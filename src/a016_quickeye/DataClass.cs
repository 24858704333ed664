/*
 * Defines the record types for one play session. A GameRecord holds flat lists of input and stage
 * records, and each stage record holds its question and detail records. The cell and bird
 * attribute classes hang off the detail records. Most values are nullable, so a field that was
 * never written stays null rather than taking a default such as 0 or false. QuestionData is a
 * plain carrier whose values are copied into a question record.
 */
using UnityEngine;
using System.Collections.Generic;
using ELLEVO;

namespace a016_quickeye
{
    public class GameInputRecord : GameInputRecordBase
    {
        public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public string action { get; set; }
        public string element { get; set; }
        public string value { get; set; }
        public float? honey_remaining { get; set; }
        public float? honey_added { get; set; }
        public bool? is_correct { get; set; }
        public int? marks { get; set; }
        public int? marks_cumulative { get; set; }
        public int? marks_limit { get; set; }
        public List<TouchRecord> action_detail { get; set; }

        /// <summary>
        /// Starts with an empty touch list so callers can add touch points without a null check.
        /// </summary>
        public GameInputRecord() : base()
        {
            action_detail = new List<TouchRecord>();
        }
    }

    public class GameStageRecord : GameStageRecordBase
    {
        /// <summary>
        /// Layout is later replaced as a whole by SaveStageRemainData.
        /// </summary>
        public List<int> layout { get; set; }
        public List<GameQuestionRecord> questionRecords { get; set; }
        public List<GameStageDetailRecord> stageDetailRecords { get; set; }

        /// <summary>
        /// All three lists start empty so records can be appended or searched with FindIndex
        /// directly.
        /// </summary>
        public GameStageRecord() : base()
        {
            layout = new List<int>();
            questionRecords = new List<GameQuestionRecord>();
            stageDetailRecords = new List<GameStageDetailRecord>();
        }
    }

    public class GameQuestionRecord : GameQuestionRecordBase
    {
        public string question { get; set; }
        public int? correct_ans { get; set; }
        public int? player_ans { get; set; }
        public float? start_honey { get; set; }
        public float? end_honey { get; set; }
        public float? honey_added { get; set; }
        public bool? is_correct { get; set; }
    }

    public class GameRecord : TrainingGameRecord
    {
        public List<GameInputRecord> inputRecords { get; set; }
        public List<GameStageRecord> stageRecords { get; set; }

        public GameRecord() : base()
        {
            inputRecords = new List<GameInputRecord>();
            stageRecords = new List<GameStageRecord>();
        }
    }

    public class GameStageDetailRecord : GameStageDetailRecordBase
    {
        public string element_type { get; set; }
        public string element_index { get; set; }
        public float? start_time { get; set; }
        public float? end_time { get; set; }
        public float? start_honey { get; set; }
        public float? end_honey { get; set; }
        public CellAttrRecord cell_attr { get; set; }
        public BirdAttrRecord bird_attr { get; set; }
        public int? marks { get; set; }
        public int? marks_cumulative { get; set; }
        public int? marks_limit { get; set; }
        public bool? is_correct { get; set; }

        /// <summary>
        /// Clears stage_index along with the other values, so a detail record built without an
        /// index has no stage until one is assigned.
        /// </summary>
        public GameStageDetailRecord() : base()
        {
            stage_index = null;
            start_time = null;
            end_time = null;
            start_honey = null;
            end_honey = null;
            is_correct = null;
            marks = null;
            marks_limit = null;
            marks_cumulative = null;
            cell_attr = null;
            bird_attr = null;
        }
    }

    public class CellAttrRecord
    {
        /// <summary>
        /// These are fields, not properties, and are set together by the three-argument
        /// constructor; the empty constructor leaves all three at 0.
        /// </summary>
        public int value;
        public int pos_index;
        public int cell_index;

        public CellAttrRecord()
        {

        }

        public CellAttrRecord(int value, int pos_index, int cell_index)
        {
            this.value = value;
            this.pos_index = pos_index;
            this.cell_index = cell_index;
        }
    }

    public class BirdAttrRecord
    {
        public int bird_index;
        public string direction;

        public BirdAttrRecord()
        {

        }

        public BirdAttrRecord(int _birdIndex, string _direction)
        {
            bird_index = _birdIndex;
            direction = _direction;
        }
    }

    public class QuestionData
    {
        public int correctAns;
        /// <summary>
        /// Held as an int here but written into GameQuestionRecord.question as a string, so 7
        /// becomes "7".
        /// </summary>
        public int question;
        public float startHoney;
    }
}
