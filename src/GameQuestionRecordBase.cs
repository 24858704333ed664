/// <summary>
/// Base per-question record: nullable marks, running total, limit, stage and question indexes, and
/// start and end times.
/// </summary>
public class GameQuestionRecordBase
{
    public int? marks { get; set; }
    public int? marks_cumulative { get; set; }
    public int? marks_limit { get; set; }
    public int? stage_index { get; set; }
    public int? question_index { get; set; }
    public float? start_time { get; set; }
    public float? end_time { get; set; }
}
