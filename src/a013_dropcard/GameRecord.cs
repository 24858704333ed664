/*
 * Root of a session's record, holding the per-stage records and the flat list of inputs.
 */
using System.Collections.Generic;

namespace a013_dropcard
{

    public class GameRecord : TrainingGameRecord {
        
        
        /// <summary>
        /// Both lists start empty so GameRecordModel can search and append to them right away.
        /// </summary>
        public GameRecord():base() { //Constructor
            stageRecords = new List<GameStageRecord>();         
            inputRecords = new List<GameInputRecord>();
        }

        public List<GameStageRecord> stageRecords {
            get; 
            set;
            } 

        public List<GameInputRecord> inputRecords {
            get;
            set;
            }
    
    }

}
