/*
 * Root record of a session: the stage records and the flat input list both start as empty lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace e012_otherhalf
{
public class GameRecord : TrainingGameRecord
{
	public List<GameStageRecord> stageRecords { get; set; }
	public List<GameInputRecord> inputRecords { get; set; }

	public GameRecord() {
		stageRecords = new List<GameStageRecord> ();
		inputRecords = new List<GameInputRecord> ();
	}
}
}
