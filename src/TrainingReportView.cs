/*
 * Shows a training report popup with one overall tab plus one tab per scope in the record,
 * switching between a summary of all scopes and a graph for one scope. Init builds the filter
 * buttons from the record's scope list and selects tab 0. Each tab click goes through ChangeScope,
 * which derives values from the ScopeBPIsRecord entries and pushes them into the view through
 * SetOverall, SetTitle, SetMVI and SetGraph. scopeColor, scopeName and scopeIcon all read
 * currentScopeType, so ChangeScope must set it before calling the setters that use them. Going
 * back disables input, plays the closing animation and calls the supplied callback after a delay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class TrainingReportView : BaseView
{
    public CanvasGroup rootCanvasGroup;
    public Animator animator;
    public Button backButton;
    public GameObject overallView;
    public GameObject noneView;
    public GameObject changeView;
    public GameObject pointPrefab;
    public GameObject filterButtonPrefab;
    public Transform filterButtonParent;
    public Transform pointParent;
    public UIGraph graph;
    public UIGraph graphColored;
    /// <summary>
    /// Graph point markers. They are created on the first SetGraph call, sized to that call's
    /// points array, and reused on later calls.
    /// </summary>
    GameObject[] pointPool;
    public Text[] dateText;
    public Text conclusion;
    public Text overallComment;
    public TrainingResultScopeChange[] trainingResultScopeChanges;
    public Image titleIcon;
    public Image missTitleIcon;
    public Text titleText;
    public Text missTitleText;

    public Text topScore;
    public Text midScore;
    public Text lowScore;
    public Text currentText;
    public Image currentArrow;
    public Sprite[] scopeIcons;

    /// <summary>
    /// Indexes a shared color table by the enum's integer value. Until a scope tab is picked,
    /// currentScopeType holds the enum's zero value.
    /// </summary>
    Color scopeColor
    {
        get
        {
            return PublicColor.ScopeGameButton[(int)currentScopeType];
        }
    }
    string scopeName
    {
        get
        {
            return PublicString.ScopeTabName[(int)currentScopeType];
        }
    }
    Sprite scopeIcon
    {
        get
        {
            return scopeIcons[(int)currentScopeType];
        }
    }
    FilterButton[] filterButtons;
    Action onClickBack;
    PublicEnum.ScopeTabType currentScopeType;
    TrainingTargetBPIRecordVO trainingTargetBPIRecordVO;
    /// <summary>
    /// A value of -1 means no tab is selected yet, so the first ChangeScope call has no previous
    /// button to switch off.
    /// </summary>
    int currentIndex = -1;

    protected override void Awake()
    {
        base.Awake();
        backButton.onClick.AddListener(OnClickBack);
    }

    public void Init(TrainingTargetBPIRecordVO trainingTargetBPIRecordVO, Action onClickBack)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingReportView::Init");
        }
        this.onClickBack = onClickBack;

        this.trainingTargetBPIRecordVO = trainingTargetBPIRecordVO;

        // One slot for the overall tab plus one per scope type. For example, 3 scope types give 4
        // buttons: index 0 is overall and indexes 1 to 3 map to scopeType[0] to scopeType[2].
        filterButtons = new FilterButton[trainingTargetBPIRecordVO.scopeType.Length + 1];
        GameObject gameObject = Instantiate(filterButtonPrefab);
        gameObject.transform.SetParent(filterButtonParent, false);
        filterButtons[0] = gameObject.GetComponent<FilterButton>();
        filterButtons[0].Init(0, PublicEnum.ScopeTabType.Overall, OnClickTab);
        for (int i = 0; i < filterButtons.Length - 1; i++)
        {
            // Shifted by one because slot 0 holds the overall tab. This index is what OnClickTab
            // later passes back to ChangeScope.
            int n = i + 1;
            gameObject = Instantiate(filterButtonPrefab);
            gameObject.transform.SetParent(filterButtonParent, false);
            filterButtons[n] = gameObject.GetComponent<FilterButton>();
            filterButtons[n].Init(n, (PublicEnum.ScopeTabType)trainingTargetBPIRecordVO.scopeType[i], OnClickTab);
        }
        // Hides the right divider on the last button. The array always has at least the overall
        // button here.
        if (filterButtons.Length > 0)
        {
            filterButtons[filterButtons.Length - 1].goRightVerticalLine.SetActive(false);
        }
        ChangeScope(0);

        animator.SetTrigger("popOn");
    }

    public void SetOverall()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingReportView::SetOverall");
        }
        overallView.SetActive(true);
        noneView.SetActive(false);
        changeView.SetActive(false);
    }

    public void SetNotEnoughStat()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingReportView::SetNotEnoughStat");
        }
        overallView.SetActive(false);
        noneView.SetActive(true);
        changeView.SetActive(false);
    }

    public void SetChangeView()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingReportView::SetChangeView");
        }
        overallView.SetActive(false);
        noneView.SetActive(false);
        changeView.SetActive(true);
    }

    /// <summary>
    /// Switches to the none view and sets the title text. With an icon, the icon is tinted with the
    /// current scope color, and both positions depend on whether the text is exactly 3 characters
    /// long. Without an icon, the icon is hidden and only the text is placed.
    /// </summary>
    public void SetTitleNone(string _titleText, Sprite _icon = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingReportView::SetTitleNone");
        }
        SetNotEnoughStat();
        
        missTitleText.text = _titleText;
        
        if (_icon != null)
        {
            missTitleIcon.sprite = _icon;
            missTitleIcon.color = scopeColor;
            missTitleIcon.gameObject.SetActive(true);
            
            if (_titleText.Length == 3)
            {
                missTitleIcon.rectTransform.anchoredPosition = new Vector2(275, 0);
                missTitleText.rectTransform.anchoredPosition = new Vector2(425, 0);
            }
            else
            {
                missTitleIcon.rectTransform.anchoredPosition = new Vector2(250, 0);
                missTitleText.rectTransform.anchoredPosition = new Vector2(450, 0);
            }
        }
        else
        {
            missTitleIcon.gameObject.SetActive(false);
            missTitleText.rectTransform.anchoredPosition = new Vector2(350, 0);
        }
    }

    public void SetTitle()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingReportView::SetTitle");
        }
        // Reads scopeName, scopeIcon and scopeColor, so currentScopeType must already be set, as
        // ChangeScope does just before this call.
        SetChangeView();
        titleText.text = scopeName;
        titleIcon.sprite = scopeIcon;
        titleIcon.color = scopeColor;
        titleIcon.gameObject.SetActive(true);
        
        if (scopeName.Length == 3)
        {
            missTitleIcon.rectTransform.anchoredPosition = new Vector2(275, 0);
            missTitleText.rectTransform.anchoredPosition = new Vector2(425, 0);
        }
        else
        {
            missTitleIcon.rectTransform.anchoredPosition = new Vector2(250, 0);
            missTitleText.rectTransform.anchoredPosition = new Vector2(450, 0);
        }
    }

    /// <summary>
    /// Pairs the i-th scope change widget with scopeType[i], mviChange[i] and mviTotal[i]. All
    /// three arrays must be at least as long as trainingResultScopeChanges.
    /// </summary>
    public void SetOverall(string comment, int[] mviChange ,int[] mviTotal)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingReportView::SetOverall");
        }
        SetOverall();
        overallComment.text = comment;
        for (int i = 0; i < trainingResultScopeChanges.Length; i++)
        {
            trainingResultScopeChanges[i].Init(scopeIcons[(int)trainingTargetBPIRecordVO.scopeType[i]], trainingTargetBPIRecordVO.scopeType[i], mviChange[i], mviTotal[i]);
        }
    }

    /// <summary>
    /// The current value text and arrow color come from _mvi and scopeColor. The conclusion picks
    /// one of three fixed messages using strict thresholds of ±100: a change of 150 gives the first
    /// message, while exactly -100 falls through to the last.
    /// </summary>
    public void SetMVI(int _mvi, int _mvi_change)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingReportView::SetMVI");
        }
        if (_mvi_change > 1)
        {
            currentText.text = _mvi.ToString();
            currentArrow.color = scopeColor;
        }
        else if(_mvi_change < -1)
        {
            currentText.text = _mvi.ToString();
            currentArrow.color = scopeColor;
        }
        else
        {
            currentText.text = _mvi.ToString();
            currentArrow.color = scopeColor;
        }

        if(_mvi_change > 100)
        {
            conclusion.text = "你的表現在上升，請保持良好表現，突破自我極限。";
        }
        else if (_mvi_change < -100)
        {
            conclusion.text = "你的表現有下跌的走勢，看來你要多加一把勁！";
        }
        else
        {
            conclusion.text = "表現維持也是不易，要加油哦！";
        }
    }

    public void SetGraph(float[] points, int top, int low, DateTime startDate)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingReportView::SetGraph");
        }
        graph.enabled = false;
        graph.scales = points;
        graph.color = scopeColor;
        graph.enabled = true;

        graphColored.enabled = false;
        graphColored.scales = points;
        // The colored graph gets the same points at half alpha. Its color is not set here.
        graphColored.SetAlpha(0.5f);
        graphColored.enabled = true;

        topScore.text = top.ToString();
        // The middle label is an integer average. For example, top 2000 and low 500 give 1250.
        midScore.text = ((top + low) / 2).ToString();
        lowScore.text = low.ToString();
        
        // The pool is built only once, so later calls must not pass more points than the first
        // call did.
        if (pointPool == null)
        {
            pointPool = new GameObject[points.Length];
            for (int i = 0; i < pointPool.Length; i++)
            {
                GameObject gameObject = Instantiate(pointPrefab);
                gameObject.transform.SetParent(pointParent);
                gameObject.transform.localScale = Vector3.one;
                pointPool[i] = gameObject;
                pointPool[i].SetActive(true);
            }
        }

        // Spreads the points evenly across the full graph width. With 8 points, each step is width
        // / 7.
        float itemWidth = graph.width / (pointPool.Length - 1);
        for (int i = 0; i < points.Length; i++)
        {
            // x runs from -width/2 to +width/2, and y maps a normalized 0..1 value to
            // -height/2..+height/2, so positions are measured from the parent's center.
            pointPool[i].transform.localPosition = new Vector3(i * itemWidth - graph.width * 0.5f, points[i] * graph.height - graph.height * 0.5f, 0);
            // Slot 0 gets a fixed label, and slot i shows startDate minus i days as dd/MM.
            // dateText needs at least as many entries as points.
            if(i == 0)
            {
                dateText[i].text = "今日成績";
            }
            else
            {
                dateText[i].text = startDate.AddDays(-i).ToString("dd/MM");
            }

            pointPool[i].GetComponent<Image>().color = scopeColor;
        }

        // Moves the arrow only vertically, to the height of the last point. ChangeScope stores the
        // most recent day in that last slot.
        currentArrow.transform.localPosition = new Vector3(currentArrow.transform.localPosition.x, points[points.Length - 1] * graph.height - graph.height * 0.5f, 0);
    }

    void OnClickTab(int index)
    {
        // The sound call also locks input briefly before the scope switches.
        PlayNormalButtonSound();
        ChangeScope(index);
    }

    /// <summary>
    /// Button states change only when the index changes, but the content is always recomputed, so
    /// re-clicking the same tab refreshes the data.
    /// </summary>
    void ChangeScope(int index)
    {
        if (currentIndex != index)
        {
            if (currentIndex != -1)
            {
                filterButtons[currentIndex].Off();
            }
            filterButtons[index].On();
            currentIndex = index;
        }

        if (index == 0)
        {
            // The overall summary is filled only when scope records exist. Otherwise the views
            // keep their previous state.
            if (trainingTargetBPIRecordVO.scopeBPIsRecord != null)
            {
                int sum = 0;
                // Both arrays are sized by trainingProgresses while scopeBPIsRecord is read with
                // the same index, so it must be at least as long. Slots whose record is null stay
                // 0.
                int[] mviChange = new int[trainingTargetBPIRecordVO.trainingProgresses.Length];
                int[] mvi = new int[trainingTargetBPIRecordVO.trainingProgresses.Length];
                for (int i = 0; i < trainingTargetBPIRecordVO.trainingProgresses.Length; i++)
                {
                    if(trainingTargetBPIRecordVO.scopeBPIsRecord != null && trainingTargetBPIRecordVO.scopeBPIsRecord[i] != null)
                    {
                        mviChange[i] = Mathf.RoundToInt((float)trainingTargetBPIRecordVO.scopeBPIsRecord[i].GetLastDifferent());
                        // sum is a net vote. Each scope whose rounded change is above 50 adds one,
                        // and each below -50 subtracts one. For example, changes of 80, -60 and 10
                        // give 0 and the neutral comment.
                        if (mviChange[i] > 50)
                        {
                            sum++;
                        }
                        else if (mviChange[i] < -50)
                        {
                            sum--;
                        }
                        mvi[i] = Mathf.RoundToInt((float)trainingTargetBPIRecordVO.scopeBPIsRecord[i].GetLastBPI(0));
                    }
                }
                string comment;
                if (sum > 0)
                {
                    comment = "你的表現不錯，請保持良好表現。";
                }
                else if (sum < 0)
                {
                    comment = "你的表現不如理想，請多注意！";
                }
                else
                {
                    comment = "你的表現一般，再接再勵！";
                }

                SetOverall(comment, mviChange ,mvi);
            }
        }
        else
        {
            // Must come before SetTitle, because the scope name, icon and color properties read
            // this field.
            currentScopeType = filterButtons[index].scopeType;
            SetTitle();

            ScopeBPIsRecord scopeBPIsRecord = null;
            // Records are matched by comparing scopeName with the name of the ScopeKeyShort member
            // that has the same underlying value as the tab's scope type.
            string scope = ((PublicEnum.ScopeKeyShort)filterButtons[index].scopeType).ToString();
            for (int i = 0; i < trainingTargetBPIRecordVO.scopeBPIsRecord.Length; i++)
            {
                scopeBPIsRecord = trainingTargetBPIRecordVO.scopeBPIsRecord[i];
                if (scopeBPIsRecord != null && scopeBPIsRecord.scopeName == scope)
                {
                    SetMVI(Mathf.RoundToInt((float)scopeBPIsRecord.GetLastBPI(0)), Mathf.RoundToInt((float)scopeBPIsRecord.GetLastDifferent()));

                    // An eight-day window. Slot 7 is startDate and slot 0 is seven days earlier.
                    float[] points = new float[8];

                    // startDate is the record's latest day, or today's date when the record has
                    // none.
                    DateTime startDate = scopeBPIsRecord.GetLastDay(0) == null ? TimeTool.CurrentTime.Date : scopeBPIsRecord.GetLastDay(0).Value;
                    int count = 0;

                    int topScore = 500;
                    int lowScore = int.MaxValue;

                    // Walks back one day at a time, putting the day k days before startDate into
                    // slot 7-k. count advances only when the next stored day matches, so records
                    // are consumed in order and missing days stay 0. For example, records on
                    // startDate and startDate-2 fill slots 7 and 5, leaving slot 6 at 0.
                    int pointIndex = points.Length - 1;
                    for (int k = 0; k < points.Length; k++)
                    {
                        var nextDay = scopeBPIsRecord.GetLastDay(count);
                        if (nextDay != null && nextDay.Value == startDate.AddDays(-k))
                        {
                            points[pointIndex - k] = scopeBPIsRecord.GetLastBPI(count);
                            count++;
                        }
                        else
                        {
                            points[pointIndex - k] = 0;
                        }
                    }

                    float nearLastPointValue = 0f;
                    // Gives the value used to fill a gap in slot 0. It is 0 when no such record
                    // exists, and then leading gaps stay 0.
                    BPIRecord bPIRecord = scopeBPIsRecord.GetNearLastBPIRecord(points.Length, startDate);
                    if (bPIRecord != null)
                    {
                        nearLastPointValue = bPIRecord.bpi;
                    }
                    else
                    {
                        nearLastPointValue = 0;
                    }

                    // Carries values forward: a zero slot takes the previous slot's value, or the
                    // floored near-last value for slot 0. For example, [0, 1200, 0, 1300] with
                    // 1100.6 becomes [1100, 1200, 1200, 1300]. The same pass tracks the max and
                    // min. Starting topScore at 500 keeps the top bound at least 1000.
                    for (int j = 0; j < points.Length; j++)
                    {
                        if (nearLastPointValue != 0 && points[j] == 0)
                        {
                            points[j] = Mathf.FloorToInt(nearLastPointValue);
                        }
                        nearLastPointValue = points[j];

                        if (points[j] > topScore)
                        {
                            topScore = (int)points[j];
                        }
                        if (points[j] < lowScore)
                        {
                            lowScore = (int)points[j];
                        }
                    }

                    // topScore / 500 is integer division before the cast, so both bounds snap to
                    // 500-point steps with one step of margin. For example, a max of 1730 gives 4
                    // steps (2000) and a min of 1120 gives 1 step (500). top is capped at 16 steps
                    // and low is kept at 0 or above.
                    int top = Mathf.FloorToInt((float)(topScore / 500)) + 1;
                    int low = Mathf.FloorToInt((float)(lowScore / 500)) - 1;
                    if (low < 0)
                    {
                        low = 0;
                    }
                    if (top > 16)
                    {
                        top = 16;
                    }
                    top *= 500;
                    low *= 500;

                    // Normalizes each value to 0..1 within low..top. For example, 1250 in
                    // 500..2000 gives 0.5.
                    for (int j = 0; j < points.Length; j++)
                    {
                        points[j] = (points[j] - low) / (top - low);
                    }

                    SetGraph(points, top, low, startDate);
                    // Stops at the first matching record. If none match, only the title changes,
                    // and the MVI texts and graph keep their previous values.
                    break;
                }
            }
        }
    }

    void OnClickBack()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "TrainingReportView::OnClickBack");
        }
        // Input is disabled for the exit and is not re-enabled here. The callback runs after the
        // Wait0500 delay so the popOff animation can play first.
        rootCanvasGroup.interactable = false;
        animator.SetTrigger("popOff");
        PlayOtherButtonSound();
        Wait(WaitConst.Wait0500, () => onClickBack?.Invoke());
    }


    void PlayOtherButtonSound()
    {
        SoundManager.instance.PlayOtherButtonClick();
    }

    void PlayNormalButtonSound()
    {
        // Blocks the whole canvas until the Wait0783 delay ends, which keeps repeated tab clicks
        // from overlapping.
        rootCanvasGroup.interactable = false;
        SoundManager.instance.PlayNormalButtonClick();
        Wait(WaitConst.Wait0783, () => rootCanvasGroup.interactable = true);
    }
}
