/*
 * Plain data record for a member's performance entry; every numeric and date field is nullable, so
 * an unset value stays null rather than zero.
 */
using System;


public class MemberPerformance
{
	public MemberPerformance(){}

	public Nullable<int> mp_id{ get; set;}
	public Nullable<int> m_id{ get; set; }
	public Nullable<int> mt_id{ get; set; }
	public string scope{ get; set; }
	public Nullable<int> pi{ get; set; }
	public Nullable<int> delta{ get; set; }
	public Nullable<int> start_level{ get; set; }
	public Nullable<int> end_level{ get; set; }
	public string grade{ get; set; }
	public Nullable<DateTime> end_datetime{ get; set; }
	public Nullable<DateTime> oncreate_datetime{ get; set; }
	public string remarks{ get; set; }
	public Nullable<int> t_id{ get; set; }
}
