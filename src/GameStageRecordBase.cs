/// <summary>
/// Base per-stage record: nullable marks, running total, limit, stage index, and start and end
/// times.
/// </summary>
public class GameStageRecordBase
{
    public int? marks { get; set; }
    public int? marks_cumulative { get; set; }
    public int? marks_limit { get; set; }
    public int? stage_index { get; set; }
    public float? start_time { get; set; }
    public float? end_time { get; set; }
}
