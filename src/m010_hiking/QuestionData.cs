/*
 * Holds one question's outcome for GameRecordModel.SaveEndQuestionRemainData. Every field starts
 * null except isMemorize, which starts false.
 */
namespace m010_hiking{
	public class QuestionData{
		public bool isMemorize;
		public bool? isCorrect;
		public int? level;
		public int? questionIndex;
		public int? playerAnswerPosition; 
		public int? correctAnswerPosition;

		public QuestionData()
		{
			this.isCorrect = null;
			this.level = null;
			this.questionIndex = null;
			this.playerAnswerPosition = null;
			this.correctAnswerPosition = null;
			this.isMemorize = false;
		}
	}
}
