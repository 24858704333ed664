/*
 * Draws one day's progress marker. A value of 4 or more shows the completed object; anything lower
 * fills a ring image in quarter steps. The day label is colored by whether the day is today.
 */
using UnityEngine;
using UnityEngine.UI;

public class SevenDayProgressIcon : MonoBehaviour
{
    public GameObject done;
    public Text txtDay;
    public Image imgDayNotFinish;

    public void SetData(int progress, System.DateTime thatDay, System.DateTime today)
    {
        //finish one day
        if (progress >= 4)
        {
            done.SetActive(true);
            imgDayNotFinish.gameObject.SetActive(false);
        }
        else
        {
            // Each point of progress is a quarter of the ring, so progress 2 gives fillAmount 0.5
            // and progress 3 gives 0.75.
            imgDayNotFinish.fillAmount = progress * 0.25f;
            done.SetActive(false);
            imgDayNotFinish.gameObject.SetActive(true);
        }

        // DayOfWeek counts from Sunday as 0, so the label table is indexed Sunday first.
        txtDay.text = PublicString.ChineseDay[(int)thatDay.DayOfWeek];

        //today
        if (thatDay.Date == today.Date)
            txtDay.color = PublicColor.TodayColor;
        else
            txtDay.color = PublicColor.NotTodayColor;
    }
}
