/*
 * Input for SaveQuestionSettings: the grid size and the detail records that get appended onto a
 * question record.
 */
using System.Collections.Generic;
using UnityEngine;

namespace e012_otherhalf
{
public class QuestionData
{
	public int grid_row;
	public int grid_column;

    public List<GameQuestionDetailRecord> detail_datas;

	public QuestionData()
	{
        detail_datas = new List<GameQuestionDetailRecord>();
	}
}
}
