/*
 * Pairs a date with a total play time value stored as a float.
 */
using System;

public class TraingingProgressTotalTimeVO
{
	public DateTime date;
	public float totalPlayTime;
}
