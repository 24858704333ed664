/// <summary>
/// Two records of one training game, score values and a per-action detail; each constructor sets
/// every property to null, so unset values stay distinguishable from zero.
/// </summary>
public class TrainingGameRecordData
{
	public TrainingGameRecordData(){
		this.marks = null;
		this.marks_limit = null;
		this.marks_cumulative = null;
	}
	
	public int? marks{ get; set;}
	public int? marks_limit{ get; set; }
	public int? marks_cumulative{ get; set; }
}

/// <summary>
/// Timings are nullable floats, so a missing measurement stays null.
/// </summary>
public class TrainingGameRecordDetail
{
	public TrainingGameRecordDetail(){
		this.response_time = null;
		this.reaction_time = null;
		this.action = null;
		this.element = null;
	}
	
	public float? response_time{ get; set;}
	public float? reaction_time{ get; set; }
	public string action{ get; set; }
	public string element{ get; set; }
}
