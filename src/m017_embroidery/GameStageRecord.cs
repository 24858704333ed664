/*
 * A stage's record, holding the list of question records that GameRecordModel appends to and
 * carries over when the stage is restarted.
 */
using System.Collections.Generic;
using UnityEngine;

namespace m017_embroidery
{
    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord()
        {
            // Created empty so question records can be appended without a null check.
            questionRecords = new List<GameQuestionRecord>();
        }

        public List<GameQuestionRecord> questionRecords { get; set; }
    }
}
