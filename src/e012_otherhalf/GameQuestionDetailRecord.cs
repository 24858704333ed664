/*
 * Holds one question detail, keyed by element_index, with an optional fish group attribute record.
 */
using ELLEVO;

namespace e012_otherhalf
{
public class GameQuestionDetailRecord : GameQuestionDetailRecordBase
{
	public string element_index { get; set; }
    public FishGroupAttrRecord fishgroup_attr { get; set; }

    public GameQuestionDetailRecord()
    {
	}
}
}
