/*
 * Top-level session record holding every input and stage record; both lists start empty so callers
 * can append at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace e002_ice
{
	public class GameRecord : TrainingGameRecord
	{
        public List<GameInputRecord> inputRecords { get; set; }
        public List<GameStageRecord> stageRecords { get; set; }

		public GameRecord()
		{
			inputRecords = new List<GameInputRecord>();
			stageRecords = new List<GameStageRecord>();
        }
	}
}
