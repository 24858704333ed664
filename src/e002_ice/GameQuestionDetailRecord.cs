/*
 * Detail of one question, holding its question and operation strings; the stage and question
 * indices start null.
 */
using UnityEngine;

namespace e002_ice
{
	public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
	{
        public string question { get; set; }
        public string operation { get; set; }


		public GameQuestionDetailRecord()
		{
			stage_index = null;
			question_index = null;
			operation = string.Empty;
			question = string.Empty;
		}

    }
}
