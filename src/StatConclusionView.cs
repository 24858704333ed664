/*
 * Fills the summary panel: a brain-level pointer, an estimated age, and best and focus scope
 * texts. Each Set method stores a target, resets the visible value and hides its own lock button.
 * PointerAnimation and AgeAnimation are public coroutines that the caller starts afterwards to
 * animate toward those targets. LockPage shows all three lock buttons, and a press on any of them
 * goes to the callback from Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class StatConclusionView : MonoBehaviour
{
    public Transform brainLevelPointer;
    float startPoint = 0f;
    float endpoint = -160f;
    public Text brainLevelText;
    public Text guessAge;
    public Text bestScope;
    public Text focusScope;
    public Button prolockBrainLevel;
    public Button prolockAge;
    public Button prolockScopes;

    float targetPoint;
    float guessAgeTarget;

    /// <summary>
    /// Set brain level on bar from 0 to 1
    /// </summary>
    public void SetBrainLevel(float scale, string level_text)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatConclusionView::SetBrainLevel", null);

        prolockBrainLevel.gameObject.SetActive(false);
        targetPoint = scale;
        // The pointer is reset to 0 degrees and only turns once PointerAnimation runs.
        brainLevelPointer.localEulerAngles = Vector3.zero;
        brainLevelText.text = level_text;
    }

    /// <summary>
    /// Point animation routine
    /// </summary>
    public System.Collections.IEnumerator PointerAnimation()
    {
        // The pointer sweeps around z from 0 toward -160 degrees. Scale 0.5 gives steps of -1.6
        // per frame and ends at -80.
        float temp_point_part = (endpoint - startPoint) * targetPoint * 0.02f;

        for (int i = 1; i <= 50; i++)
        {
            brainLevelPointer.localEulerAngles = Vector3.forward * i * temp_point_part;
            yield return null;
        }

        // Sets the exact final angle after the 50 frames.
        brainLevelPointer.localEulerAngles = Vector3.forward * (endpoint - startPoint) * targetPoint;
    }

    public void SetAge(float age)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatConclusionView::SetAge", null);

        prolockAge.gameObject.SetActive(false);
        guessAgeTarget = age;
        // The text starts at 0 and counts up when AgeAnimation runs.
        guessAge.text = "0";
    }
    public void SetAge(string age)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatConclusionView::SetAge", null);

        prolockAge.gameObject.SetActive(false);
        // -1 marks that there is no number to count; AgeAnimation shows -- in that case.
        guessAgeTarget = -1;
        guessAge.text = age;
    }

    public System.Collections.IEnumerator AgeAnimation()
    {
        // Any target of 0 or above is counted up; a negative target takes the -- branch.
        if (guessAgeTarget >= 0)
        {
            // Over 100 frames each step adds one hundredth; age 42 shows floor(i * 0.42) and
            // reaches 42 at frame 100.
            float temp_age = guessAgeTarget * 0.01f;

            for (int i = 1; i <= 100; i++)
            {
                guessAge.text = Mathf.FloorToInt(i * temp_age).ToString();
                yield return null;
            }
            guessAge.text = Mathf.FloorToInt(guessAgeTarget).ToString();
        }
        else
        {
            guessAge.text = "--";
        }
    }

    public void SetScopes(string best_text, string focus_text, string[] rank_text)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatConclusionView::SetScopes", null);

        prolockScopes.gameObject.SetActive(false);
        // Texts are set before the parents are toggled, so the rebuilt layouts measure the new
        // strings.
        bestScope.text = best_text;
        focusScope.text = focus_text;

        bestScope.transform.parent.gameObject.SetActive(false);//LayoutGroup宣告前先關掉
        bestScope.transform.parent.gameObject.SetActive(true);
        focusScope.transform.parent.gameObject.SetActive(false);//LayoutGroup宣告前先關掉
        focusScope.transform.parent.gameObject.SetActive(true);
    }

    Action onClickLock;
    /// <summary>
    /// The callback may be null; OnClickLock checks before calling it.
    /// </summary>
    public void Init(Action onClickLock)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatConclusionView::Init", null);

        this.onClickLock = onClickLock;
    }

    /// <summary>
    /// All three lock buttons share one handler, so the callback cannot tell which was pressed.
    /// </summary>
    void Awake()
    {
        prolockBrainLevel.onClick.AddListener(OnClickLock);
        prolockAge.onClick.AddListener(OnClickLock);
        prolockScopes.onClick.AddListener(OnClickLock);
    }

    void OnClickLock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatConclusionView::OnClickLock", null);

        if (onClickLock != null)
            onClickLock();
    }

    /// <summary>
    /// Each lock stays shown until its own Set method hides it again.
    /// </summary>
    public void LockPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
            Debugger.Log(Debugger.LogType.View, "StatConclusionView::LockPage", null);

        prolockBrainLevel.gameObject.SetActive(true);
        prolockAge.gameObject.SetActive(true);
        prolockScopes.gameObject.SetActive(true);
    }
}
