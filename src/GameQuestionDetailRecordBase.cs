/// <summary>
/// Base for per-question detail records, keyed by nullable stage and question indexes.
/// </summary>
public class GameQuestionDetailRecordBase
{
    public int? stage_index { get; set; }
    public int? question_index { get; set; }
}
