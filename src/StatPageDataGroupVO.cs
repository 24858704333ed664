/// <summary>
/// Data for a stats page: per-scope BPI histories, global averages by age range, age, a high point
/// value and global ranks. Both lookups scan in array order and return the first exact,
/// case-sensitive name match, or null when nothing matches or the array is null.
/// </summary>
public class StatPageDataGroupVO
{
	public ScopeBPIsRecord[] scopeBPIsRecords;
	public GlobalAvgScopeBpiInAgeRange globalAvgScopeBpiInAgeRange;
	public float age;
	public float highPoint;
	public ScopeRank[] globalRanks;//各個范围的排行榜

	public ScopeBPIsRecord GetscopeBPIsRecordByName(string name)
	{
		if (scopeBPIsRecords != null)
		{
			for (int i = 0; i < scopeBPIsRecords.Length; i++)
			{
				if (scopeBPIsRecords[i].scopeName == name)
				{
					return scopeBPIsRecords[i];
				}
			}
		}
		return null;
	}

	public ScopeRank GetScopeRankByName(string name)
	{
		if (globalRanks != null)
		{
			for (int i = 0; i < globalRanks.Length; i++)
			{
				if (globalRanks[i].name == name)
				{
					return globalRanks[i];
				}
			}
		}
		return null;
	}

}
