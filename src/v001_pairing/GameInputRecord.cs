/*
 * Plain data classes for the log of one play session. A GameRecord holds stage records, each stage
 * holds question records, and each question holds detail records describing its blocks or hints.
 * Input records of player actions are kept in a separate list on the GameRecord. Constructors
 * create the child lists, so callers can add items without null checks.
 */
using System.Collections.Generic;
using ELLEVO;

namespace v001_pairing
{
    public class GameInputRecord : GameInputRecordBase
    {

        public GameInputRecord()
        {
            action_detail = new List<TouchRecord>();
        }

        public float? response_time { get; set; }
        public float? reaction_time { get; set; }
        public string action { get; set; }
        public string element { get; set; }
        public List<TouchRecord> action_detail { get; set; }
        public ELLEVO.Vector2? grid_pos;
    }
	
	/// <summary>
	/// A detail record carries either block_attr or hint_attr, filled by SaveBlockQuestions or
	/// SaveHintQuestion in GameRecordModel.
	/// </summary>
	public class GameQuestionDetailRecord : GameQuestionDetailRecordBase 
	{
		public float? start_time;
		public string element_index;
		public BlockAttrRecord block_attr;
		public HintAttrRecord hint_attr;
	}
	
	public class BlockAttrRecord
	{

		public int? block_index;
		public int? type;
		public int? color_index;
		/// <summary>
		/// Built by SaveBlockQuestions from the image index of each block cell.
		/// </summary>
		public string image_types;
	}
	
	public class HintAttrRecord
	{

		public int? hint_index;
		public int? type;
		public ELLEVO.Vector2 grid_pos;
		public int? color_index;
		public float? spawn_time;
		
	}
	
	public class GameQuestionRecord : GameQuestionRecordBase
	{
		public GameQuestionRecord()
		{ 
			questionDetailRecords = new List<GameQuestionDetailRecord> ();
		}
		public int? grid_size { get; set; }
		public int[,] layout { get; set; }
		/// <summary>
		/// Each entry maps a string key to a grid position; model_ans and player_ans share this
		/// shape.
		/// </summary>
		public List<Dictionary<string, Vector2>> model_ans { get; set; }
		public List<Dictionary<string, Vector2>> player_ans { get; set; }
		public bool? is_correct { get; set; }
		 
		public List<GameQuestionDetailRecord> questionDetailRecords {
			get;set;
		}

	}
	
	//  To store Game Data Class Objects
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

    public class GameStageRecord : GameStageRecordBase
    {
        public GameStageRecord()
        {
            questionRecords = new List<GameQuestionRecord>();
        }
        
        public List<GameQuestionRecord> questionRecords { get; set; }

    }
}
