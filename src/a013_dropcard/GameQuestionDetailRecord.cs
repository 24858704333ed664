/*
 * Per-card record within a question, keyed by element_index, holding timing, the touch result,
 * marks and the card's attributes.
 */
namespace a013_dropcard{
    public class GameQuestionDetailRecord: GameQuestionDetailRecordBase{

        public GameQuestionDetailRecord() {
            
        }

        public float? start_time{ get; set; }
        public float? end_time{ get; set; }

        
        public int? marks{ get; set; }
        public int? marks_cumulative{ get; set; }
        public int? marks_limit{ get; set; }
        
        
        public string element_index{ get; set; }
        public int? line_index{ get; set; }

        /// <summary>
        /// Non-nullable, so it reads false until SaveQuestionDetailResult sets it.
        /// </summary>
        public bool is_touched { get; set; }

        public bool? is_correct { get; set; }

        public CardAttrRecord card_attr { get; set; }

    }
}
