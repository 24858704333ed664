/*
 * Root of one play session's record; both lists start empty, so inputs and stages can be appended
 * without null checks.
 */
using System.Collections.Generic;
namespace v009_cantseeme
{ 
    public class GameRecord : TrainingGameRecord
    {
        public GameRecord()
        {
            this.inputRecords = new List<GameInputRecord>();
            this.stageRecords = new List<GameStageRecord>();
        }

        public List<GameInputRecord> inputRecords { get; set; }

        public List<GameStageRecord> stageRecords { get; set; }
    }
}
