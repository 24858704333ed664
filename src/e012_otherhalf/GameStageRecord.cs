/*
 * Holds one stage's question records in a list that starts empty, so the record model can search
 * it and add to it directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace e012_otherhalf
{
public class GameStageRecord : GameStageRecordBase
{
	public List<GameQuestionRecord> questionRecords { get; set; }

	public GameStageRecord () {
		questionRecords = new List<GameQuestionRecord> ();
	}
}
}
