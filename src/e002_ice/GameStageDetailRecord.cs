/*
 * Records one falling ice block's life within a stage: start and end times, whether it was bombed,
 * its attributes and its column. element_index holds the ice index as text and is the key
 * GameRecordModel matches on.
 */
using UnityEngine;

namespace e002_ice
{
	public class GameStageDetailRecord : GameStageDetailRecordBase
	{
        public float? start_time { get; set; }
        public float? end_time { get; set; }
        public bool? is_bombed { get; set; }
        public string element_index { get; set; }
        public IceAttrRecord ice_attr { get; set; }
        public int? column_index { get; set; }

        public GameStageDetailRecord()
		{
			stage_index = null;
			start_time = null;
			end_time = null;
			is_bombed = null;
            element_index = string.Empty;
            ice_attr = new IceAttrRecord();
            column_index = null;
		}
    }
}
