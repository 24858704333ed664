/// <summary>
/// Adds nothing to SettingBaseView; all behaviour comes from that base class.
/// </summary>
public class PolicyView : SettingBaseView
{
}
