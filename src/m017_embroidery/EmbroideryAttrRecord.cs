/*
 * Holds five optional integer indices that GameRecordModel stores as embroidery_attr in each
 * question detail record; a null field means no value was given.
 */
using UnityEngine;

namespace m017_embroidery
{
    public class EmbroideryAttrRecord
    {
        public EmbroideryAttrRecord()
        {
        }
        public int? embroidery_index { get; set; }

        public int? color_index { get; set; }

        public int? btm_index { get; set; }

        public int? mid_index { get; set; }

        public int? top_index { get; set; }
        
    }
}
