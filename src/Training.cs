/*
 * Plain data record for a training item, with an id, code, scope, names, description, remarks and
 * stat unit; new instances start active.
 */
using System;

public class Training
{
	public Training(){
		this.active = true;
	}
	
	public int t_id{ get; set; }
	public string scope{ get; set; }
	public string t_code{ get; set; }
	public string name{ get; set; }
	public string name_chinese{ get; set; }
	public string name_english{ get; set; }
	public string description{ get; set; }
	public Nullable<DateTime> oncreate_datetime{ get; set; }
	public string remarks{ get; set; }
	public bool active{ get; set; }
	public string stat_unit{ get; set;}
}
