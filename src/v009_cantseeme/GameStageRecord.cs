/*
 * Holds a stage's questions and per-element details; both lists start empty, so the model's
 * lookups and appends need no null checks.
 */
using System.Collections.Generic;
namespace v009_cantseeme
{ 
    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord(){
            questionRecords = new List<GameQuestionRecord>();
            stageDetailRecords = new List<GameStageDetailRecord>();
        } 

        public List<GameQuestionRecord> questionRecords {get;set;}

        public List<GameStageDetailRecord> stageDetailRecords {get;set;}
    }
}
