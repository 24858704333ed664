/*
 * Serializable grid position index and type, both starting at -999 until assigned.
 */
using UnityEngine;

[System.Serializable]
public class GridQuestionRecord{
	public int position_index;
	public int type;

	public GridQuestionRecord()
	{
		position_index = -999;
		type = -999;
	}
}
