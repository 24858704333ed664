/*
 * Draws a per-scope progress page. A row of seven tab buttons picks a scope, and that scope's
 * daily records for the last 8 and 29 days become two line graphs with score labels and a change
 * indicator. StatProgressView reads the records from the data group given to SetProgress, fills in
 * missing days, scales the values into 0..1 over bands of 500, then calls the subview in the order
 * SetTitle, SetMVI, SetDatas. SetTitle stores the scope color and SetMVI stores the change values,
 * and both are read when SetDatas redraws the week or month view. Inside the subview, the week and
 * month buttons switch between the two stored series without computing them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static PublicEnum;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class StatProgressSubview : MonoBehaviour
{
    #region Public variables
    /// <summary>
    /// Image whose fillAmount FillVisable animates from 0 to 1 each time a graph is drawn.
    /// </summary>
    public Image maskPiece;
    /// <summary>
    /// Reusable marker objects. SetGraph shows as many as there are active point indices and hides
    /// the rest.
    /// </summary>
    public GameObject[] pointPool;

    /// <summary>
    /// Both graphs get the same scales. graph is drawn in the full scope color and colorGraph in
    /// the same color at 0.2 alpha.
    /// </summary>
    public UIGraph graph;
    public UIGraph colorGraph;
    public Button btnBmonth;    // Button for Left toggle
    public Button btnWeek;      // Button for Right	toggle

    // Data
    float[] weekPoints;
    /// <summary>
    /// Indices into weekPoints that get a visible marker: marker i is placed at the value
    /// weekPoints[weekActivePoints[i]].
    /// </summary>
    int[] weekActivePoints;

    float[] monthPoints;
    int[] monthActivePoints;

    /// <summary>
    /// Set by SetMVI and read only when GoWeek or GoMonth picks the conclusion message, so SetMVI
    /// has to run before them.
    /// </summary>
    int monthChange;
    int weekChange;

    public Text[] weekDates;
    public Text[] monthDates;

    public Image weekBtnImage;
    public Image weekBtnCircleImage;

    public Image monthBtnImage;
    public Image monthBtnCircleImage;

    public Image weekBgImage;
    public Image weekBgCircleImage;

    public Image monthBgImage;
    public Image monthBgCircleImage;

    public Image titleIcon;         // 左下角圖案

    public Image changeImg;
    public Text weekText;
    public Text monthText;
    public Text titleText;          // 左下角文字
    public Text topScore;
    public Text midScore;
    public Text lowScore;

    /// <summary>
    /// Top, middle and bottom axis labels of the month graph, which GoMonth copies into topScore,
    /// midScore and lowScore.
    /// </summary>
    private string monthTop;
    private string monthMid;
    private string monthLow;

    private string weekTop;
    private string weekMid;
    private string weekLow;

    public Text mvi;
    public Text mviChange;
    public Sprite changeUpImg;
    public Sprite changeDownImg;
    public Sprite changeNoImg;

    /// <summary>
    /// Set by SetTitle and used for graph lines, markers, the today label and the score text, so
    /// SetTitle must run before SetMVI and SetDatas for the new color to appear.
    /// </summary>
    Color scopeColor;
    public GameObject monthGroup;
    public GameObject weekGroup;

    public Text conclusionText;
    /// <summary>
    /// Starts false. The click handlers redraw only when the pressed button differs from this flag.
    /// </summary>
    private bool isMonth;

    #endregion

    #region Private variables
    private DateTime today;

    #endregion

    private void Awake()
    {
        btnWeek.onClick.AddListener((delegate
        {
            OnClickGoWeek();
        }));

        btnBmonth.onClick.AddListener((delegate
        {
            OnClickGoMonth();
        }));

    }


    /// <summary>
    /// Plays the click sound on every press but redraws only when leaving the month view.
    /// </summary>
    private void OnClickGoWeek()
    {
        PlayNormalSound();
        if (isMonth)
        {
            GoWeek();
            isMonth = false;
        }
    }


    private void OnClickGoMonth()
    {
        PlayNormalSound();
        if (!isMonth)
        {
            GoMonth();
            isMonth = true;
        }
    }

    private void PlayNormalSound()
    {
        SoundManager.instance.PlayNormalButtonClick();
    }


    /// <summary>
    /// Highlights the week button, dims the month button, shows the week axis labels and group,
    /// redraws the graph from the stored week series, then labels the days.
    /// </summary>
    public void GoWeek()
    {
        weekBgImage.color = PublicColor.ProgressViewButtonBGOn;
        weekBgCircleImage.color = PublicColor.ProgressViewButtonBGOn;

        weekBtnImage.color = PublicColor.ProgressViewButtonColorOn;
        weekBtnCircleImage.color = PublicColor.ProgressViewButtonColorOn;

        weekText.color = PublicColor.White;

        monthBgImage.color = PublicColor.ProgressViewButtonBGOff;
        monthBgCircleImage.color = PublicColor.ProgressViewButtonBGOff;

        monthBtnImage.color = PublicColor.ProgressViewButtonColorOff;
        monthBtnCircleImage.color = PublicColor.ProgressViewButtonColorOff;

        monthText.color = PublicColor.ProgressViewButtonTextOff;


        topScore.text = weekTop;
        midScore.text = weekMid;
        lowScore.text = weekLow;

        monthGroup.SetActive(false);
        weekGroup.SetActive(true);

        SetGraph(weekPoints, weekActivePoints);

        for (int i = 0; i < weekDates.Length; i++)
        {
            // Label i shows the date i days before today as day/month; for example, if today is
            // the 10th, i = 2 gives day 08. Label 0 is then replaced by the today text in the
            // scope color.
            weekDates[i].text = today.Date.AddDays(-1 * i).ToString("dd/MM");
            if (i == 0)
            {
                weekDates[i].text = "今日";
                weekDates[i].color = scopeColor;
            }
        }

        // Four bands on weekChange: below -100 gives a falling message, -100..100 a steady one,
        // above 100 up to 500 a rising one, and above 500 an excellent one. The ranges cover every
        // int, so exactly one message is set.
        if (weekChange < -100)
        {
            conclusionText.text = "你的表現正在下跌，請多<size=45>關注</size>。";

        }
        else if (weekChange >= -100 && weekChange <= 100)
        {
            conclusionText.text = "你的表現保持<size=45>平穩</size>，試著突破自己吧。";
        }
        else if (weekChange > 100 && weekChange <= 500)
        {
            conclusionText.text = "你的表現<size=45>不錯</size>，正在上升。";
        }
        else if (weekChange > 500)
        {
            conclusionText.text = "你的表現<size=45>十分優秀</size>，請繼續加油";
        }
    }

    /// <summary>
    /// Mirror of GoWeek for the month series, with the button colors swapped.
    /// </summary>
    public void GoMonth()
    {
        weekBgImage.color = PublicColor.ProgressViewButtonBGOff;
        weekBgCircleImage.color = PublicColor.ProgressViewButtonBGOff;

        weekBtnImage.color = PublicColor.ProgressViewButtonColorOff;
        weekBtnCircleImage.color = PublicColor.ProgressViewButtonColorOff;

        weekText.color = PublicColor.ProgressViewButtonTextOff;

        monthBgImage.color = PublicColor.ProgressViewButtonBGOn;
        monthBgCircleImage.color = PublicColor.ProgressViewButtonBGOn;

        monthBtnImage.color = PublicColor.ProgressViewButtonColorOn;
        monthBtnCircleImage.color = PublicColor.ProgressViewButtonColorOn;

        monthText.color = PublicColor.White;

        topScore.text = monthTop;
        midScore.text = monthMid;
        lowScore.text = monthLow;

        monthGroup.SetActive(true);
        weekGroup.SetActive(false);

        SetGraph(monthPoints, monthActivePoints);

        for (int i = 0; i < monthDates.Length; i++)
        {
            // Month labels step back one week each, so label i is today minus 7*i days. Label 0 is
            // replaced by the today text.
            monthDates[i].text = today.Date.AddDays(-7 * i).ToString("dd/MM");
            if (i == 0)
            {
                monthDates[i].text = "今日";
                monthDates[i].color = scopeColor;
            }
        }

        // The same four bands as the week view, applied to monthChange.
        if (monthChange < -100)
        {
            conclusionText.text = "你的表現正在下跌，請多<size=45>關注</size>。";
        }
        else if (monthChange >= -100 && monthChange <= 100)
        {
            conclusionText.text = "你的表現保持<size=45>平穩</size>，試著突破自己吧。";
        }
        else if (monthChange > 100 && monthChange <= 500)
        {
            conclusionText.text = "你的表現<size=45>不錯</size>，正在上升。";
        }
        else if (monthChange > 500)
        {
            conclusionText.text = "你的表現<size=45>十分優秀</size>，請繼續加油";
        }
    }

    /// <summary>
    /// Raises the mask fill by the frame time each frame, so the reveal takes about one second. It
    /// then pins the fill at exactly 1 because the last step can overshoot.
    /// </summary>
    IEnumerator FillVisable()
    {
        maskPiece.fillAmount = 0;
        while (maskPiece.fillAmount < 1)
        {
            maskPiece.fillAmount += Time.deltaTime;
            yield return null;
        }
        maskPiece.fillAmount = 1f;
    }

    /// <summary>
    /// The parent LayoutGroup is turned off so that it does not override the anchored positions set
    /// here. The parameter titleText is the string, while this.titleText is the Text component.
    /// </summary>
    public void SetTitle(Color scopeColor, string titleText, Sprite Icon = null)
    {
        this.scopeColor = scopeColor;
        this.titleText.text = titleText;
        var layout = titleIcon.transform.parent.GetComponent<LayoutGroup>();
        layout.enabled = false;
        if (Icon != null)
        {
            titleIcon.sprite = Icon;
            titleIcon.gameObject.SetActive(true);

            // A 3-character title puts the icon at x -50 and the text at -25. Any other length
            // uses -85 and -65, and with no icon the text sits at -50.
            if (titleText.Length == 3)
            {
                // 「三文字」   圖案在前  2021.01.18
                titleIcon.rectTransform.anchoredPosition = new Vector2(-50, 0);
                this.titleText.rectTransform.anchoredPosition = new Vector2(-25, 0);
            }
            else
            {
                // 「兩文字」   圖案在後  2021.01.18
                titleIcon.rectTransform.anchoredPosition = new Vector2(-85, 0);
                this.titleText.rectTransform.anchoredPosition = new Vector2(-65, 0);
            }
        }
        else
        {
            titleIcon.gameObject.SetActive(false);
            this.titleText.rectTransform.anchoredPosition = new Vector2(-50, 0);
        }
    }

    /// <summary>
    /// Shows today's score and its day-over-day change. A change above 1 gets the up sprite and
    /// color. Below -1 it gets the down sprite and shows the absolute value (-7 shows 7). From -1
    /// to 1 it shows "--" centered with the arrow hidden.
    /// </summary>
    public void SetMVI(int Mvi, int MviChange, int inMonthChange, int in_weekChange)
    {
        if (MviChange > 1)
        {
            mvi.text = Mvi.ToString();
            mviChange.text = MviChange.ToString();
            mviChange.transform.localPosition = new Vector3(80f, 0f, 0f);
            changeImg.gameObject.SetActive(true);
            mviChange.color = PublicColor.TrangleUp;

            changeImg.sprite = changeUpImg;
            changeImg.color = PublicColor.TrangleUp;

        }
        else if (MviChange < -1)
        {
            mvi.text = Mvi.ToString();
            mviChange.text = Mathf.Abs(MviChange).ToString();

            mviChange.transform.localPosition = new Vector3(80f, 0f, 0f);
            changeImg.gameObject.SetActive(true);
            mviChange.color = PublicColor.StatPageTrangleDown;

            changeImg.sprite = changeDownImg;
            changeImg.color = PublicColor.StatPageTrangleDown;
        }
        else
        {
            mvi.text = Mvi.ToString();

            mviChange.text = "--";
            mviChange.transform.localPosition = new Vector3(0f, 0f, 0f);
            changeImg.gameObject.SetActive(false);
            mviChange.color = PublicColor.Gray;

            changeImg.sprite = changeNoImg;
            changeImg.color = PublicColor.Gray;
        }

        // The score text takes the scope color, so SetTitle must already have run for the current
        // scope.
        mvi.color = scopeColor;

        // Stored only for the conclusion text chosen later in GoWeek or GoMonth.
        monthChange = inMonthChange;
        weekChange = in_weekChange;
    }

    /// <summary>
    /// Stores both series and their axis labels, then redraws whichever group is active. A new
    /// scope therefore keeps the week or month view that was last shown.
    /// </summary>
    public void SetDatas(DateTime today,
        float[] _week_points, int[] _week_active_points,
        float[] Month_points, int[] Month_active_points,
        string MonthTop, string MonthMid, string MonthLow,
        string _weekTop, string _weekMid, string _weekLow)
    {
        this.today = today;

        weekPoints = _week_points;
        weekActivePoints = _week_active_points;

        monthPoints = Month_points;
        monthActivePoints = Month_active_points;

        monthTop = MonthTop;
        monthMid = MonthMid;
        monthLow = MonthLow;


        weekTop = _weekTop;
        weekMid = _weekMid;
        weekLow = _weekLow;

        if (monthGroup.activeSelf)
        {
            GoMonth();
        }
        else
        {
            GoWeek();
        }
    }

    /// <summary>
    /// Stops any running fill animation, draws both graphs from the normalized points, places the
    /// markers and restarts the fill. The coroutine is started and stopped by name because
    /// StopCoroutine(string) only stops coroutines started with the string overload.
    /// </summary>
    public void SetGraph(float[] points, int[] active_points)
    {
        StopCoroutine("FillVisable");

        graph.enabled = false;
        graph.scales = points;
        graph.color = scopeColor;
        graph.enabled = true;

        colorGraph.enabled = false;
        colorGraph.scales = points;
        colorGraph.color = new Color(scopeColor.r, scopeColor.g, scopeColor.b, 0.2f);
        colorGraph.enabled = true;

        // Markers are spaced evenly across the graph width. Eight week indices give a spacing of
        // width/7, and five month indices give width/4.
        float stride = graph.width / (active_points.Length - 1);
        for (int i = 0; i < pointPool.Length; i++)
        {
            if (i < active_points.Length)
            {
                pointPool[i].SetActive(true);
                // x runs from -width/2 to +width/2, and y maps a 0..1 value to
                // -height/2..+height/2, so a value of 0.5 sits at local y 0.
                pointPool[i].transform.localPosition =
                    new Vector3(i * stride - graph.width * 0.5f,
                    points[active_points[i]] * graph.height - graph.height * 0.5f, 0f);
                pointPool[i].GetComponent<Image>().color = scopeColor;
            }
            else
            {
                pointPool[i].SetActive(false);
            }
        }

        StartCoroutine("FillVisable");
    }
}


public class StatProgressView : MonoBehaviour
{
    public StatProgressSubview subview;
    public Button prolock;

    #region Private variables
    /// <summary>
    /// Callbacks supplied by Init. Each is null-checked before it is called, so clicks before Init
    /// do nothing beyond the redraw.
    /// </summary>
    private Action onClickLock;
    private Action onFilterPress;

    #endregion

    #region Private Serializable Fields
    public GameObject tabButtonPrefab;
    public Transform tabButtonParent;
    public Sprite[] icons;

    #endregion

    #region Private Fields
    private TabButton[] tabButtons;
    private StatPageDataGroupVO statPageDataGroupVO;
    private DateTime today;
    /// <summary>
    /// Index of the tab currently shown. A value of -1 matches no tab, so the next UIUpdate always
    /// runs.
    /// </summary>
    private int index = -1;

    #endregion
    private void Awake()
    {
        // Creates seven tabs, binds tab i to ScopeKey i and highlights tab 0. The tab index is
        // what a press later passes to UIUpdate.
        int tabNum = 7;
        tabButtons = new TabButton[tabNum];
        for (int i = 0; i < tabNum; i++)
        {
            GameObject go = Instantiate(tabButtonPrefab);
            go.transform.SetParent(tabButtonParent, false);
            tabButtons[i] = go.GetComponent<TabButton>();
            tabButtons[i].Init(i, (ScopeKey)i, OnFilterPress);
        }

        tabButtons[0].On();
        prolock.onClick.AddListener(OnClickLock);
    }

    public void Init(Action onClickLock, Action onFilterPress)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatProgressView::Init");

        this.onClickLock = onClickLock;
        this.onFilterPress = onFilterPress;
    }

    /// <summary>
    /// Hides the lock overlay and resets index to -1, so UIUpdate(0) rebuilds from the new data
    /// even if tab 0 was already showing.
    /// </summary>
    public void SetProgress(StatPageDataGroupVO statPageDataGroupVO, DateTime today)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatProgressView::SetProgress");

        this.today = today;
        this.statPageDataGroupVO = statPageDataGroupVO;
        prolock.gameObject.SetActive(false);
        index = -1;
        UIUpdate(0, today);
    }

    /// <summary>
    /// The external callback runs after the redraw call even when the pressed tab was already
    /// current and UIUpdate returned early.
    /// </summary>
    private void OnFilterPress(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatProgressView::OnFilterPress");

        UIUpdate(index, today);

        if (onFilterPress != null)
            onFilterPress();
    }

    private void OnClickLock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatProgressView::OnClickLock");

        if (onClickLock != null)
            onClickLock();
    }


    /// <summary>
    /// Returns at once if this tab is already shown. Otherwise it recolors the tabs, sets the
    /// title, builds both series, scales them and passes everything to the subview.
    /// </summary>
    private void UIUpdate(int filterIndex, DateTime today)
    {
        if (index == filterIndex)
            return;

        index = filterIndex;

        for (int i = 0; i < tabButtons.Length; i++)
        {
            if (i == index)
                tabButtons[i].On();
            else
                tabButtons[i].Off();
        }

        // The ScopeKey name is parsed into ScopeKeyShort to pick the color and icon slots, and
        // Enum.Parse throws ArgumentException if no member has that name. Tab 0 skips the parse
        // and uses color slot 6 with no icon.
        string scopeKeyShort = ((ScopeKey)index).ToString();
        if (index != 0)
        {
            ScopeKeyShort scope = (ScopeKeyShort)Enum.Parse(typeof(ScopeKeyShort), scopeKeyShort);
            subview.SetTitle(PublicColor.ScopeGameButton[(int)scope],
                                PublicString.ScopeKeyName[index], icons[(int)scope]);
        }
        else
        {
            subview.SetTitle(PublicColor.ScopeGameButton[6],
                                PublicString.ScopeKeyName[index]);
        }

        // Looked up by the ScopeKey name. A null record or a null record list leaves every point
        // at 0.
        ScopeBPIsRecord scopeBPIsRecord = statPageDataGroupVO.GetscopeBPIsRecordByName(scopeKeyShort);

        int bpiChange;
        int bpi_cur = 0;	// 今日MI
        // Index i holds the day today+(i-7), so the last element is today and the one before it is
        // yesterday.
        float[] weekPoints = new float[8];	// 本週(第八天為第一天的對照組）
        // Index i holds the day today+(i-28).
        float[] monthPoints = new float[29]; // 月（最後一天為第一天的對照組）

        #region 計算用變數
        int monthChangeLast = 0;    // 算月
        int mothChangeNow = 0;

        int weakChangeLast = 0;     // 算週
        int weakChangeNow = 0;

        // Starting the maximum at 500 keeps the scale top at 1000 or more (500/500+1 = 2 bands).
        // The minimum starts at int.MaxValue so that the first value replaces it.
        int scourBIM_MAX = 500;      // 週算的最大數據 最大分數是-1000~1000 500為一個級距
        int scourBIM_MIN = int.MaxValue;    // 週算的最小數據

        int monthScourBIM_MAX = 500;      // 月算的最大數據
        int monthScourBIM_MIN = int.MaxValue;    // 月算的最小數據
        int nearPoint = 0;
        #endregion

        #region 原始數據
        if (scopeBPIsRecord != null && scopeBPIsRecord.bpiRecords != null)
        {
            bpi_cur = scopeBPIsRecord.GetLastBPI(0);
            DateTime nowDate3 = today;

            // Fallback for days without a record. It starts from the record GetNearLastBPIRecord
            // returns for the window, or 0 if none, and each day's value then carries forward to
            // the next missing day.
            BPIRecord Hasbpi = scopeBPIsRecord.GetNearLastBPIRecord(weekPoints.Length, nowDate3);
            if (Hasbpi != null)
            {
                nearPoint = Mathf.FloorToInt(Hasbpi.bpi);
            }
            else
            {
                nearPoint = 0;
            }

            for (int i = 0; i < weekPoints.Length; i++)
            {
                // For example, i = 0 gives today minus 7 days and i = 7 gives today.
                DateTime delta = nowDate3.AddDays(i - weekPoints.Length + 1);
                BPIRecord record = scopeBPIsRecord.GetThatDayRecord(delta);
                if (record == null)
                {
                    weekPoints[i] = nearPoint;
                }
                else
                {
                    weekPoints[i] = Mathf.FloorToInt(record.bpi);
                }

                if (weekPoints[i] > scourBIM_MAX)
                {
                    scourBIM_MAX = (int)weekPoints[i];
                }
                if (weekPoints[i] < scourBIM_MIN)
                {
                    scourBIM_MIN = (int)weekPoints[i];
                }
                nearPoint = (int)weekPoints[i];
            }

            // The same gap filling for the 29-day window, starting from a fresh lookup over the
            // longer span.
            Hasbpi = scopeBPIsRecord.GetNearLastBPIRecord(monthPoints.Length, nowDate3);
            if (Hasbpi != null)
            {
                nearPoint = Mathf.FloorToInt(Hasbpi.bpi);
            }
            else
            {
                nearPoint = 0;
            }


            for (int i = 0; i < monthPoints.Length; i++)
            {
                DateTime delta = nowDate3.AddDays(i - monthPoints.Length + 1);
                BPIRecord record = scopeBPIsRecord.GetThatDayRecord(delta);
                if (record == null)
                {
                    monthPoints[i] = nearPoint;
                }
                else
                {
                    monthPoints[i] = Mathf.FloorToInt(record.bpi);
                }

                if (monthPoints[i] > monthScourBIM_MAX)
                {
                    monthScourBIM_MAX = (int)monthPoints[i];
                }
                if (monthPoints[i] < monthScourBIM_MIN)
                {
                    monthScourBIM_MIN = (int)monthPoints[i];
                }
                nearPoint = (int)monthPoints[i];
            }
        }
        else
        {
            // With no data the minimum is set to 0 instead of int.MaxValue, so the banding below
            // yields a scale of 0..1000.
            scourBIM_MIN = 0;
            monthScourBIM_MIN = 0;
        }
        #endregion

        #region 校正上下限區段
        // Bands of 500. A maximum of 1234 gives 1234/500+1 = 3, so the top is 1500, and a minimum
        // of 700 gives 700/500-1 = 0, so the bottom is 0. Integer division truncates toward zero,
        // so a minimum of -300 gives -1, which is clamped to 0. The top is capped at 16 bands,
        // which is 8000.
        int monthOutBimmax = monthScourBIM_MAX / 500 + 1;    //s500的級距  得到 MAX 要得到最大 + 500就會是灰線的頂端需要乘這＋1就是上限
        int monthOutBimmin = monthScourBIM_MIN / 500 - 1;    // 同上 int 是無條件捨取得到下端 - 1就是下限

        if (monthOutBimmin < 0)     // 月 最小數據
        {
            monthOutBimmin = 0;  // < 0 清0
        }
        if (monthOutBimmax > 16)    // 月 最大數據
        {
            monthOutBimmax = 16; // > 16 最大16
        }
        monthOutBimmax = monthOutBimmax * 500; // 還原 500的回傳格式
        monthOutBimmin = monthOutBimmin * 500; // 最大還原數據



        // The same banding, applied to the week series.
        int OutBimmax = scourBIM_MAX / 500 + 1;    // 週 最大數據
        int OutBimmin = scourBIM_MIN / 500 - 1;    // 週 最小數據

        if (OutBimmin < 0)
        {
            OutBimmin = 0;
        }
        if (OutBimmax > 16)
        {
            OutBimmax = 16;
        }
        OutBimmax = OutBimmax * 500;
        OutBimmin = OutBimmin * 500;
        #endregion

        // 今日表現 - 昨天表現
        bpiChange = (int)weekPoints[weekPoints.Length - 1] -
                     (int)weekPoints[weekPoints.Length - 2];

        // Maps each value into the band range. With bottom 0 and top 1500, a value of 750 becomes
        // 0.5. The change shown by SetMVI was taken before this step, so it stays in raw score
        // units.
        for (int i = 0; i < weekPoints.Length; i++)
        {
            weekPoints[i] -= OutBimmin;    //- 下限 = 方塊尺寸縮小
            weekPoints[i] /= OutBimmax - OutBimmin; // 比例尺調整
        }

        for (int i = 0; i < monthPoints.Length; i++)
        {
            monthPoints[i] -= monthOutBimmin;
            monthPoints[i] /= monthOutBimmax - monthOutBimmin;
        }

        // SetMVI stores the change values before SetDatas triggers GoWeek or GoMonth, which read
        // them for the conclusion text.
        subview.SetMVI(Mathf.FloorToInt(bpi_cur), Mathf.FloorToInt(bpiChange),
        mothChangeNow - monthChangeLast, weakChangeNow - weakChangeLast);

        // Week markers go on all 8 days, and month markers on days 0, 7, 14, 21 and 28, one per
        // week. Each axis gets the band top, midpoint and bottom as labels, for example 1500, 750
        // and 0.
        subview.SetDatas(today, weekPoints, new int[] { 0, 1, 2, 3, 4, 5, 6, 7 },
                            monthPoints, new int[] { 0, 7, 14, 21, 28 },
                            monthOutBimmax.ToString(), ((monthOutBimmax + monthOutBimmin) / 2).ToString(), monthOutBimmin.ToString(),
                            OutBimmax.ToString(), ((OutBimmax + OutBimmin) / 2).ToString(), OutBimmin.ToString());
    }

    /// <summary>
    /// Shows the lock overlay. The next SetProgress hides it again.
    /// </summary>
    public void LockPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatProgressView::LockPage");

        prolock.gameObject.SetActive(true);
    }

}
