/*
 * Training target with real DateTime start and end dates, unlike the string dates in
 * OldTrainingTarget, plus progress entries.
 */
using System;
using Newtonsoft.Json;

public class ServerTrainingTarget
{
	public long? mtt_id { get; set; }
	public long? m_id { get; set; }
	public DateTime? oncreate_datetime { get; set; }
	public DateTime? start_date{ get; set; }
	public DateTime? end_date { get; set; }

	public TrainingProgress[] progresses;
}
