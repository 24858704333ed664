/*
 * Holds one player input (a click or drag) with nullable timing and grid fields, and a list of
 * touch points that the constructor creates empty so callers can append without a null check.
 */
using System.Collections.Generic;
using ELLEVO;

namespace e012_otherhalf
{
public class GameInputRecord : GameInputRecordBase
{
	public float? response_time { get; set; }
	public float? reaction_time { get; set; }

	public string action { get; set; }
	public string element { get; set; }

	public int? start_grid_index { get; set; }
	public int? end_grid_index { get; set; }

	public List<TouchRecord> action_detail { get; set; }

	public GameInputRecord() {
		action_detail = new List<TouchRecord> ();
	}
}
}
