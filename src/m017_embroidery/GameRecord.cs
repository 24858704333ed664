/*
 * The root record of one session, with a stage list and a flat input list that GameRecordModel
 * fills. Both lists are created empty in the constructor.
 */
using System.Collections.Generic;

namespace m017_embroidery
{
    public class GameRecord : TrainingGameRecord
    {
        public GameRecord()
        {
            stageRecords = new List<GameStageRecord>();
            inputRecords = new List<GameInputRecord>();
        }

        public List<GameStageRecord> stageRecords { get; set; }
        public List<GameInputRecord> inputRecords { get; set; }
    }
}
