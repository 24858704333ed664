/*
 * Drives the record page of a Unity UI: a month calendar with training-day counters, today's
 * training status, average sleep, the most frequent mood and an eight-day training-time graph. A
 * controller calls Init once with the scroll manager and two callbacks, then pushes data through
 * SetCalender, SetTodayTraining, SetSleepTime, SetEmotion and one of the SetGraph overloads. Month
 * buttons do not change the calendar themselves; they report the neighbouring month through the
 * stored callback, and the controller is expected to answer with a new SetCalender call. LockPage
 * shows three overlay buttons that route clicks to the lock callback, and each matching setter
 * hides its own overlay again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// Relies on BaseView for Awake and for the Wait helper. Every public field is an inspector
/// reference and must be assigned, since none is null-checked before use.
/// </summary>
public class RecordPageView : BaseView
{
    public CanvasGroup rootCanvasGroup;

    public ScrollConflictManager scrollConflictManager;
    public ScrollRect scrollRect;

    public Button btnPreviousMonth;
    public Button btnNextMonth;

    public RectTransform remainTrainingDayGroup;
    public RectTransform trainingDayGroup;
    public Text txtTrainingDay;
    public Text txtRemainTrainingDay;

    public Calendar calendar;

    public Text txtTodayTrainingDay;
    public Text txtTodayTrainingMonth;
    public Text txtTodayTrainingWeekday;

    public Text txtComboTraining;
    public Text txtTrainingStatus;

    public Text txtAverageSleepTime;
    public Text txtAverageSleepUnit;

    public Button btnSleepTimeProBlock;

    public Text txtMostMood;
    public Image imgMostMood;
    /// <summary>
    /// Indexed by the mood index passed to SetEmotion, in step with PublicColor.EmojiColors, so
    /// both must cover every index the caller can send.
    /// </summary>
    public Sprite[] emoji;

    public Button btnMoodProBlock;

    public UIGraph colorGraph;
    public UIGraph lineGraph;
    /// <summary>
    /// SetGraph writes indices 0 to 7 of imgGraphPoints and txtDateLabel, so each array needs at
    /// least eight entries, with index 7 being today. txtTimeUnits is filled from a five-value tick
    /// array, so it must hold no more than five labels.
    /// </summary>
    public Image[] imgGraphPoints;
    public Text[] txtTimeUnits;
    public Text[] txtDateLabel;
    public Text txtYUnit;

    public Text txtTodayTimeCount;
    public Text txtWeekTimeCount;

    public Button btnTrainingTimeProBlock;

    /// <summary>
    /// Holds the VO from the latest SetCalender call; the month buttons step from its month, so it
    /// must be non-null before either month button can be clicked.
    /// </summary>
    private TrainingSuggestionFinishesInLifeTimeVO trainingSuggestionFinishesInLifeTimeVO;

    private Action<DateTime> onCalendarUpdate;

    private Action onClickLock;

    protected override void Awake()
    {
        base.Awake();
        // Listeners are added once here, so Init can be called again to swap callbacks without
        // stacking duplicate handlers. All three overlay buttons share one handler.
        btnPreviousMonth.onClick.AddListener(OnClickPreviosMonth);
        btnNextMonth.onClick.AddListener(OnClickNextMonth);

        btnSleepTimeProBlock.onClick.AddListener(OnClickLock);
        btnMoodProBlock.onClick.AddListener(OnClickLock);
        btnTrainingTimeProBlock.onClick.AddListener(OnClickLock);
    }

    /// <summary>
    /// Stores the callbacks used by the month and overlay buttons; until this runs, those clicks do
    /// nothing because both invocations are null-conditional.
    /// </summary>
    public void Init(ScrollStepManager scrollStepManager, Action<DateTime> onCalendarUpdate, Action onClickLock)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
           Debugger.Log(Debugger.LogType.View, "RecordPageView::Init");
        }

        scrollConflictManager.Init(scrollStepManager);

        this.onCalendarUpdate = onCalendarUpdate;
        this.onClickLock = onClickLock;
    }

    /// <summary>
    /// When no VO is given, the calendar is built from today alone, month navigation is hidden and
    /// both counters show zero.
    /// </summary>
    public void SetCalender(TrainingSuggestionFinishesInLifeTimeVO trainingSuggestionFinishesInLifeTimeVO, DateTime today)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
           Debugger.Log(Debugger.LogType.View, "RecordPageView::SetCalender");
        }

        this.trainingSuggestionFinishesInLifeTimeVO = trainingSuggestionFinishesInLifeTimeVO;

        if (trainingSuggestionFinishesInLifeTimeVO == null)
        {
            calendar.Init(today);
            btnPreviousMonth.gameObject.SetActive(false);
            btnNextMonth.gameObject.SetActive(false);

            txtTrainingDay.text = "0";

            remainTrainingDayGroup.anchoredPosition = new Vector2(152.75f, -75);
            trainingDayGroup.anchoredPosition = new Vector2(-204.5f, -75);
            trainingDayGroup.gameObject.SetActive(true);
            remainTrainingDayGroup.gameObject.SetActive(true);
            txtRemainTrainingDay.text = "0";
        }
        else
        {
            // The VO decides whether each navigation button appears, so the arrows only show where
            // a neighbouring month exists.
            btnPreviousMonth.gameObject.SetActive(trainingSuggestionFinishesInLifeTimeVO.hasPreviousMonth);
            btnNextMonth.gameObject.SetActive(trainingSuggestionFinishesInLifeTimeVO.hasNextMonth);

            calendar.Init(trainingSuggestionFinishesInLifeTimeVO, today);
            // Read after calendar.Init, because the count comes from the calendar's state for this
            // VO.
            int trainingDaysCount = calendar.trainingDaysCount;
            txtTrainingDay.text = trainingDaysCount.ToString();

            // The remaining-days counter only makes sense for the current month, so both month and
            // year must match today; any other month shows only the training-day group.
            if (trainingSuggestionFinishesInLifeTimeVO.month.Month == today.Month && trainingSuggestionFinishesInLifeTimeVO.month.Year == today.Year)
            {
                TrainingSuggestionFinishesInLifeTime todayTrainingSuggestionFinishesInLifeTime = trainingSuggestionFinishesInLifeTimeVO.GetTrainingSuggestionFinishesInLifeTime(today);

                // DayOfWeek counts Sunday as 0, so Sunday gives 7 and Wednesday gives 4. If
                // today's entry has done == 1, one more is taken off, so a finished Wednesday
                // shows 3.
                int remaindays = 7 - (int)today.DayOfWeek;
                if (todayTrainingSuggestionFinishesInLifeTime != null && todayTrainingSuggestionFinishesInLifeTime.done == 1)
                {
                    remaindays -= 1;
                }

                remainTrainingDayGroup.anchoredPosition = new Vector2(152.75f, -75);
                trainingDayGroup.anchoredPosition = new Vector2(-204.5f, -75);
                trainingDayGroup.gameObject.SetActive(true);
                remainTrainingDayGroup.gameObject.SetActive(true);
                txtRemainTrainingDay.text = remaindays.ToString();
            }
            else
            {
                // With the remaining group hidden, the training group moves from x -204.5 to x -8
                // to sit alone near the centre. Both branches above set positions explicitly
                // because a previous call may have moved them.
                trainingDayGroup.anchoredPosition = new Vector3(-8, -75, 0);
                remainTrainingDayGroup.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Raises the update callback with the first of the next month's date arithmetic (AddMonths
    /// keeps the day where it can); the page itself changes only when the controller calls
    /// SetCalender again.
    /// </summary>
    public void OnClickNextMonth()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
           Debugger.Log(Debugger.LogType.View, "RecordPageView::OnClickNextMonth");
        }

        onCalendarUpdate?.Invoke(trainingSuggestionFinishesInLifeTimeVO.month.AddMonths(1));
    }

    public void OnClickPreviosMonth()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
           Debugger.Log(Debugger.LogType.View, "RecordPageView::OnClickPreviosMonth");
        }

        onCalendarUpdate?.Invoke(trainingSuggestionFinishesInLifeTimeVO.month.AddMonths(-1));
    }

    /// <summary>
    /// date.Month (1 to 12) indexes ChineseDigit and DayOfWeek (0 for Sunday) indexes ChineseDay,
    /// so those tables must cover those ranges.
    /// </summary>
    public void SetTodayTraining(DateTime date, int continueDay, int todayProgress)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
           Debugger.Log(Debugger.LogType.View, "RecordPageView::SetTodayTraining");
        }

        txtTodayTrainingDay.text = date.Day.ToString();
        txtTodayTrainingMonth.text = PublicString.ChineseDigit[date.Month] + "月";
        txtTodayTrainingWeekday.text = "星期" + PublicString.ChineseDay[(int)date.DayOfWeek];

        string comboTraining;
        // A streak of zero shows a challenge prompt instead of a day count.
        if (continueDay == 0)
        {
            comboTraining = "連續訓練等你挑戰";
        }
        else
        {
            comboTraining = "連續訓練第 " + continueDay + " 天";
        }
        txtComboTraining.text = comboTraining;

        // todayProgress sorts into three labels: 0 or below is not started, 1 to 3 is in progress,
        // and 4 or more is finished.
        if (todayProgress <= 0)
        {
            txtTrainingStatus.text = "未開始";
        }
        else if (todayProgress < 4)
        {
            txtTrainingStatus.text = "進行中";
        }
        else
        {
            txtTrainingStatus.text = "已完成";
        }
    }

    /// <summary>
    /// Writing sleep data unlocks this section by hiding its overlay, even if LockPage ran before.
    /// </summary>
    public void SetSleepTime(int count)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
           Debugger.Log(Debugger.LogType.View, "RecordPageView::SetSleepTime");
        }

        btnSleepTimeProBlock.gameObject.SetActive(false);

        // A negative count means no data: a dash is shown, the unit is hidden and the text shifts
        // to x -50. Counts 6 to 8 show as numbers; anything over 8 or under 6 is shown as a bound
        // with a smaller-sized prefix.
        if (count >= 0)
        {
            if (count > 8)
            {
                txtAverageSleepTime.text = "<size=55>多於</size>8";
            }
            else if (count < 6)
            {
                txtAverageSleepTime.text = "<size=55>少於</size>6";
            }
            else
            {
                txtAverageSleepTime.text = count.ToString();
            }
            txtAverageSleepUnit.gameObject.SetActive(true);
            txtAverageSleepTime.rectTransform.anchoredPosition = Vector3.right * (-130);
        }
        else
        {
            txtAverageSleepTime.text = "-";
            txtAverageSleepUnit.gameObject.SetActive(false);
            txtAverageSleepTime.rectTransform.anchoredPosition = Vector3.right * (-50);
        }
    }

    /// <summary>
    /// Any index of -1 or below means no mood, so the image is hidden and the fallback text is
    /// shown instead.
    /// </summary>
    public void SetEmotion(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
           Debugger.Log(Debugger.LogType.View, "RecordPageView::SetEmotion");
        }

        btnMoodProBlock.gameObject.SetActive(false);

        if (index > -1)
        {
            imgMostMood.sprite = emoji[index];
            imgMostMood.color = PublicColor.EmojiColors[index];
            imgMostMood.gameObject.SetActive(true);
            txtMostMood.gameObject.SetActive(false);
        }
        else
        {
            imgMostMood.gameObject.SetActive(false);
            txtMostMood.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Takes per-day totals from the VO by date, ending at lastDate. Values are handled as seconds,
    /// as the minute and hour tick labels below assume.
    /// </summary>
    public void SetGraph(WeekTraingingProgressTotalTimeVO weekTraingingProgressTotalTimeVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
           Debugger.Log(Debugger.LogType.View, "RecordPageView::SetGraph");
        }

        btnTrainingTimeProBlock.gameObject.SetActive(false);

        if (weekTraingingProgressTotalTimeVO.lastDate == null)
        {
            return;
        }

        // scale

        float maxValue = 0f;
        float totalValue = 0f;
        float todayTotalValue = 0f;
        float[] values = new float[8];
        bool prevItemInvisible = true;

        // Index i maps to lastDate plus (i - 7) days, so i = 0 is seven days back and i = 7 is
        // lastDate itself, labelled as today.
        for (int i = 0; i < values.Length; ++i)
        {
            DateTime date = weekTraingingProgressTotalTimeVO.lastDate.AddDays(i - values.Length + 1);
            TraingingProgressTotalTimeVO traingingProgressTotalTimeVO = weekTraingingProgressTotalTimeVO.GetTraingingProgressTotalTimeVO(date);

            float targetValue = 0;
            if (traingingProgressTotalTimeVO != null)
            {
                targetValue = traingingProgressTotalTimeVO.totalPlayTime;
            }
            if (i == values.Length - 1)
            {
                txtDateLabel[i].text = "今日";
                todayTotalValue = targetValue;
            }
            else
            {
                txtDateLabel[i].text = date.Day + "/" + date.Month;
            }

            totalValue += targetValue;
            if (targetValue > maxValue)
            {
                maxValue = targetValue;
            }

            // Points stay hidden while every day so far has no training; from the first positive
            // day on, later zero days are shown. For days 0, 0, 300, 0 the first two points are
            // hidden and the last two shown.
            if (targetValue <= 0)
            {
                if (prevItemInvisible)
                {
                    imgGraphPoints[i].gameObject.SetActive(false);
                }
                else
                {
                    imgGraphPoints[i].gameObject.SetActive(true);
                }
            }
            else
            {
                prevItemInvisible = false;
                imgGraphPoints[i].gameObject.SetActive(true);
            }
        }

        // The scale is the first range that holds maxValue; for maxValue = 3000 it is 3600 seconds
        // with ticks 0, 15, 30, 45, 60 minutes. A max of 1200 or less, including an all-zero week,
        // keeps these defaults; a max above 86400 matches no range and also keeps them, so values
        // there exceed 1.
        float scale = 1200f;
        string yUnitStr = "分鐘";
        int[] numbers = new int[] { 0, 5, 10, 15, 20 };
        if (maxValue > 1200f && maxValue <= 2400f)
        {
            scale = 2400f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 10, 20, 30, 40 };
        }
        else if (maxValue > 2400f && maxValue <= 3600f)
        {
            scale = 3600f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 15, 30, 45, 60 };
        }
        else if (maxValue > 3600f && maxValue <= 4800f)
        {
            scale = 4800f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 20, 40, 60, 80 };
        }
        else if (maxValue > 4800f && maxValue <= 6000f)
        {
            scale = 6000f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 25, 50, 75, 100 };
        }
        else if (maxValue > 6000f && maxValue <= 7200f)
        {
            scale = 7200f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 30, 60, 90, 120 };
        }
        else if (maxValue > 7200f && maxValue <= 10800f)
        {
            scale = 10800f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 45, 90, 135, 180 };
        }
        else if (maxValue > 10800f && maxValue <= 14400f)
        {
            scale = 14400f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 1, 2, 3, 4 };
        }
        else if (maxValue > 14400f && maxValue <= 28800f)
        {
            scale = 28800f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 2, 4, 6, 8 };
        }
        else if (maxValue > 28800f && maxValue <= 43200f)
        {
            scale = 43200f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 3, 6, 9, 12 };
        }
        else if (maxValue > 43200f && maxValue <= 57600f)
        {
            scale = 57600f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 4, 8, 12, 16 };
        }
        else if (maxValue > 57600f && maxValue <= 72000f)
        {
            scale = 72000f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 5, 10, 15, 20 };
        }
        else if (maxValue > 72000f && maxValue <= 86400f)
        {
            scale = 86400f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 6, 12, 18, 24 };
        }

        // Each tick label gets the value at the same index from the five-entry numbers array.
        for (int i = 0; i < txtTimeUnits.Length; ++i)
        {
            txtTimeUnits[i].text = numbers[i].ToString();
        }
        txtYUnit.text = yUnitStr;

        // Walks the same eight days from the other end: date lastDate minus i goes to slot 7 - i,
        // matching the first loop's layout.
        for (int i = 0; i < values.Length; ++i)
        {
            DateTime date = weekTraingingProgressTotalTimeVO.lastDate.AddDays(-i);
            TraingingProgressTotalTimeVO traingingProgressTotalTimeVO = weekTraingingProgressTotalTimeVO.GetTraingingProgressTotalTimeVO(date);

            if (traingingProgressTotalTimeVO == null)
            {
                // 例外値
                values[7 - i] = 0;
            }
            else
            {
                // Dividing by scale gives a 0 to 1 height; with scale 3600, a day of 1800 gives
                // 0.5.
                values[7 - i] = traingingProgressTotalTimeVO.totalPlayTime / scale;
            }

            // Points are placed relative to the graph's centre: height * value minus half the
            // height, so 0 sits at the bottom edge, 0.5 at the centre and 1 at the top edge.
            imgGraphPoints[7 - i].transform.localPosition =
                new Vector3(imgGraphPoints[7 - i].transform.localPosition.x,
                colorGraph.height * values[7 - i] - colorGraph.height * 0.5f, 0);
        }

        // Each graph is disabled before its scales are replaced and enabled after. Both receive
        // the same array instance.
        colorGraph.enabled = false;
        colorGraph.scales = values;
        colorGraph.enabled = true;
        lineGraph.enabled = false;
        lineGraph.scales = values;
        lineGraph.enabled = true;

        // Totals above one hour are shown in rounded hours, the rest in rounded minutes: 5000
        // seconds shows 1 hour, 3000 shows 50 minutes.
        txtTodayTimeCount.text = todayTotalValue > 3600f ? Mathf.RoundToInt(todayTotalValue / 3600f) + " <size=35>小時</size>" : Mathf.RoundToInt(todayTotalValue / 60) + " <size=35>分鐘</size>";
        txtWeekTimeCount.text = totalValue > 3600f ? Mathf.RoundToInt(totalValue / 3600f) + " <size=35>小時</size>" : Mathf.RoundToInt(totalValue / 60) + " <size=35>分鐘</size>";
    }

    /// <summary>
    /// Takes eight per-day values in order, oldest first, with index 7 being today; a null array is
    /// replaced with eight zeros, and a non-null one must hold at least eight entries.
    /// </summary>
    public void SetGraph(float[] thisWeekTrainingTime, DateTime today)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
           Debugger.Log(Debugger.LogType.View, "RecordPageView::SetGraph");
        }

        btnTrainingTimeProBlock.gameObject.SetActive(false);

        if (thisWeekTrainingTime == null)
        {
            thisWeekTrainingTime = new float[8];
        }

        // scale

        float maxValue = 0f;
        float totalValue = 0f;
        float todayTotalValue = 0f;
        float[] values = new float[8];

        // Today minus 7 is the first slot, so slot i is dated today - 7 + i and slot 7 is today.
        DateTime lastDate = today.AddDays(-7);
        for (int i = 0; i < values.Length; ++i)
        {
            DateTime date = lastDate.AddDays(i);
            float targetValue = thisWeekTrainingTime[i];
            if (i == values.Length - 1)
            {
                txtDateLabel[i].text = "今日";
                todayTotalValue = targetValue;
            }
            else
            {
                txtDateLabel[i].text = date.Day + "/" + date.Month;
            }

            totalValue += targetValue;
            if (targetValue > maxValue)
            {
                maxValue = targetValue;
            }
        }

        // Uses the same scale table as the other overload. This overload does not change the
        // visibility of the graph points.
        float scale = 1200f;
        string yUnitStr = "分鐘";
        int[] numbers = new int[] { 0, 5, 10, 15, 20 };
        if (maxValue > 1200f && maxValue <= 2400f)
        {
            scale = 2400f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 10, 20, 30, 40 };
        }
        else if (maxValue > 2400f && maxValue <= 3600f)
        {
            scale = 3600f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 15, 30, 45, 60 };
        }
        else if (maxValue > 3600f && maxValue <= 4800f)
        {
            scale = 4800f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 20, 40, 60, 80 };
        }
        else if (maxValue > 4800f && maxValue <= 6000f)
        {
            scale = 6000f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 25, 50, 75, 100 };
        }
        else if (maxValue > 6000f && maxValue <= 7200f)
        {
            scale = 7200f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 30, 60, 90, 120 };
        }
        else if (maxValue > 7200f && maxValue <= 10800f)
        {
            scale = 10800f;
            yUnitStr = "分鐘";
            numbers = new int[] { 0, 45, 90, 135, 180 };
        }
        else if (maxValue > 10800f && maxValue <= 14400f)
        {
            scale = 14400f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 1, 2, 3, 4 };
        }
        else if (maxValue > 14400f && maxValue <= 28800f)
        {
            scale = 28800f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 2, 4, 6, 8 };
        }
        else if (maxValue > 28800f && maxValue <= 43200f)
        {
            scale = 43200f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 3, 6, 9, 12 };
        }
        else if (maxValue > 43200f && maxValue <= 57600f)
        {
            scale = 57600f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 4, 8, 12, 16 };
        }
        else if (maxValue > 57600f && maxValue <= 72000f)
        {
            scale = 72000f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 5, 10, 15, 20 };
        }
        else if (maxValue > 72000f && maxValue <= 86400f)
        {
            scale = 86400f;
            yUnitStr = "小時";
            numbers = new int[] { 0, 6, 12, 18, 24 };
        }

        for (int i = 0; i < txtTimeUnits.Length; ++i)
        {
            txtTimeUnits[i].text = numbers[i].ToString();
        }
        txtYUnit.text = yUnitStr;

        for (int i = 0; i < values.Length; ++i)
        {
            // Slots are already in display order, so each value is scaled in place without the
            // reverse indexing the other overload uses.
            values[i] = thisWeekTrainingTime[i] / scale;

            imgGraphPoints[i].transform.localPosition =
                new Vector3(imgGraphPoints[i].transform.localPosition.x,
                colorGraph.height * values[i] - colorGraph.height * 0.5f, 0);
        }

        colorGraph.enabled = false;
        colorGraph.scales = values;
        colorGraph.enabled = true;
        lineGraph.enabled = false;
        lineGraph.scales = values;
        lineGraph.enabled = true;

        txtTodayTimeCount.text = todayTotalValue > 3600f ? Mathf.RoundToInt(todayTotalValue / 3600f) + " <size=35>小時</size>" : Mathf.RoundToInt(todayTotalValue / 60) + " <size=35>分鐘</size>";
        txtWeekTimeCount.text = totalValue > 3600f ? Mathf.RoundToInt(totalValue / 3600f) + " <size=35>小時</size>" : Mathf.RoundToInt(totalValue / 60) + " <size=35>分鐘</size>";
    }

    /// <summary>
    /// Covers the sleep, mood and training-time sections with overlay buttons. A later call to
    /// SetSleepTime, SetEmotion or SetGraph hides the matching overlay again.
    /// </summary>
    public void LockPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
           Debugger.Log(Debugger.LogType.View, "RecordPageView::LockPage");
        }

        btnTrainingTimeProBlock.gameObject.SetActive(true);
        btnSleepTimeProBlock.gameObject.SetActive(true);
        btnMoodProBlock.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shared by all three overlays, so the controller cannot tell which section was clicked.
    /// </summary>
    private void OnClickLock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
           Debugger.Log(Debugger.LogType.View, "RecordPageView::OnClickLock");
        }

        onClickLock?.Invoke();
    }

    /// <summary>
    /// Blocks input across the page while the click sound plays. It restores interactability in the
    /// callback given to Wait with WaitConst.Wait0783.
    /// </summary>
    private void PlayNormalButtonSound()
    {
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayNormalButtonClick();
        Wait(WaitConst.Wait0783, () =>
        {
            rootCanvasGroup.interactable = true;
        });
    }

    public void ActivePage()
    {
        // A normalized vertical position of 1 is the top of the ScrollRect, so activating the page
        // returns the scroll to the top.
        scrollRect.verticalNormalizedPosition = 1;
    }
}
