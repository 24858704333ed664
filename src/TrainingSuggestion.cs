/*
 * Plain data record for a training suggested to a member, with a nullable done flag that stays
 * null until set.
 */
using System;

public class TrainingSuggestion
{
	public TrainingSuggestion(){}
	public int m_dts_id{ get; set; }
	public Nullable<long> m_id{ get; set; }
	public Nullable<int> t_id{ get; set; }
	public string scope{ get; set;}
	public string t_code{ get; set; }
	public string name{ get; set; }
	public Nullable<DateTime> oncreate_datetime{ get; set; }
	public Nullable<bool> done{ get; set; }
}
