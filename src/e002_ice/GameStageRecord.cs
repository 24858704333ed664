/*
 * Stage entry holding its question records and per-block detail records; both lists start empty so
 * appends need no null check.
 */
using System.Collections.Generic;
using UnityEngine;

namespace e002_ice
{
	public class GameStageRecord : GameStageRecordBase
	{
        public List<GameQuestionRecord> questionRecords { get; set; }
        public List<GameStageDetailRecord> stageDetailRecords { get; set; }

        public GameStageRecord()
		{
			questionRecords = new List<GameQuestionRecord>();
            stageDetailRecords = new List<GameStageDetailRecord>();

        }
	}
}
