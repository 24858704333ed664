/*
 * Scope ranking data, a dated BPI history with lookup helpers, and a login entry. ScopeBPIsRecord
 * treats the end of bpiRecords as the latest record. GetBPI floors a stored float. The last-record
 * helpers count back from the end, and GetLastDifferent subtracts the last two values. The date
 * searches scan backwards for a record at or before an offset day, or on an exact day.
 */
using System;
using System.Collections.Generic;

public class ScopeRank
{
	public string name;
	public int max_rank;
	public UserBase target;
}

public class ScopeBPIsRecord
{
	public string scopeName;
	public List<BPIRecord> bpiRecords;

	public int GetBPI(int index)
	{
		// FloorToInt rounds toward negative infinity, so 57.9 gives 57 and -0.5 gives -1. The
		// index must lie within bpiRecords.
		int bpi = UnityEngine.Mathf.FloorToInt(bpiRecords[index].bpi);
		return bpi;
	}

	public int GetLastDifferent()
	{
		// With one record, the whole floored value is returned: 42.7 gives 42. With two or more,
		// the result is last minus previous: 47.9 then 50.2 gives 50 - 47 = 3. An empty list gives
		// 0.
		if (bpiRecords.Count == 1)
		{
			return GetBPI(0);
		}
		if (bpiRecords.Count > 1)
		{
			return GetBPI(bpiRecords.Count - 1) - GetBPI(bpiRecords.Count - 2);
		}
		return 0;
	}

	public int GetLastBPI(int shift = 0)
	{
		// shift counts back from the end. With five records, shift 0 reads index 4 and shift 2
		// reads index 2. A shift at or beyond Count returns 0.
		if (bpiRecords.Count > shift)
		{
			return GetBPI(bpiRecords.Count - (1 + shift));
		}
		return 0;
	}

	public DateTime? GetLastDay(int shift = 0)
	{
		// Same indexing as GetLastBPI, but null comes back when shift is at or beyond Count.
		if (bpiRecords.Count > shift)
		{
			return bpiRecords[bpiRecords.Count - (1 + shift)].date;
		}
		return null;
	}

	/// <summary>
	/// For each offset in days, slot j keeps a record whose calendar day passes
	/// TimeTool.TimeOneEarlyAndEqual against startDate moved back days[j] days. A later candidate
	/// replaces the kept record when TimeOneEarlyAndEqual(kept.date, candidate.date) holds. Slots
	/// with no qualifying record stay null. A null bpiRecords gives null rather than an array.
	/// </summary>
	public BPIRecord[] GetNearLastBPIRecords(int[] days, DateTime startDate)
	{
		if (bpiRecords != null)
		{
			BPIRecord[] bPIRecords = new BPIRecord[days.Length];
			for (int i = bpiRecords.Count - 1; i >= 0; i--)
			{
				for (int j = 0; j < days.Length; j++)
				{
					// The candidate is compared by its date part only, but startDate keeps its
					// time of day, and the replacement check at the next step uses full
					// timestamps.
					if (TimeTool.TimeOneEarlyAndEqual(bpiRecords[i].date.Date, startDate.AddDays(-days[j])))
					{
						if (bPIRecords[j] == null ||
						TimeTool.TimeOneEarlyAndEqual(bPIRecords[j].date, bpiRecords[i].date))
						{
							bPIRecords[j] = bpiRecords[i];
						}
					}
				}
			}
			return bPIRecords;
		}
		return null;
	}

	/// <summary>
	/// Single-offset form of GetNearLastBPIRecords. It applies the same two comparisons and returns
	/// null when nothing qualifies or bpiRecords is null.
	/// </summary>
	public BPIRecord GetNearLastBPIRecord(int day, DateTime startDate)
	{
		if (bpiRecords != null)
		{
			BPIRecord bPIRecord = null;
			for (int i = bpiRecords.Count - 1; i >= 0; i--)
			{
				if (TimeTool.TimeOneEarlyAndEqual(bpiRecords[i].date.Date, startDate.AddDays(-day)))
				{
					if (bPIRecord == null ||
						TimeTool.TimeOneEarlyAndEqual(bPIRecord.date, bpiRecords[i].date))
					{
						bPIRecord = bpiRecords[i];
					}
				}
			}
			return bPIRecord;
		}
		return null;
	}

	public BPIRecord GetThatDayRecord(DateTime targetDate)
	{
		// Compares calendar days only and scans from the end, so the highest-index record for that
		// day wins. Unlike the two searches above, this method needs bpiRecords to be set.
		for (int i = bpiRecords.Count - 1; i >= 0; i--)
		{
			if (targetDate.Date == bpiRecords[i].date.Date)
			{
				return bpiRecords[i];
			}
		}
		return null;
	}
}

/// <summary>
/// One dated BPI sample. date is not nullable, so an unset entry holds DateTime.MinValue.
/// </summary>
public class BPIRecord
{
	public DateTime date;
	public float bpi;
}


/// <summary>
/// A login entry: member id, client and version strings, a timestamp and an integer login mode.
/// </summary>
public class LoginRecord
{
	public string m_id;
	public string client;
	public string version;
	public DateTime datetime;
	public int login_mode;
}
