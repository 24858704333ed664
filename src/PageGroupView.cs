/*
 * Wraps a ScrollStepManager page scroller, forwarding its value and page-change events to the
 * callbacks given to Init, and watches for a scheduled daily update. Each frame, and again when
 * the app regains focus or resumes, CheckDailyUpdate either starts the update once the scheduled
 * time is reached or fires onNoInputTrigger after 300 seconds without a held mouse button.
 * Starting sets isDailyUpdating, which blocks both checks until ResetIsDailyUpdating clears it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PageGroupView : BaseView
{
    public ScrollStepManager scrollStepManager;
    public RectTransform content
    {
        get
        {
            return scrollStepManager.content;
        }
    }

    public HorizontalLayoutGroup horizontalLayoutGroup;

    protected override void Awake()
    {
        scrollStepManager = GetComponent<ScrollStepManager>();
        // Page spacing is 23% of the default screen width, so a 1080-wide screen gives a spacing
        // of 248.4.
        float space = UIRoot.ScreenDeafult.rect.width * 0.23f;
        horizontalLayoutGroup.spacing = space;
    }

    private Action<float> onValueChange;
    private Action<DragPageInfo> onPageActive;
    private Action onNoInputTrigger;
    private Action onDailyUpdate;

    private float lastInputTime;
    private DateTime? nextDailyUpdateTime;
    private bool isDailyUpdating;

    private bool isPaused = false;

    protected override void Start()
    {
        base.Start();
        // Idle time is counted from the first frame, in seconds of Time.time.
        lastInputTime = Time.time;
    }

    protected override void Update()
    {
        base.Update();
        CheckDailyUpdate();
    }

    private void CheckDailyUpdate()
    {
        // Nothing is checked, idle time included, while an update is pending or no time is
        // scheduled.
        if (isDailyUpdating == false && nextDailyUpdateTime.HasValue)
        {
            // auto daliy update check
            if (TimeTool.TimeOneEarlyAndEqual(nextDailyUpdateTime.Value, TimeTool.CurrentTimeInTraining))
            {
                StartDailyUpdate();
            }
            else
            {
                // Only a held mouse button 0 counts as input here.
                if (Input.GetMouseButton(0))
                {
                    lastInputTime = Time.time;
                }
                //No input trigger check
                if (Time.time - lastInputTime > 300f)
                {
                    // Resetting the timer makes the trigger repeat every 300 idle seconds rather
                    // than every frame.
                    lastInputTime = Time.time;
                    if (onNoInputTrigger != null)
                    {
                        onNoInputTrigger();
                    }
                }
            }
        }
    }

    public void ResetIsDailyUpdating()
    {
        isDailyUpdating = false;
        // Also cancels a delay still running, so onDailyUpdate does not fire for that round.
        FreeCoDailyUpdateDelay();
    }

    private void StartDailyUpdate()
    {
        if (isDailyUpdating == false)
        {
            isDailyUpdating = true;
            coDailyUpdateDelay = StartCoroutine(DaliyUpdate());
        }
    }

    private Coroutine coDailyUpdateDelay;

    private void FreeCoDailyUpdateDelay()
    {
        if (coDailyUpdateDelay != null)
        {
            StopCoroutine(coDailyUpdateDelay);
            coDailyUpdateDelay = null;
        }
    }

    public void Init(int length, DateTime? nextDailyUpdateTime, Action<float> onValueChange, Action<DragPageInfo> onPageActive, Action onNoInputTrigger, Action onDailyUpdate)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "PageGroupView::Init");
        }
        this.onValueChange = onValueChange;
        this.onPageActive = onPageActive;
        this.onNoInputTrigger = onNoInputTrigger;
        this.onDailyUpdate = onDailyUpdate;
        // The schedule is set only here; nothing in this class advances it after an update.
        this.nextDailyUpdateTime = nextDailyUpdateTime;

        scrollStepManager.Init(length, OnValueChange, OnPageActive);
    }

    private IEnumerator DaliyUpdate()
    {
        // Waits a random 10 to 30 seconds before calling onDailyUpdate; isDailyUpdating stays true
        // afterwards.
        yield return new WaitForSeconds(UnityEngine.Random.Range(10f, 30f));
        if (onDailyUpdate != null)
        {
            onDailyUpdate();
        }
        coDailyUpdateDelay = null;
    }

    public void JumpPage(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "PageGroupView::JumpPage");
        }
        scrollStepManager.JumpPage(index);
    }

    public void ForceJumpPage(int index)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "PageGroupView::ForceJumpPage");
        }
        scrollStepManager.ForceJumpPage(index);
    }

    private void OnValueChange(float value)
    {
        if (onValueChange != null)
        {
            onValueChange(value);
        }
    }

    private void OnPageActive(int currentPageNum, int targetPageNumber)
    {
        if (onPageActive != null)
        {
            // Repackages the scroller's two page numbers as a DragPageInfo, the target becoming
            // nextPageNum.
            onPageActive(new DragPageInfo() { currentPageNum = currentPageNum, nextPageNum = targetPageNumber });
        }
    }

    public void EnableScrollRect()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "PageGroupView::EnableScrollRect");
        }
        scrollStepManager.EnableScrollRect();
    }

    public void DisableScrollRect()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "PageGroupView::DisableScrollRect");
        }
        scrollStepManager.DisableScrollRect();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Re-checks at once on regaining focus after losing it, rather than waiting for the next
        // Update; isPaused is shared with OnApplicationPause.
        if (isPaused == true && hasFocus == true)
        {
            CheckDailyUpdate();
        }
        isPaused = !hasFocus;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Same immediate re-check when resuming from a pause.
        if (isPaused == true && pauseStatus == false)
        {
            CheckDailyUpdate();
        }
        isPaused = pauseStatus;
    }

    public int GetCurrentPage()
    {
        return scrollStepManager.GetIndex();
    }
}
