/*
 * Wraps questionnaire entries. GetQuestionCount returns how many there are, or 0 when the array is
 * null.
 */
using UnityEngine;

public class ServerQuestionCount
{
	public ServerQuestionaire[] serverQuestionaires;

	public int GetQuestionCount()
	{
		if (serverQuestionaires != null)
		{
			return serverQuestionaires.Length;
		}
		return 0;
	}
}
