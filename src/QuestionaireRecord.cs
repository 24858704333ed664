/*
 * A questionnaire record: nullable member id, creation time and the list of questions.
 */
using System;
using System.Collections.Generic;

public class QuestionaireRecord
{
	public long? m_id;
	public DateTime? oncreate_datetime { get; set; }
	public List<Question> questions;
}
