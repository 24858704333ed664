using System;

/// <summary>
/// The app's clock and the date comparisons used on records, targets and resend times. Day
/// comparisons look at the date part only; time comparisons at the full time.
/// </summary>
public static class TimeTool
{
    public static DateTime CurrentTime
    {
        get { return DateTime.Now; }
    }

    /// <summary>
    /// The local clock the training day, countdowns and local records go by.
    /// </summary>
    public static DateTime CurrentTimeInTraining
    {
        get { return DateTime.Now; }
    }

    /// <summary>
    /// Sent to the server as "now" with every request.
    /// </summary>
    public static string CurrentTimeString
    {
        get { return CurrentTime.ToString("yyyy-MM-dd HH:mm:ss"); }
    }

    public static bool DayEqual(DateTime a, DateTime b)
    {
        return a.Date == b.Date;
    }

    /// <summary>
    /// True when a falls on an earlier day than b.
    /// </summary>
    public static bool DayOneEarly(DateTime a, DateTime b)
    {
        return a.Date < b.Date;
    }

    /// <summary>
    /// True when a falls on a later day than b.
    /// </summary>
    public static bool DayOneNew(DateTime a, DateTime b)
    {
        return a.Date > b.Date;
    }

    public static bool TimeOneEarly(DateTime a, DateTime b)
    {
        return a < b;
    }

    public static bool TimeOneEarlyAndEqual(DateTime a, DateTime b)
    {
        return a <= b;
    }

    /// <summary>
    /// Whole seconds from now until then, rounded up; 0 or less once then has passed.
    /// </summary>
    public static int TimeOneDifferent(DateTime now, DateTime then)
    {
        return (int)Math.Ceiling((then - now).TotalSeconds);
    }

    /// <summary>
    /// The day as the server writes a target's start_date and end_date.
    /// </summary>
    public static string TargetdayString(DateTime dateTime)
    {
        return dateTime.ToString("yyyy-MM-dd");
    }
}
