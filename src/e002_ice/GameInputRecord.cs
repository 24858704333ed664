/*
 * Holds data for one player input in the recorded session: timing, the action and element touched,
 * correctness and bomb flags, and touch samples. The constructor starts action_detail as an empty
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace e002_ice
{
	public class GameInputRecord : GameInputRecordBase
	{
		public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public string action { get; set; }
		public string element { get; set; }
        public string value { get; set; }
        public bool? is_correct { get; set; }
        public string number_in_answerbox { get; set; }
        public bool? is_bomb { get; set; }
        public List<ELLEVO.TouchRecord> action_detail { get; set; }

		public GameInputRecord ()
		{
			action_detail = new List<ELLEVO.TouchRecord> ();
		}
	}
}
