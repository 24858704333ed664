/*
 * Per-stage record holding the line layout and the stage's question records.
 */
using System.Collections.Generic;

namespace a013_dropcard
{
    public class GameStageRecord : GameStageRecordBase
    {
        /// <summary>
        /// Both lists start empty, so FindIndex lookups and appends work before anything is added.
        /// </summary>
        public GameStageRecord() {
            line_config = new List<LineConfigRecord>();            
            questionRecords = new List<GameQuestionRecord>();
        }

        public int line_count { get; set; }
        public List<LineConfigRecord> line_config { get; set; }

        public List<GameQuestionRecord> questionRecords { get; set; }

    }
}
