/*
 * Declares the manager init interface, the serializable UnityEvent types the games use, and a
 * generic singleton base for game managers. Init loads named fields from the app's dictionary,
 * stores the engine as both target and current, fetches the CommonUI singleton and its
 * CanvasInputReceiver, and then binds the game canvas to the shared camera. The timer helpers
 * start and stop the scaled and unscaled timers together. The virtual hooks are empty for
 * subclasses to fill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public interface IGameGMInit
{
    /// <summary>
    /// datas is optional; null or empty leaves the fields unchanged.
    /// </summary>
    void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null);
}

[System.Serializable]
public class OnRecordReadyEvent : UnityEngine.Events.UnityEvent
{
}

[System.Serializable]
public class OnGameEndDataFromAppToGameEvent : UnityEngine.Events.UnityEvent<TrainingGameEndData>
{
}

/// <summary>
/// Carries the engine and a bool that OnEngineRestart receives as startFromStart2.
/// </summary>
[System.Serializable]
public class OnEngineRestartEvent : UnityEngine.Events.UnityEvent<GameController.GameEngine, bool>
{
}

[System.Serializable]
public class OnEngineExitEvent : UnityEngine.Events.UnityEvent
{
}

[System.Serializable]
public class OnEngineSwitchEvent : UnityEngine.Events.UnityEvent
{
}

[System.Serializable]
public class OnGameEndEvent : UnityEngine.Events.UnityEvent
{
}

[System.Serializable]
public class OnNextTrainingEvent : UnityEngine.Events.UnityEvent
{
}

[System.Serializable]
public class OnContinueTrainingEvent : UnityEngine.Events.UnityEvent
{
}

[System.Serializable]
public class OnTutorialProgressUpdateEvent : UnityEngine.Events.UnityEvent<List<int>>
{
}

/// <summary>
/// T is the subclass itself, so Awake can store this as a typed static instance; the last one to
/// wake wins.
/// </summary>
public class GameGMBase<T> : MonoBehaviour, IGameGMInit where T : GameGMBase<T>
{
    public static T instance { get; set; }

    public GameController.GameEngine targetGameEngine;

    public GameController.GameEngine currentGameEngine;

    public OnRecordReadyEvent onRecordReady;

    public OnEngineExitEvent onEngineExit;

    public OnEngineSwitchEvent onEngineSwitch;

    public OnGameEndEvent onGameEnd;

    protected bool startEngineByStart2;

    protected List<GameObject> backgrounds;

    [HideInInspector]
    public GameCommonUI.CommonUI commonUI;

    [HideInInspector]
    public CanvasInputReceiver uiCanvasInput;

    /// <summary>
    /// Like other fields, these can be filled by name from the datas given to Init.
    /// </summary>
    public int serverLevel;
    public string unlockFactor; 

    //---GameCanvas
    public Canvas gameCanvas;
    protected GameAudioSettings gameAudioSettings;
    //---Timer---
    [SerializeField]
    protected GameTimer gameTimer;

    [SerializeField]
    protected GameTimer gameTimerUnscaled;

    [HideInInspector]
    public IdleChecker idleChecker;

    private void Awake()
    {
        instance = (T)this;
    }

    /// <summary>
    /// The data is loaded first, so fields set by the app exist before the engine and UI are wired.
    /// CommonUI.instance must already exist, or the GetComponent call throws
    /// NullReferenceException. gameCanvas must be assigned before SetupGameCanvas runs.
    /// </summary>
    public virtual void Init(GameController.GameEngine gameEngine, Dictionary<string, object> datas = null)
    {
        Debug.Log("GameGMBase<T>.init");
        LoadInfoFromApp(datas);
        this.targetGameEngine = gameEngine;
        this.currentGameEngine = gameEngine;
        commonUI = GameCommonUI.CommonUI.instance;
        uiCanvasInput = commonUI.gameObject.GetComponent<CanvasInputReceiver>();
        SetupGameCanvas();
    }

    /// <summary>
    /// Uses the same name-matching and Convert.ChangeType rules as the data models' LoadDatas, and
    /// writes to the static instance.
    /// </summary>
    private void LoadInfoFromApp(Dictionary<string, object> datas = null)
    {
        if(datas != null && datas.Count>0)
        {
            foreach(KeyValuePair<string,object> element in datas)
            {
                if (element.Value != null)
                {
                    System.Reflection.FieldInfo fieldInfo = instance.GetType().GetField(element.Key, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public
| System.Reflection.BindingFlags.Instance);
                    if(fieldInfo!=null)
                        fieldInfo.SetValue(instance, System.Convert.ChangeType(element.Value, fieldInfo.FieldType));
                }
            }
        }
    }

    void Start()
    {
        startEngineByStart2 = false;
    }

    void Update()
    {
    }

    /// <summary>
    /// Only these two events are cleared; the other events keep their listeners.
    /// </summary>
    private void OnDestroy()
    {
        onRecordReady.RemoveAllListeners();
        onEngineExit.RemoveAllListeners();
    }

    #region 事件

    void PauseOn()
    {
    }

    void PauseOff()
    {

    }

    protected virtual void OnEngineRestart(GameController.GameEngine theEngine, bool startFromStart2)
    {
    }

    protected virtual void OnNextTraining()
    {
    }

    protected virtual void OnContinueTraining()
    {
    }

    protected virtual void TutorialToGame()
    {

    }

    protected virtual void OnRecordIsReady()
    {

    }

    protected virtual void OnTutorialProgressUpdate(List<int> tutorialProgress)
    {

    }

    protected virtual void OnGameEndDataFromAppToGame(TrainingGameEndData data)
    {

    }
    #endregion

    #region 協程
    protected virtual void GameStart()
    {

    }

    protected virtual IEnumerator GameEnd()
    {
        yield return new WaitForEndOfFrame();
    }

    protected virtual void GameExit()
    {

    }
    #endregion

    #region 功用函式

    /// <summary>
    /// The canvas renders through the shared persistent camera at plane distance 100. Without that
    /// camera it logs an error and leaves the canvas mode unchanged.
    /// </summary>
    void SetupGameCanvas()
    {
        if (CommonCamera.instance != null)
        {
            //UI遊戲相機模式 與 planeDistance
            gameCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            gameCanvas.worldCamera = CommonCamera.instance.camera;
            gameCanvas.planeDistance = 100;
        }
        else
        { Debug.LogError("Cannot Find Common Camera in Game Canvas Setup!"); }
    }

    #region Timer
    /// <summary>
    /// Either timer may be unassigned; a null timer is skipped.
    /// </summary>
    public void StartGameTimer()
    {
        if (gameTimer != null)
        {
            gameTimer.StartTimer();
        }

        if (gameTimerUnscaled != null)
        {
            gameTimerUnscaled.StartTimer();
        }   
    }

    public void StopGameTimer()
    {
        if (gameTimer != null)
        {
            gameTimer.StopTimer();
        }

        if (gameTimerUnscaled != null)
        {
            gameTimerUnscaled.StopTimer();
        }
    }

    /// <summary>
    /// Unlike start and stop, this has no null check, so an unassigned timer throws
    /// NullReferenceException.
    /// </summary>
    public float GetScaledGameTime()
    {
        return gameTimer.currentTime;
    }

    public float GetUnscaledGameTime()
    {
        return gameTimerUnscaled.currentTime;
    }
    #endregion




    #endregion
}
