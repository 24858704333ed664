/*
 * Shows one ranking scope at a time as a colored title and an animated fill bar. Awake builds
 * seven tab buttons whose presses reach OnFilterPress, which redraws through UIUpdate and then
 * calls the owner's callback from Init. SetCompare stores the data group and redraws the first
 * tab. UIUpdate turns that scope's rank into a 0 to 1 score and passes it to SetTargetPoint, which
 * restarts the FillAnimation coroutine. LockPage shows the lock button, whose press is forwarded
 * to the owner, and SetCompare hides it again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StatCompareView : MonoBehaviour
{
    public Image titleIcon;
    public Image currentLine;
    public Image graphFill;
    public Image posMarkingImg;
    public Image posMarkingImg2;
    public GameObject posMarking;
    public Text titleText;
    public Text percentage;
    public Text userCurrent;
    Color scopeColor;
    Color scopeColorAlpha;
    int targetPercentage;

    public Button prolock;

    public MaskableGraphic[] yourTab;
    int index = -1;
    float fillTarget;

    public Sprite[] icons;

    public GameObject tabButtonPrefab;
    public Transform tabButtonParent;
    private TabButton[] tabButtons;

    StatPageDataGroupVO statPageDataGroupVO;

    Action onClickLock;
    Action onFilterPress;

    private void Awake()
    {
        // One tab per ScopeKey value from 0 to 6; tab i is set up with ScopeKey i and reports i
        // back to OnFilterPress.
        int tabButtonCount = 7;
        tabButtons = new TabButton[tabButtonCount];
        for (int i = 0; i < tabButtonCount; i++)
        {
            var genericButton = Instantiate(tabButtonPrefab);
            genericButton.transform.SetParent(tabButtonParent, false);
            tabButtons[i] = genericButton.GetComponent<TabButton>();

            tabButtons[i].Init(i, (PublicEnum.ScopeKey)i, OnFilterPress);
        }
        // Tab 0 starts highlighted, while index stays -1 until the first UIUpdate.
        tabButtons[0].On();

        prolock.onClick.AddListener(OnClickLock);
    }

    /// <summary>
    /// Either callback may be null; both call sites check before invoking.
    /// </summary>
    public void Init(Action onClickLock, Action onFilterPress)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatCompareView::Init", null);

        this.onClickLock = onClickLock;
        this.onFilterPress = onFilterPress;
    }

    void OnFilterPress(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatCompareView::OnFilterPress", null);

        UIUpdate(index);

        if (onFilterPress != null)
            onFilterPress();
    }

    void UIUpdate(int filterIndex)
    {
        // Skips the whole redraw when the selected tab has not changed.
        if (index == filterIndex)
            return;

        index = filterIndex;

        float _point = 0f;
        int _t = 0;
        int _max = 0;

        for (int i = 0; i < tabButtons.Length; i++)
        {
            if (i == index)
                tabButtons[i].On();
            else
                tabButtons[i].Off();
        }

        // The scope's enum name is the shared key. It is parsed into ScopeKeyShort for the color
        // and icon tables and used to look up the rank by name; Enum.Parse throws if ScopeKeyShort
        // has no member with that name.
        string _index_to_string = ((PublicEnum.ScopeKey)index).ToString();

        if (index != 0)
        {
            var scopeKeyShort = (PublicEnum.ScopeKeyShort)Enum.Parse(typeof(PublicEnum.ScopeKeyShort), _index_to_string);
            SetTitle(PublicColor.ScopeGameButton[(int)scopeKeyShort], PublicString.ScopeKeyName[(int)index], icons[(int)scopeKeyShort]);
        }
        else
        {
            // Tab 0 has no icon and takes the color at slot 6.
            SetTitle(PublicColor.ScopeGameButton[6], PublicString.ScopeKeyName[(int)index], null);
        }

        if (statPageDataGroupVO != null)
        {
            {
                ScopeRank _scope_rank = statPageDataGroupVO.GetScopeRankByName(_index_to_string);
                if (_scope_rank != null)
                {
                    _t = 0;
                    if (_scope_rank.target != null && _scope_rank.target.scope_bpi != null)
                    {
                        // Only the first scope_bpi entry's rank is read; a missing target leaves
                        // _t at 0.
                        _t = _scope_rank.target.scope_bpi[0].rank;
                    }
                    _max = _scope_rank.max_rank;
                    // Score is (max - t) / (max - 1), with the divisor kept at 1 when max is 1.
                    // For max 10, rank 1 gives 9/9 = 1, rank 4 gives 6/9 ≈ 0.67 and rank 10 gives
                    // 0. A missing rank gives 0, and Clamp01 keeps ranks outside 1..max inside the
                    // bar.
                    _point = Mathf.Clamp01(((_t > 0 ? (_max - 1f) - (_t - 1f) : 0f) / (_max - (_max > 1 ? 1 : 0))));
                }
            }
        }
        // Runs even without data, so the bar animates to the 1% floor that SetTargetPoint applies.
        SetTargetPoint(_point);
    }

    public void SetCompare(StatPageDataGroupVO statPageDataGroupVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatCompareView::SetCompare", null);

        prolock.gameObject.SetActive(false);
        this.statPageDataGroupVO = statPageDataGroupVO;
        // Resets to the overall tab; index is cleared first so the guard still draws the new data
        // when that tab is already shown.
        index = -1;
        // A stored null data group still redraws, showing the 1% floor.
        UIUpdate(0);
    }

    public void SetTitle(Color _scope_color, string _title_text, Sprite _icon = null)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatCompareView::SetTitle", null);

        scopeColor = _scope_color;
        scopeColorAlpha = scopeColor;
        // The bar fill uses the scope color at 40% alpha, while the line, percentage text and
        // markers use it opaque.
        scopeColorAlpha.a = 0.4f;

        graphFill.color = scopeColorAlpha;
        currentLine.color = scopeColor;
        percentage.color = scopeColor;
        titleText.text = _title_text;

        posMarkingImg.color = scopeColor;
        posMarkingImg2.color = scopeColor;

        // The parent layout group is turned off so it does not reposition the children that are
        // placed by hand below.
        LayoutGroup _parent = titleIcon.transform.parent.GetComponent<LayoutGroup>();
        _parent.enabled = false;
        if (_icon != null)
        {
            titleIcon.sprite = _icon;
            titleIcon.gameObject.SetActive(true);
            // A three-character title gets a tighter offset pair than titles of any other length.
            if (_title_text.Length == 3)
            {
                titleIcon.rectTransform.anchoredPosition = new Vector2(-50, 0);
                titleText.rectTransform.anchoredPosition = new Vector2(-25, 0);
            }
            else
            {
                titleIcon.rectTransform.anchoredPosition = new Vector2(-85, 0);
                titleText.rectTransform.anchoredPosition = new Vector2(-65, 0);
            }
        }
        else
        {
            titleIcon.gameObject.SetActive(false);
            titleText.rectTransform.anchoredPosition = new Vector2(-50, 0);
        }
    }

    public void SetTargetPoint(float _fill_target, string extra_comment = "")
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatCompareView::SetTargetPoint", null);

        // String-based StopCoroutine only stops coroutines started by name, which is why
        // StartCoroutine below uses the name too. Stopping first keeps a single animation driving
        // the bar.
        StopCoroutine("FillAnimation");
        fillTarget = _fill_target;
        // Limited to 0.01..0.99, so 0 displays 1% and 1 displays 99%; the bar never shows fully
        // empty or full.
        fillTarget = Mathf.Clamp(fillTarget, 0.01f, 0.99f);

        // The marker jumps back to the left end at x -420 before the animation moves it.
        posMarking.transform.localPosition = new Vector3(-420, 90, 0);
        percentage.text = Mathf.FloorToInt(fillTarget * 100) + "%" + extra_comment;
        targetPercentage = Mathf.FloorToInt(fillTarget * 100);

        StartCoroutine("FillAnimation");
    }

    System.Collections.IEnumerator FillAnimation()
    {
        // Fifty frames each add one fiftieth of the target; with target 0.6 each step is 0.012,
        // and frame 50 reaches 0.6.
        float temp_point_part = fillTarget * 0.02f;

        for (int i = 0; i < yourTab.Length; i++)
        {
            yourTab[i].canvasRenderer.SetAlpha(0);
        }
        userCurrent.text = "0%";

        for (int i = 1; i <= 50; i++)
        {
            graphFill.fillAmount = i * temp_point_part;
            userCurrent.text = Mathf.FloorToInt(i * temp_point_part * 100).ToString() + "%";
            currentLine.transform.localPosition = Vector3.up * graphFill.rectTransform.rect.size.y * i * temp_point_part;
            // The marker slides across a 725-unit span from -420, so target 0.6 ends at -420 + 435
            // = 15.
            posMarking.transform.localPosition = new Vector3(-420 + 725 * i * temp_point_part, 90, 0);

            for (int j = 0; j < yourTab.Length; j++)
            {
                // Tab graphics fade in over the same 50 frames and reach full alpha at frame 50.
                yourTab[j].canvasRenderer.SetAlpha(Mathf.Clamp01(0.02f * i));
            }

            yield return null;
        }

        // Final values are set exactly, and the text uses targetPercentage so it matches the
        // percentage label.
        graphFill.fillAmount = fillTarget;
        userCurrent.text = targetPercentage.ToString() + "%";
        currentLine.transform.localPosition = Vector3.up * graphFill.rectTransform.rect.size.y * fillTarget;
    }

    void OnClickLock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatCompareView::OnClickLock", null);

        if (onClickLock != null)
            onClickLock();
    }

    /// <summary>
    /// The lock button stays shown until the next SetCompare hides it.
    /// </summary>
    public void LockPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatCompareView::LockPage", null);

        prolock.gameObject.SetActive(true);
    }
}
