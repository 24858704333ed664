/*
 * Stores a question's outcome and combo, plus its detail records in a list the constructor creates
 * empty.
 */
using System.Collections.Generic;
namespace v009_cantseeme
{
	public class GameQuestionRecord : GameQuestionRecordBase
	{
		public GameQuestionRecord()
		{
            this.questionDetailRecords = new List<GameQuestionDetailRecord>();
		}

		public bool? is_correct { get; set; }

		public int? combo { get; set; }

        public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }
	}
}
