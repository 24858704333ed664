/// <summary>
/// Plain data holder for a start date, an end date and an integer progress array.
/// </summary>
public class SevenDayProgress
{
    public System.DateTime startDate;
    public System.DateTime endDate;
    public int[] progress;
}
