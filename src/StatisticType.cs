/// <summary>
/// Mutable static display labels and units, in Chinese, for combo, average reaction time and
/// accuracy statistics.
/// </summary>
public class StatisticType
{
	public StatisticType(){}
	
	public static string Combo = "最高連對";
	public static string Combo_unit = "題";
	public static string ReactionTime = "平均反應時間";
	public static string ReactionTime_unit = "秒";
	public static string Accuracy = "準確度";
	public static string Accuracy_unit = "%";
}
