/*
 * Data classes for the session record tree that GameRecordModel fills: a game record with stage
 * and input lists, stages holding questions, and questions holding detail records. QuestionData
 * carries answer results. Nullable fields let an unset value stay null rather than zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace l003_sailboat
{
    public class GameInputRecord : GameInputRecordBase
    {
        /// <summary>
        /// Starts with an empty touch list so inputs can be given touch samples without a null
        /// check.
        /// </summary>
        public GameInputRecord()
        {
            action_detail = new List<ELLEVO.TouchRecord>();
        }

        public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public string action { get; set; }
        public string element { get; set; }
        public string value { get; set; }
        public bool? is_correct { get; set; }
        public int? marks { get; set; }
        public int? marks_limit { get; set; }
        public int? marks_cumulative { get; set; }
        public List<ELLEVO.TouchRecord> action_detail { get; set; }
    }

    public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
    {
        /// <summary>
        /// Leaves every field null until GameRecordModel's detail methods set them.
        /// </summary>
        public GameQuestionDetailRecord()
        {

        }

        public int? marks { get; set; }
        public int? marks_cumulative { get; set; }
        public int? marks_limit { get; set; }
        public bool? is_correct { get; set; }
        public int? element_index { get; set; }
        public string value { get; set; }
    }

    public class GameQuestionRecord : GameQuestionRecordBase
    {
        public GameQuestionRecord()
        {
            // The empty detail list lets SaveQuestionDetailRecords add to it directly.
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }

        /// <summary>
        /// Not nullable, so it is 0 when unset.
        /// </summary>
        public int player_ans_index { get; set; }
        public bool? is_correct { get; set; }
        public string correct_ans { get; set; }
        public string player_ans { get; set; }
        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
    }

    public class GameRecord : TrainingGameRecord
    {
        /// <summary>
        /// Both lists start empty, so GameRecordModel can add stages and inputs at once.
        /// </summary>
        public GameRecord()
        {
            stageRecords = new List<GameStageRecord>();
            inputRecords = new List<GameInputRecord>();
        }

        public List<GameStageRecord> stageRecords { get; set; }
        public List<GameInputRecord> inputRecords { get; set; }
    }

    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord()
        {
            questionRecords = new List<GameQuestionRecord>();
        }
        public List<GameQuestionRecord> questionRecords { get; set; }
    }

    /// <summary>
    /// Answer data that SaveEndQuestionRemainData copies onto a question record.
    /// </summary>
    public class QuestionData
    {
        public QuestionData()
        {
        }

        public bool? isCorrect { get; set; }
        public string correctAns { get; set; }
        public string playerAns { get; set; }
    }
}
