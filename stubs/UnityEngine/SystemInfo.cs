// Stand-in for UnityEngine.SystemInfo (Unity engine): plain device values.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static float batteryLevel => 1f;
        public static BatteryStatus batteryStatus => BatteryStatus.Full;
        public static string deviceModel => "StandIn Device";
        public static string operatingSystem => "StandIn OS";
    }
}
