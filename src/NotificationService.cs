/*
 * Schedules local Android reminders through NotificationManager while the app is paused. Awake
 * registers this component as the static instance and cancels every pending reminder;
 * SetNotificationSetting supplies the hour and weekdays to use. On pause, it cancels all pending
 * reminders and queues one for the next occurrence of each selected weekday at the chosen hour. On
 * resume, it cancels them only if no setting was ever supplied. The other NotificationMessage
 * overloads funnel into the DateTime one, which sends only when the time lies in the future.
 */
using System;
using Assets.SimpleAndroidNotifications;
using UnityEngine;

public class NotificationService : MonoBehaviour
{
    public static NotificationService instance;
    private NotificationSetting notificationSetting;

    /// <summary>
    /// Index i matches character i of NotificationSetting.days, from Sunday at 0 to Saturday at 6.
    /// </summary>
    public static DayOfWeek[] WeekDay = new DayOfWeek[]
        {
            DayOfWeek.Sunday,
            DayOfWeek.Monday,
            DayOfWeek.Tuesday,
            DayOfWeek.Wednesday,
            DayOfWeek.Thursday,
            DayOfWeek.Friday,
            DayOfWeek.Saturday
        };

    void Awake()
    {
        instance = this;
        AskForPremission();
        CleanNotification(); 
    }

    public void SetNotificationSetting(NotificationSetting notificationSetting)
    {
        this.notificationSetting = notificationSetting;
    }

    public void AskForPremission()
    {
    }

    public void NotificationMessage(string message, DateTime newDate)
    {
        NotificationMessage(message, newDate, false);
    }

    //hour時廣播一次
    public void NotificationMessage(string message, int hour, bool isRepeatDay)
    {
        int year = DateTime.Now.Year;
        int month = DateTime.Now.Month;
        int day = DateTime.Now.Day;

        // Uses today's date at hour:00, so an hour already past today sends nothing; an hour
        // outside 0 to 23 makes the DateTime constructor throw.
        DateTime newDate = new DateTime(year, month, day, hour, 0, 0);
        NotificationMessage(message, newDate,isRepeatDay);
    }

    public void NotificationMessage(string message, DateTime newDate, bool isRepeatWeek)
    {
        if (newDate > DateTime.Now)
        {
            TimeSpan ts = newDate - DateTime.Now;
            double duration = ts.TotalSeconds;

            if (duration >= 0)
            {
                NotificationManager.SendWithAppIcon(TimeSpan.FromSeconds(duration), Application.productName, message, new Color(0.9254902f, 0.49019608f, 0.26666668f), "notification_icon_bell");
            }
        }
    }

    void OnApplicationPause(bool paused)
    {
        //暫停時開啟推播
        if (paused)
        {
            if (notificationSetting != null)
            {
                // The hour defaults to 13, and only the text before the first ':' is read, so
                // "20:30" gives 20.
                int time = 13;
                if (!string.IsNullOrEmpty(notificationSetting.time))
                {
                    string[] time_str = notificationSetting.time.Split(':');
                    if (time_str.Length > 0)
                    {
                        // A failed TryParse sets time to 0, so a non-numeric hour such as "ab:30"
                        // yields midnight rather than 13.
                        int.TryParse(time_str[0], out time);
                    }
                }

                DateTime tempDateTime = DateTime.Now;
                // Cancelling first stops reminders from earlier pauses from piling up alongside
                // the new set.
                CleanNotification();
                if (!string.IsNullOrEmpty(notificationSetting.days))
                {
                    for (int i = 0; i < notificationSetting.days.Length; i++)
                    {
                        // Any character other than '0' selects that weekday: "0100010" picks
                        // Monday and Friday.
                        if (notificationSetting.days[i] != '0')
                        {
                            tempDateTime = System.DateTime.Now;
                            // Days to the next such weekday, 0 to 6: today Wednesday (3), target
                            // Monday (1) gives (1 - 3 + 7) % 7 = 5. Today's weekday gives 0, so
                            // once its hour has passed the reminder goes to the same weekday next week.
                            tempDateTime = tempDateTime.AddDays(((int)WeekDay[i] - (int)DateTime.Today.DayOfWeek + 7) % 7);
                            tempDateTime = new DateTime(tempDateTime.Year, tempDateTime.Month, tempDateTime.Day, time, 0, 0);
                            if (tempDateTime <= DateTime.Now)
                            {
                                tempDateTime = tempDateTime.AddDays(7);
                            }

                            NotificationMessage("你的訓練遊戲已經準備好，回來提升你的能力吧！", tempDateTime);
                        }
                    }
                }
                else
                {
                    // With no day pattern, all seven weekdays are scheduled, always at 13:00
                    // whatever the time setting holds.
                    for (int i = 0; i < 7; i++)
                    {
                        tempDateTime = System.DateTime.Now;
                        tempDateTime = tempDateTime.AddDays(((int)WeekDay[i] - (int)DateTime.Today.DayOfWeek + 7) % 7);
                        tempDateTime = new DateTime(tempDateTime.Year, tempDateTime.Month, tempDateTime.Day, 13, 0, 0);
                        if (tempDateTime <= DateTime.Now)
                        {
                            tempDateTime = tempDateTime.AddDays(7);
                        }

                        NotificationMessage("你的訓練遊戲已經準備好，回來提升你的能力吧！", tempDateTime);
                    }
                }
            }
        }
        //回復時移除推播
        else
        {
            // When a setting exists, reminders queued at pause stay pending after resume; they are
            // replaced at the next pause.
            if (notificationSetting == null)
            {
                CleanNotification();
            }
        }
    }

    void CleanNotification()
    {
        NotificationManager.CancelAll();
    }
}
