/*
 * Daily completion entries, and a month view that counts a streak. GetConinueTrainingDay steps
 * back one day at a time from lastDay and counts each day whose entry has done equal to 1. It
 * stops at the first missing or unfinished day.
 */
using System;

public class TrainingSuggestionFinishesInLifeTime
{
	public long m_id;
	public DateTime? date;
	public int done;
	public int dones;
	public bool? is_completed;
}

public class TrainingSuggestionFinishesInLifeTimeVO
{
	public TrainingSuggestionFinishesInLifeTime[] trainingSuggestionFinishesInLifeTimes;
	public bool hasNextMonth;
	public bool hasPreviousMonth;
	public DateTime month;

	public TrainingSuggestionFinishesInLifeTime GetTrainingSuggestionFinishesInLifeTime(DateTime targetDay)
	{
		// Matches by calendar day and returns the first match. The array must be set and every
		// entry needs a date, because Length and date.Value are read directly.
		for (int i = 0; i < trainingSuggestionFinishesInLifeTimes.Length; i++)
		{
			if (trainingSuggestionFinishesInLifeTimes[i].date.Value.Date == targetDay.Date)
			{
				return trainingSuggestionFinishesInLifeTimes[i];
			}
		}
		return null;
	}

	public int GetConinueTrainingDay(DateTime lastDay)
	{
		if (trainingSuggestionFinishesInLifeTimes != null)
		{
			int num = 0;
			// The loop runs at most lastDay.Day times, so the streak ends at the first of
			// lastDay's month. With lastDay on the 5th and days 1 to 5 all done, the result is 5
			// even if earlier days were done.
			for (int i = 0; i < lastDay.Day; i++)
			{
				TrainingSuggestionFinishesInLifeTime trainingSuggestionFinishesInLifeTime = GetTrainingSuggestionFinishesInLifeTime(lastDay.AddDays(-i));
				if (trainingSuggestionFinishesInLifeTime != null)
				{
					if (trainingSuggestionFinishesInLifeTime.done == 1)
					{
						num++;
					}
					else
					{
						break;
					}
				}
				else
				{
					break;
				}
			}
			return num;
		}
		return 0;
	}
}
