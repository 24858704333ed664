/*
 * Base reply fields plus the notification setting that the server returns.
 */
using Newtonsoft.Json;


public class ServerNotificationSetting : ServerBaseData
{
	public NotificationSetting setting;
}
