// Stand-in for Assets.SimpleAndroidNotifications.NotificationManager (Android local-notification plugin): records the calls and shows nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public static class NotificationManager
    {
        public class Call
        {
            public string Method;
            public TimeSpan Delay;
            public string Title;
            public string Message;
            public Color SmallIconColor;
            public string SmallIcon;
        }

        // Every call, in order (tests read it).
        public static readonly List<Call> Calls = new List<Call>();

        public static void SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, string smallIcon)
        {
            Calls.Add(new Call { Method = "SendWithAppIcon", Delay = delay, Title = title, Message = message, SmallIconColor = smallIconColor, SmallIcon = smallIcon });
        }

        /// <summary>
        /// This stub cancels nothing; the plugin's CancelAll cancels the notifications the app
        /// scheduled.
        /// </summary>
        public static void CancelAll()
        {
            Calls.Add(new Call { Method = "CancelAll" });
        }
    }
}
