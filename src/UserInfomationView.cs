/*
 * Shows a player's name, level, MVI figure, seven-day progress and an animated experience bar, in
 * either an OT-mode panel or a personal panel. Level and MVI numbers are drawn as pooled per-digit
 * images, and each digit's sprite comes from numberSprite by its value. SetExp only records
 * targets. Update then eases currentExp each frame, and when the target level is higher it fills
 * the bar to limitExp, calls Level to step up one level and loads that level's limit, repeating
 * until currentLevel meets targetLevel. Button clicks before Init do nothing, since the handlers
 * skip null callbacks.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UserInfomationView : BaseView
{
    public CanvasGroup canvasGroup;
    public Animator animator;
    public Canvas levelGroup;

    public Text userName;
    public Text expText;
    public Text txtOTMembeUserName;
    public Text txtOTStaffUserName;
    public Text txtOTMemberRefNo;

    public Sprite[] numberSprite;
    public List<GameObject> levelImage;
    public List<GameObject> mviImage;
    public HorizontalLayoutGroup levelParent;
    public HorizontalLayoutGroup mviParent;

    public Button rankingBtn;
    public Image bar;

    public SevenDayProgressIcon[] sevenDayProgressIcons;
    public GameObject progressIconPrefab;

    public GameObject mviNumberPrefab;

    public GameObject levelNumberPrefab;

    public GameObject presonalGroup;

    public GameObject otGroup;

    public Button btnChangeRefNo;


    /// <summary>
    /// SmoothDamp velocity shared by both branches of Update, so it carries over from one level
    /// step to the next.
    /// </summary>
    private float velocity;

    private Action onClickLeaderBoard;
    private Action onClickChangeRefNo;

    /// <summary>
    /// All progress fields start at -1, so the first SetExp treats any level of zero or more as
    /// higher than the current one.
    /// </summary>
    private int currentExp = -1;
    private int targetExp = -1;
    private int limitExp = -1;
    private int currentLevel = -1;
    private int targetLevel = -1;
    private int currentMvi = -1;
    private int finalLevelExp = -1;

    protected override void Awake()
    {
        base.Awake();
        // Wired once here; the handlers forward to callbacks that Init supplies later.
        rankingBtn.onClick.AddListener(OnClickLeaderBoard);
        btnChangeRefNo.onClick.AddListener(OnClickChangeRefNo);
    }

    public void Init(bool isOTMode, Action onClickLeaderBoard, Action onClickChangeRefNo)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UserInfomationView::Init");
        }

        this.onClickLeaderBoard = onClickLeaderBoard;
        this.onClickChangeRefNo = onClickChangeRefNo;

        // Exactly one of the two panels is visible, chosen by the mode.
        otGroup.SetActive(isOTMode);
        presonalGroup.SetActive(!isOTMode);
    }

    public void UpdateSevenDayProgress(SevenDayProgress sevenDayProgress, DateTime today)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UserInfomationView::UpdateSevenDayProgress");
        }

        DateTime startDate = sevenDayProgress.startDate;
        // Icon i gets progress[i] and the date startDate plus i days, so progress needs at least
        // as many entries as there are icons. With a start on the 3rd, icon 2 shows the 5th.
        for (int i = 0; i < sevenDayProgressIcons.Length; i++)
        {
            sevenDayProgressIcons[i].SetData(sevenDayProgress.progress[i], startDate.AddDays(i), today);
        }
    }

    public void SetAlpha(float alpha)
    {
        // Acts only on a full-to-empty or empty-to-full change. A zero request fades out only from
        // exactly 1, and any non-zero request (0.5 included) fades in to 1 only from exactly 0, so
        // calls made mid-fade are ignored. Input is blocked at the start of a fade-out but comes
        // back only when the fade-in completes.
        if (alpha == 0)
        {
            if (canvasGroup.alpha == 1)
            {
                canvasGroup.blocksRaycasts = false;
                canvasGroup.interactable = false;
                canvasGroup.DoFade(0, 0.2f);
            }
        }
        else if (canvasGroup.alpha == 0)
        {
            canvasGroup.DoFade(1, 0.2f).OnComplete(() =>
            {
                canvasGroup.blocksRaycasts = true;
                canvasGroup.interactable = true;
            });
        }
    }

    public void SetMVI(int mvi)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UserInfomationView::SetMVI");
        }

        // Each character of the decimal string picks a sprite by digit value for a slot image and
        // for that slot's first child. For 305 with two pooled slots, one slot is instantiated and
        // the slots show 3, 0, 5. Slots beyond the string's length are hidden, not destroyed.
        var mviString = mvi.ToString();
        if (this.currentMvi != mvi)
        {
            mviString = mviString ?? string.Empty;
            if (mviImage == null)
            {
                mviImage = new List<GameObject>();
            }
            // The pool only grows, so a later shorter number reuses the existing slots.
            var gapCount = mviString.Length - mviImage.Count;
            if (gapCount > 0)
            {
                for (var i = 0; i < gapCount; i++)
                {
                    GameObject obj = null;
                    obj = Instantiate(mviNumberPrefab);
                    mviImage.Add(obj);
                    obj.transform.SetParent(mviParent.transform, false);
                    // Local z is forced to 0 so the new digit lies flat in its layout parent.
                    obj.transform.localPosition = new Vector3(obj.transform.localPosition.x, obj.transform.localPosition.y, 0);
                }
            }

            for (var i = 0; i < mviImage.Count; ++i)
            {
                if (i < mviString.Length)
                {
                    var cache_number = 0;
                    // A character that is not a digit, such as the sign of a negative value,
                    // leaves its slot untouched.
                    if (int.TryParse(mviString.Substring(i, 1), out cache_number))
                    {
                        mviImage[i].GetComponent<Image>().sprite = numberSprite[cache_number];
                        mviImage[i].transform.GetChild(0).gameObject.GetComponent<Image>().sprite =
                            numberSprite[int.Parse(mviString.Substring(i, 1))];

                        mviImage[i].transform.localScale = Vector3.one;
                        mviImage[i].gameObject.SetActive(true);
                    }

                }
                else
                {
                    mviImage[i].SetActive(false);
                }
            }
        }
    }


    /// <summary>
    /// Redraws the level digits with the same pool-and-hide scheme as SetMVI and records the new
    /// level, returning early when the level is unchanged. The bar then restarts at zero
    /// experience; with skip it jumps straight to targetExp, so Update has nothing left to ease.
    /// </summary>
    void Level(int level, bool skip = false)
    {
        var levelString = level.ToString();
        if (this.currentLevel != level)
        {
            this.currentLevel = level;
            while (levelString.Length > levelImage.Count)
            {
                GameObject obj = Instantiate(levelNumberPrefab);
                levelImage.Add(obj);
                obj.transform.SetParent(levelParent.transform, false);
            }
            for (var i = 0; i < levelImage.Count; ++i)
            {
                if (i < levelString.Length)
                {
                    levelImage[i].GetComponent<Image>().sprite = numberSprite[int.Parse(levelString.Substring(i, 1))];
                    levelImage[i].transform.localScale = Vector3.one;
                    levelImage[i].gameObject.SetActive(true);
                }
                else
                {
                    levelImage[i].SetActive(false);
                }
            }
            this.currentExp = 0;
            if (skip)
            {
                this.currentExp = this.targetExp;
            }
        }
    }


    public void SetExp(int targetExp, int targetLevel, bool is_animated = true, bool skip = false)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UserInfomationView::SetExp");
        }

        // finalLevelExp keeps the requested experience while targetExp may be replaced below;
        // Update restores targetExp from it once the target level is reached.
        this.targetExp = this.finalLevelExp = targetExp;
        if (is_animated)
        {
            if (targetLevel > this.currentLevel)
            {
                this.targetLevel = targetLevel;
                // A rise of more than one level sets limitExp and targetExp to the target level's
                // limit; from level 3 toward 6 both become GetExpLimit(6). A rise of exactly one
                // keeps the current limitExp, so the current level fills first.
                if (this.targetLevel - this.currentLevel > 1)
                {
                    this.limitExp = this.targetExp = PlayerLevelCalculater.GetExpLimit(this.targetLevel);
                }
            }
            else
            {
                // At the same or a lower level, targetLevel is not changed here, so only the
                // current level's limit is refreshed and Update eases within it.
                this.limitExp = PlayerLevelCalculater.GetExpLimit(this.currentLevel);
            }
        }
        else
        {
            if (targetLevel > this.currentLevel)
            {
                // Without animation the level digits change at once. With skip the bar also lands
                // on targetExp; otherwise Update eases it up from zero.
                this.targetLevel = targetLevel;
                this.limitExp = PlayerLevelCalculater.GetExpLimit(this.targetLevel);
                Level(targetLevel, skip);
            }
            else
            {
                // At an unchanged level, Level returns early, so this only refreshes limitExp. The
                // step is skipped when the bar already shows the target.
                if (this.targetExp != currentExp)
                {
                    this.targetLevel = targetLevel;
                    this.limitExp = PlayerLevelCalculater.GetExpLimit(this.targetLevel);
                    Level(targetLevel, skip);
                }
            }
        }


    }

    protected override void Update()
    {
        // At the target level the bar eases toward finalLevelExp. The width maps 0..limitExp onto
        // 65..500, so 50 of 100 gives 0.5*435+65 = 282.5.
        if (currentLevel == targetLevel)
        {
            this.targetExp = this.finalLevelExp;
            this.currentExp = Mathf.RoundToInt(Mathf.SmoothDamp(currentExp, targetExp, ref velocity, 0.3f,
                10000));
            // Snapping within 10 points ends the ease rather than leaving a rounded value creeping
            // toward the target.
            if (Mathf.Abs(currentExp - targetExp) < 10)
            {
                currentExp = targetExp;
            }

            bar.rectTransform.sizeDelta = new Vector2((float)currentExp / (float)limitExp * 435 + 65, 47);
            expText.text = this.currentExp + "/" + this.limitExp;
        }
        else if (targetLevel > currentLevel)
        {
            // Fills toward the current limit and clamps any overshoot or near miss to limitExp.
            this.currentExp = Mathf.RoundToInt(Mathf.SmoothDamp(currentExp, limitExp, ref velocity, 0.3f,
                10000));
            if (Mathf.Abs(limitExp - currentExp) < 10 || currentExp > limitExp)
            {
                this.currentExp = limitExp;
            }

            this.expText.text = currentExp + "/" + limitExp;
            this.bar.rectTransform.sizeDelta = new Vector2((float)currentExp / (float)limitExp * 435 + 65, 47);

            // This is true exactly when the clamp above fired, so the bar shows a full limit for
            // one frame. It then restarts at zero, steps one level up and loads the new level's
            // limit.
            if (Mathf.Abs(limitExp - currentExp) < 10)
            {
                this.currentExp = 0;
                this.Level(currentLevel + 1);
                this.limitExp = PlayerLevelCalculater.GetExpLimit(currentLevel);
            }
        }
    }

    public void PlayAnimation()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UserInfomationView::PlayAnimation");
        }

        // Delays the entry trigger by WaitConst.Wait0500 through BaseView's Wait.
        Wait(WaitConst.Wait0500, () =>
        {
            animator.SetTrigger("in");
        });
    }


    public void UserInfoSetOverrideSorting(bool isOverride)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UserInfomationView::UserInfoSetOverrideSorting");
        }

        // Lets the level group's canvas use its own sorting order instead of inheriting its
        // parent's.
        levelGroup.overrideSorting = isOverride;
    }

    public void OnClickLeaderBoard()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UserInfomationView::OnClickLeaderBoard");
        }

        if (onClickLeaderBoard != null)
        {
            onClickLeaderBoard();
        }
    }

    public void OnClickChangeRefNo()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UserInfomationView::OnClickChangeRefNo");
        }

        if (onClickChangeRefNo != null)
        {
            onClickChangeRefNo();
        }
    }

    public void UpdateDisplayName(string displayName)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UserInfomationView::UpdateDisplayName");
        }

        // The same name fills both the personal and OT staff labels, so it shows whichever panel
        // Init selected.
        this.txtOTStaffUserName.text = this.userName.text = displayName;
    }

    public void UpdatOTMemberDisplayName(string displayName)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UserInfomationView::UpdatOTMemberDisplayName");
        }

        this.txtOTMembeUserName.text = displayName;
    }

    public void UpdateOTMemberRefNo(string refNo)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "UserInfomationView::UpdateOTMemberRefNo");
        }

        this.txtOTMemberRefNo.text = refNo;
    }
}
