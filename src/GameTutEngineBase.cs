/*
 * A tutorial engine base built on GameEngineBase. It holds the goal and step numbers where
 * tutorial hints begin, the goal counts, events for switching engine and reporting tutorial
 * progress, and two IEnumerator slots for subclasses. Two virtual builders return window settings
 * for the skip and leave confirmations. Each builder fills a new TutorialWindowDataClass with
 * fixed texts and binds the caller's callbacks to the left and right buttons, and subclasses can
 * override either one to change the texts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class GameTutEngineBase : GameEngineBase
{
    //呼叫[安裝教學挑戰任務(教學關卡提示顯示版)]
    //用於表示要由哪一個大關卡開始進行提示說明(雖然已正式關卡中實作出提示窗功能，先不修改此項目)
    protected int tutGoalNum;

    //呼叫[安裝教學挑戰任務(教學關卡提示顯示版)]
    //用於表示要由哪一個小關卡開始進行提示說明
    protected int tutStepNum;

    //此遊戲在正式關卡會總共會有幾個Goal數
    protected int goalsCount;

    //遊戲中可用/顯示的『教學模式』大Goal數量
    protected int availableTutBigChapter;

    public OnEngineSwitchEvent onEngineSwitch;

    public OnTutorialProgressUpdateEvent onTutorialProgressUpdate;

    protected IEnumerator tutStepIEumerator;


    protected IEnumerator tutFinishTickIEnumerator;

    #region Unity函式
    // Use this for initialization
    protected override void Start()
    {
        base.Start();
    }
    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
    }
    #endregion

    #region 輔助函式
    /// <summary>
    /// 於教學關卡（教學關卡直接跳入正式關卡）／返回教學關卡（跳回[暫停選單畫面]）                                                  
    /// </summary>
    /// <returns>視窗設定.</returns>
    /// <param name="TutToGame">直接跳入正式關卡.</param>
    /// <param name="ResumeTutorial">返回教學關卡(跳回[暫停選單畫面]).</param>
    protected virtual TutorialWindowDataClass SkipWindowSetting(UnityAction TutToGame, UnityAction ResumeTutorial)
    {
        // The left button runs TutToGame and jumps straight into the game; the right button runs
        // ResumeTutorial. A new object is built on every call.
        TutorialWindowDataClass window = new TutorialWindowDataClass
        {
            subtitleTxt = "離開教學會影響你對遊戲玩法的理解，\n可能會減低你的成績。",
            progressTxt = "確定跳過教學直接開始遊戲嗎？",
            leftAction = TutToGame,
            leftString = "開始遊戲",
            rightAction = ResumeTutorial,
            rightString = "繼續教學",
        };

        return window;
    }

    /// <summary>
    /// 於教學關卡（教學關卡直接離開本次遊戲／返回教學關卡）離開教學關卡
    /// </summary>
    /// <returns>視窗設定.</returns>
    /// <param name="ExitEngine">離開目前教學遊戲(跳回APP首頁).</param>
    /// <param name="BackToPauseProgressWindow">返回教學關卡.</param>
    protected virtual TutorialWindowDataClass LeaveWindowSetting(UnityAction ExitEngine, UnityAction BackToPauseProgressWindow)
    {
        // The left button runs ExitEngine and the right button runs BackToPauseProgressWindow; the
        // subtitle is the same as in the skip window.
        TutorialWindowDataClass window = new TutorialWindowDataClass
        {
            subtitleTxt = "離開教學會影響你對遊戲玩法的理解，\n可能會減低你的成績。",
            progressTxt = "確定離開教學嗎？",
            leftAction = ExitEngine,
            leftString = "離開",
            rightAction = BackToPauseProgressWindow,
            rightString = "返回列表"
        };

        return window;
    }

    #endregion
}
