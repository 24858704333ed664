/*
 * Shows one calendar cell: the day number, a finish mark, a today mark and a text colour picked
 * from the day.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DayClass : MonoBehaviour {
    public Image finish;
    public Image current;
    public Text txtDay;
    public void Set(DateTime day, bool isFinish, bool iscurrentDay) {
        finish.gameObject.SetActive(isFinish);
        current.gameObject.SetActive(iscurrentDay);
        txtDay.text = day.Day.ToString();
        // Today's colour takes priority over the weekend colours, so a current Sunday gets
        // CalenderToday.
        if (iscurrentDay) { txtDay.color = PublicColor.CalenderToday; } else if (day.DayOfWeek == DayOfWeek.Sunday) { txtDay.color = PublicColor.CalenderSunday; } else if (day.DayOfWeek == DayOfWeek.Saturday) { txtDay.color = PublicColor.CalenderSaturday; } else { txtDay.color = PublicColor.CalenderWorkDay; }
    }
}
