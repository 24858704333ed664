/// <summary>
/// Groups training progress entries with BPI histories and scope types.
/// </summary>
public class TrainingTargetBPIRecordVO
{
	public TrainingProgress[] trainingProgresses;
	public ScopeBPIsRecord[] scopeBPIsRecord;
	public PublicEnum.ScopeType[] scopeType;
}
