using System.Collections;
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
    #endregion

    #region 初始化方法
    #endregion

    #region 實作方法
    #endregion
}
