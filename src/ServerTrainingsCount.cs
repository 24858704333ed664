/*
 * Training count and time spent for one member, date and t_name.
 */
using System;

public class ServerTrainingsCount
{
	public long m_id;
	public DateTime? date;
	public string t_name;
	public int count;
	public float time_spent;
}
