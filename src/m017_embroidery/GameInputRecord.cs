/*
 * A record of one answer press, filled by GameRecordModel.CreateInputRecord with timings, the
 * chosen element and correctness; its marks are added later by SaveInputMarks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace m017_embroidery
{
    public class GameInputRecord : GameInputRecordBase
    {
        public GameInputRecord()
        {
            // The list is created here so CreateInputRecord can add its touch sample without a
            // null check.
            action_detail = new List<ELLEVO.TouchRecord>();
        }

        public float? response_time { get; set; }

        public float? reaction_time { get; set; }

        public string action { get; set; }

        public string element { get; set; }

        public bool? is_correct { get; set; }

        public int? marks { get; set; }

        public int? marks_limit { get; set; }

        public int? marks_cumulative { get; set; }

        /// <summary>
        /// Each entry holds one touch sample, a time plus a position.
        /// </summary>
        public List<ELLEVO.TouchRecord> action_detail { get; set; }
        
    }
}
