/*
 * Describes one element within a stage: where and when it appeared, its start velocity and
 * attributes, when and where it ended, its correctness and its marks. The constructor nulls
 * stage_index, the times, correctness and marks; the positions stay unset until
 * CreateStartStageDetails and SaveEndStageDetails fill them.
 */
namespace v009_cantseeme
{ 
    public class GameStageDetailRecord : GameStageDetailRecordBase
    {
		public GameStageDetailRecord()
		{
			this.stage_index = null;
			this.start_time = null;
			this.end_time = null;
			this.is_correct = null;
			this.marks = null;
			this.marks_limit = null;
			this.marks_cumulative = null;
		}


        public string element_index { get; set; }  

        public ELLEVO.Vector2 start_position { get; set; }

        public float? start_time { get; set; }  

        public ELLEVO.Vector2 start_velocity { get; set; }  

        public ELLEVO.Vector2 end_position { get; set; }  

        public float? end_time { get; set; }  

        public UmbrellaAttrRecord umbrella_attr { get; set; }  

        public bool? is_correct { get; set; }

        public int? marks { get; set; }

        public int? marks_cumulative { get; set; }

        public int? marks_limit { get; set; }  
    }
}
