using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class OnEngineReadyEvent : UnityEngine.Events.UnityEvent
{
}
/// <summary>
/// Base for game engines. Subclasses override the virtual lifecycle hooks and coroutines; the
/// defaults do nothing.
/// </summary>
public class GameEngineBase : MonoBehaviour
{
    //if we want to show all engine read together then we should define this
    public OnEngineReadyEvent onEngineReady;

    public OnEngineRestartEvent onEngineRestart;

    public OnEngineExitEvent onEngineExit;

    #region Unity函式

    // Use this for initialization
    protected virtual void Start () {        
        
	}
	
	// Update is called once per frame
	protected virtual void Update () {
		
	}
    #endregion

    #region 事件函式

    protected virtual void OnPause()
    {

    }

    protected virtual void OnResume()
    {

    }

    protected virtual void OnRestart()
    {

    }

    protected virtual void OnExit()
    {

    }

    protected virtual void OnQuickRecap()
    {

    }

    protected virtual void OnTutToGame()
    {

    }
    #endregion

    #region 協程函式
    /// <summary>
    /// Init the game. [通常是遊戲一開始時 需要載入一些環境]
    /// </summary>
    protected virtual IEnumerator Init()
    {
        // Each default coroutine waits one end-of-frame so callers can always yield on it.
        yield return new WaitForEndOfFrame();
    }

    protected virtual IEnumerator GameStart()
    {
        yield return new WaitForEndOfFrame();
    }

    protected virtual IEnumerator GameEnd()
    {
        yield return new WaitForEndOfFrame();
    }

    protected virtual IEnumerator StageStart()
    {
        yield return new WaitForEndOfFrame();
    }

    protected virtual IEnumerator QuestionSetup()
    {
        yield return new WaitForEndOfFrame();
    }

    protected virtual IEnumerator QuestionStart()
    {
        yield return new WaitForEndOfFrame();
    }

    protected virtual IEnumerator StageEnd()
    {
        yield return new WaitForEndOfFrame();
    }

    protected virtual IEnumerator QuestionEnd()
    {
        yield return new WaitForEndOfFrame();
    }

    protected virtual IEnumerator CheckAnswer()
    {
        yield return new WaitForEndOfFrame();
    }
    #endregion

    #region 功用函式

    /// <summary>
    /// Limits the value to 0–1, so the game can pause or slow down but never speed up.
    /// </summary>
    protected void TimeScaleControl(float timeScale)
    {
        Time.timeScale = Mathf.Clamp(timeScale, 0f, 1f);
    }

    /// <summary>
    /// What a replay does next (ReplayStepDue).
    /// </summary>
    protected enum ReplayStep { Nothing, Input, Question, End }

    /// <summary>
    /// A replay's step at the game time: the next recorded input (its question's index in record order, -1 for none,
    /// and its time) once its question is ready and its time has come; else, unless that input waits on a question
    /// already started, the next question (the first not started) at its recorded start once the one before it is
    /// ready; else, with every question ready and no input left, the end.
    /// </summary>
    protected static ReplayStep ReplayStepDue(float time, int inputQuestion, float? inputTime, List<float> questionStartTimeList, List<bool> questionStartedList, List<bool> questionReadyList)
    {
        int next = questionStartedList.IndexOf(false);
        if (inputQuestion >= 0)
        {
            if (questionReadyList[inputQuestion] && time >= inputTime)
            {
                return ReplayStep.Input;
            }
            if (next < 0 || inputQuestion < next)
            {
                return ReplayStep.Nothing;
            }
        }
        if (next >= 0)
        {
            return time >= questionStartTimeList[next] && questionReadyList[next - 1] ? ReplayStep.Question : ReplayStep.Nothing;
        }
        return questionReadyList.All(ready => ready) ? ReplayStep.End : ReplayStep.Nothing;
    }
    #endregion

    #region 初始化方法
    #endregion

    #region 實作方法
    #endregion
}
