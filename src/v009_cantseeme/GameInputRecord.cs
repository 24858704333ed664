/*
 * Holds one player input, such as a click, with its timing, correctness, marks and touch samples.
 * The constructor gives action_detail an empty list, so the list is never null.
 */
using System.Collections.Generic;
namespace v009_cantseeme
{ 
    public class GameInputRecord : GameInputRecordBase
    {
        public GameInputRecord(){
            this.action_detail = new List<ELLEVO.TouchRecord>(); 
        }        

        public float? response_time { get; set; }

        public float? reaction_time { get; set; }

        public string action { get; set; }

        public string element { get; set; }

        public bool? is_correct { get; set; }

        public int? marks { get; set; }

        public int? marks_cumulative { get; set; }

        public int? marks_limit { get; set; }

        public List<ELLEVO.TouchRecord> action_detail { get; set; }
    }
}
