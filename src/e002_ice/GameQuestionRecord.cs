/*
 * Record of one question: answers, correctness and its detail entries. The constructor sets all
 * indices, times and marks to null and starts an empty detail list, so unset values stay separate
 * from zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace e002_ice
{
	public class GameQuestionRecord : GameQuestionRecordBase
	{
        public string correct_ans { get; set; }
        public string player_ans { get; set; }
        public bool? is_correct { get; set; }
        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }

		public GameQuestionRecord()
		{
			question_index = null;
			stage_index = null;
			start_time = null;
			end_time = null;
			marks = null;
			marks_cumulative = null;
			marks_limit = null;
			is_correct = null;
			questionDetailRecords = new List<GameQuestionDetailRecord>();
		}
    }
}
