/// <summary>
/// Reminder settings: owner id, a time string and a days string.
/// </summary>
public class NotificationSetting
{
    public string m_id;
    public string time;
    public string days;
}
