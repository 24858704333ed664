/*
 * One question's record: the hinted colour and pattern, the correct, missed and incorrect counts,
 * the result, and one detail record per card.
 */
using System.Collections.Generic;

namespace a013_dropcard{
    public class GameQuestionRecord: GameQuestionRecordBase{

        public GameQuestionRecord() {
            // Starts empty so detail records can be added and searched without a null check.
            questionDetailRecords = new List<GameQuestionDetailRecord>();
        }

        public int? correct_color_index { get; set; }
        public int? correct_pattern_index { get; set; }

        public int? correct_count { get; set; }
        public int? missed_count { get; set; }
        public int? incorrect_count { get; set; }

        public bool? is_correct { get; set; }

        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
    }
}
