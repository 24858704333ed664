/*
 * Describes one answer detail for a question: the expected attribute indices and its marks. The
 * constructor sets stage and question index to 0 rather than null, and leaves every answer index
 * and mark null until assigned.
 */
namespace v009_cantseeme
{
	public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
	{
		public GameQuestionDetailRecord()
		{
			this.stage_index = 0;
            this.question_index = 0;
			this.ans_color_index1 = null;
			this.ans_color_index2 = null;
			this.ans_pattern_index = null;
			this.ans_shape_index = null;
			this.ans_top_index = null;
			this.ans_rotate_index = null;
			this.marks = null;
			this.marks_limit = null;
			this.marks_cumulative = null;
		}


		public int? ans_color_index1 { get; set; }

		public int? ans_color_index2 { get; set; }

		public int? ans_pattern_index { get; set; }

		public int? ans_shape_index { get; set; }

		public int? ans_top_index { get; set; }

		public int? ans_rotate_index { get; set; }

		public int? marks { get; set; }

		public int? marks_limit { get; set; }

		public int? marks_cumulative { get; set; }

	}
}
