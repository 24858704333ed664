/*
 * Questionnaire upload shape: member id as a string, creation time, and questions with text,
 * choice strings and the chosen response.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ServerUploadQuestionaireRecord
{
	public string m_id;
	public DateTime? oncreate_datetime;
	public List<ServerUploadQuestion> questions { get; set; }
}

public class ServerUploadQuestion
{
	public string question;
	public string[] choices;
	public string response;
}
