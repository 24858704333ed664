/*
 * Lays out one month of day cells in a seven-column grid, reusing DayClass objects and creating
 * more only when a month needs them. The first Init marks each day found done in the given record
 * and counts those days in trainingDaysCount. The second shows the month of a date with no marks
 * and leaves trainingDaysCount unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Calendar : MonoBehaviour {
    /// <summary>
    /// Each column step is 86.5 units (70 + 16.5) and each row step is 70 (60 + 10).
    /// </summary>
    private static Vector2 cellSize = new Vector2(70, 60);
    private static Vector2 cellSpace = new Vector2(16.5f, 10);
    public Text txtYears;
    public Text txtMonth;
    public GameObject dayPrefab;
    public Transform dayParent;

    public int trainingDaysCount;
    public List<DayClass> dayClasses = new List<DayClass>();

    public void Init(TrainingSuggestionFinishesInLifeTimeVO trainingSuggestionFinishesInLifeTimesVO, DateTime today) {
        trainingDaysCount = 0;

        DateTime lifetimeMonth = trainingSuggestionFinishesInLifeTimesVO.month;

        txtYears.text = $"{lifetimeMonth.Year}年";
        // ChineseDigit is indexed directly by Month, which runs from 1 to 12.
        txtMonth.text = $"{PublicString.ChineseDigit[lifetimeMonth.Month]}月";
        int daysInMonth = DateTime.DaysInMonth(lifetimeMonth.Year, lifetimeMonth.Month);
        int rowCount = 0;

        for (int i = 0; i < daysInMonth; i++) {
            DateTime day = new DateTime(lifetimeMonth.Year, lifetimeMonth.Month, i + 1);
            // A new cell is created only when this month has more days than the cells made so far,
            // so the list never shrinks.
            if (dayClasses.Count <= i) {
                GameObject dayObj = Instantiate(dayPrefab);
                dayObj.transform.SetParent(dayParent, false);
                dayClasses.Add(dayObj.GetComponent<DayClass>());
            }
            if (dayClasses[i].gameObject.activeSelf == false) {
                dayClasses[i].gameObject.SetActive(true);
            }

            var trainingSuggestionFinishesInLifeTime = trainingSuggestionFinishesInLifeTimesVO.GetTrainingSuggestionFinishesInLifeTime(day);
            bool isFinish = trainingSuggestionFinishesInLifeTime != null && trainingSuggestionFinishesInLifeTime.done == 1;

            // today is cut to its date so its time of day does not block the match; the second
            // Init compares without this, so there a today with a time part marks no day.
            bool iscurrentDay = day == today.Date;

            if (isFinish) {
                trainingDaysCount++;
            }

            dayClasses[i].Set(day, isFinish, iscurrentDay);

            //設定日期畫面位置
            int dayOfWeek = (int)day.DayOfWeek;
            // The column is DayOfWeek with Sunday as 0, and rows go downward because rowCount
            // drops after each Saturday. For a month starting on a Friday, day 1 sits at x 432.5
            // (5 × 86.5) in row 0, and day 3, a Sunday, sits at x 0, y -70.
            dayClasses[i].transform.localPosition = new Vector3((cellSize.x + cellSpace.x) * dayOfWeek, (cellSize.y + cellSpace.y) * rowCount, 0);
            if (dayOfWeek == 6) { rowCount--; }

        }
        // Cells left over from a longer month are hidden, not destroyed, so a later call can reuse
        // them.
        for (int i = dayClasses.Count - 1; i >= daysInMonth; i--) {
            dayClasses[i].gameObject.SetActive(false);
        }
    }

    public void Init(DateTime today) {
        txtYears.text = $"{today.Year}年";
        txtMonth.text = $"{PublicString.ChineseDigit[today.Month]}月";
        int daysInMonth = DateTime.DaysInMonth(today.Year, today.Month);
        int rowCount = 0;

        for (int i = 0; i < daysInMonth; i++) {
            DateTime day = new DateTime(today.Year, today.Month, i + 1);
            if (dayClasses.Count <= i) {
                GameObject dayObj = Instantiate(dayPrefab);
                dayObj.transform.SetParent(dayParent, false);
                dayClasses.Add(dayObj.GetComponent<DayClass>());
            }
            if (dayClasses[i].gameObject.activeSelf == false) {
                dayClasses[i].gameObject.SetActive(true);
            }


            bool iscurrentDay = day == today;

            dayClasses[i].Set(day, false, iscurrentDay);

            //設定日期畫面位置
            int dayOfWeek = (int)day.DayOfWeek;
            dayClasses[i].transform.localPosition = new Vector3((cellSize.x + cellSpace.x) * dayOfWeek, (cellSize.y + cellSpace.y) * rowCount, 0);
            if (dayOfWeek == 6) { rowCount--; }

        }
        for (int i = dayClasses.Count - 1; i >= daysInMonth; i--) {
            dayClasses[i].gameObject.SetActive(false);
        }
    }
}
