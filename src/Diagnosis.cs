/*
 * Plain data record for a diagnosis entry; a new instance starts active, with every other property
 * at its default.
 */
using System;

public class Diagnosis
{
	public Diagnosis(){
		this.active = true;
	}
	
	public int d_id { get; set; }
	public string name{ get; set; }
	public string name_chinese{ get; set; }
	public string name_english{ get; set; }
	public Nullable<DateTime> oncreate_datetime{ get; set; }
	public string remarks{ get; set; }
	public bool active{ get; set; }
}
