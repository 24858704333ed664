/*
 * Dated total-time entries with a lastDate. The lookup returns the first entry on the same
 * calendar day as targetDate, or null when none matches or the array is null.
 */
using System;


public class WeekTraingingProgressTotalTimeVO
{
	public TraingingProgressTotalTimeVO[] traingingProgressTotalTimeVOs;
	public DateTime lastDate;

	public TraingingProgressTotalTimeVO GetTraingingProgressTotalTimeVO(DateTime targetDate)
	{
		if (traingingProgressTotalTimeVOs != null)
		{
			for (int i = 0; i < traingingProgressTotalTimeVOs.Length; i++)
			{
				if (traingingProgressTotalTimeVOs[i].date.Date == targetDate.Date)
				{
					return traingingProgressTotalTimeVOs[i];
				}
			}
		}
		return null;
	}
}
