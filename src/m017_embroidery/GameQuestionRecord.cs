/*
 * Per-question entry inside a stage record, holding answer indices, correctness and a list of
 * detail records. GameRecordModel keeps that list when a question with the same index is started
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace m017_embroidery
{
    public class GameQuestionRecord : GameQuestionRecordBase
    {
        public GameQuestionRecord()
        {
            // Created empty so details can be appended without a null check.
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }

        public int? player_ans_index { get; set; }//player choice index

        public int? correct_ans { get; set; }//grid id

        public int? player_ans { get; set; }

        public bool? is_correct { get; set; }

        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
        
    }
}
