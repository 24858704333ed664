/*
 * Per-question detail entry holding start and end times, touch and correctness results, marks, and
 * the embroidery attributes shown. GameRecordModel creates it with marks null and fills the rest
 * at question end.
 */
using UnityEngine;

namespace m017_embroidery
{
    public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
    {
        public GameQuestionDetailRecord()
        {
        }
        public int? marks { get; set; }

        public int? marks_limit { get; set; }

        public int? marks_cumulative { get; set; }

        public float? start_time { get; set; }

        public float? end_time { get; set; }

        public bool? is_touched { get; set; }

        public bool? is_correct{ get; set; }

        /// <summary>
        /// Set by reference from the object passed to CreateStartQuestionDetailRecord.
        /// </summary>
        public EmbroideryAttrRecord embroidery_attr { get; set; }
    }
}
