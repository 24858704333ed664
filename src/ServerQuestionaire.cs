/*
 * A question's text with its creation time, and a response paired with its count.
 */
using System;

public class ServerQuestionaire
{
	public DateTime? oncreate_datetime;
	public string question;
}

public class ServerQuestionaireAnswaerCounts
{
	public string response;
	public int count;
}
