/// <summary>
/// Base for per-stage detail records, keyed by a nullable stage index.
/// </summary>
public class GameStageDetailRecordBase
{
    public int? stage_index { get; set; }
}
