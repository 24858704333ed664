// Stand-in for UnityEngine.Application (Unity engine): paths under the data folder, the log event, URL and quit records.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        static string s_DataFolder;

        // STANDIN_DATA_PATH, else a temporary folder made once per process.
        public static string persistentDataPath
        {
            get
            {
                if (s_DataFolder == null)
                {
                    string env = Environment.GetEnvironmentVariable("STANDIN_DATA_PATH");
                    s_DataFolder = !string.IsNullOrEmpty(env) ? Path.GetFullPath(env)
                        : Path.Combine(Path.GetTempPath(), "standin-" + Environment.ProcessId + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                    Directory.CreateDirectory(s_DataFolder);
                }
                return s_DataFolder;
            }
        }

        public static string dataPath => Folder("Data");
        public static string streamingAssetsPath => Folder(Path.Combine("Data", "StreamingAssets"));

        static string Folder(string sub)
        {
            string p = Path.Combine(persistentDataPath, sub);
            Directory.CreateDirectory(p);
            return p;
        }

        /// <summary>
        /// These are fixed here whatever the build, whereas Unity reports the running platform,
        /// product name and version.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        // Reachable unless the host took the device offline (StandIn.Engine.Offline).
        public static NetworkReachability internetReachability => StandIn.Engine.Offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string productName => "App";
        public static string version => "1.10.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;

        /// <summary>
        /// Here the URL is only recorded; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { StandIn.Engine.OpenedUrls.Add(url); }

        // Sends OnApplicationQuit to every behaviour; the host's loop sees StandIn.Engine.QuitRequested.
        public static void Quit()
        {
            StandIn.Engine.QuitRequested = true;
            StandIn.Messages.Broadcast("OnApplicationQuit");
        }

        internal static void ClearLogHandlers() { logMessageReceived = null; }

        internal static void Emit(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Log) Console.WriteLine(condition);
            else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ") + condition);
            var handler = logMessageReceived;
            if (handler == null) return;
            try { handler(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("Exception in logMessageReceived: " + e); }
        }
    }
}
