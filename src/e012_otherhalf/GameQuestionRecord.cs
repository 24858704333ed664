/*
 * Holds one question's correctness and grid size, plus its detail records in a list that starts
 * empty rather than null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace e012_otherhalf
{
public class GameQuestionRecord : GameQuestionRecordBase
{
	public bool? is_correct { get; set; }
	public int? grid_row { get; set; }
	public int? grid_column { get; set; }
    public List<GameQuestionDetailRecord> questionDetailRecords { get; set; }

    public GameQuestionRecord()
    {
        questionDetailRecords = new List<GameQuestionDetailRecord>();
	}
}
}
