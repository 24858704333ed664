/*
 * One player input in the game record: timing, the touched element, correctness and the marks it
 * earned, plus its touch samples.
 */
using System.Collections.Generic;
using UnityEngine;
using ELLEVO;
namespace a013_dropcard
{
    public class GameInputRecord : GameInputRecordBase
    {

        /// <summary>
        /// action_detail starts empty so CreateInputRecord can append its touch sample directly.
        /// </summary>
        public GameInputRecord() { action_detail = new List<TouchRecord>(); }

        public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public string action { get; set; }
        public string element { get; set; }
        public bool? is_correct { get; set; }
        public int? combo { get; set; }
        public int? marks { get; set; }
        public int? marks_cumulative { get; set; }
        public int? marks_limit { get; set; }

        public List<ELLEVO.TouchRecord> action_detail { get; set; }
    }
}
