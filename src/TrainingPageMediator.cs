/*
 * Connects the training page view to PureMVC notifications. It loads the TrainingPage prefab,
 * turns three incoming notifications into view actions, and turns the view's click callbacks into
 * outgoing notifications. Other code drives the page through the public methods after the
 * overrides; each logs when mediator logging is on and then calls the view. The mediator holds no
 * state of its own: every call reaches the view through ViewComponent, so the view component must
 * be set before Init or any forwarding method runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using Facebook.Unity;

public class TrainingPageMediator : Mediator, IMediator
{
    /// <summary>
    /// `new` hides the inherited NAME, so the constructor registers this mediator under its own
    /// key, and removal by this name finds it.
    /// </summary>
    public new const string NAME = "TrainingPageMediator";
    public const string PREFAB_NAME = "TrainingPage";

    public TrainingPageMediator() : base(NAME)
    {
        // leave empty
    }

    /// <summary>
    /// Typed access to ViewComponent; the cast throws if the component is some other view type.
    /// </summary>
    private TrainingPageView TrainingPageView { get { return (TrainingPageView)ViewComponent; } }
    #region struct function
    public override void OnRegist()
    {
        base.OnRegist();
        // leave empty
    }
    /// <summary>
    /// The prefabName argument is ignored, so this mediator always loads TrainingPage.
    /// </summary>
    public override void CreateView(Transform root, string prefabName = null)
    {
        base.CreateView(root, PREFAB_NAME);
    }
    /// <summary>
    /// HandleNotification only receives the names listed here; a new case in the switch also needs
    /// its name added to this list.
    /// </summary>
    public override IList<string> ListNotificationInterests()
    {
        IList<string> notifications = new List<string>();
        notifications.Add(NotiConst.E_DeactiveAnimationFrontBlock);
        notifications.Add(NotiConst.E_ActiveAnimationFrontBlock);
        notifications.Add(NotiConst.E_ShowTrainingReport);
        return notifications;
    }
    /// <summary>
    /// Any name without a case falls through and does nothing.
    /// </summary>
    public override void HandleNotification(INotification notification)
    {
        switch (notification.Name)
        {
            case NotiConst.E_DeactiveAnimationFrontBlock:
                {
                    DeactiveAnimationFrontBlock();
                    break;
                }
            case NotiConst.E_ActiveAnimationFrontBlock:
                {
                    ActiveAnimationFrontBlock();
                    break;
                }
            case NotiConst.E_ShowTrainingReport:
                {
                    // The report notification does not open a report here; it only fades out the
                    // page's progress text.
                    OnShowTrainingReport();
                    break;
                }
        }
    }
    public override void OnRemove()
    {
        base.OnRemove();
    }
    private void RegisterCallback()
    {
        // leave empty
    }
    #endregion

    /// <summary>
    /// The view gets four private handlers, and its clicks come back through them; isOTMode is
    /// passed on unchanged.
    /// </summary>
    public void Init(bool isOTMode)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::Init");
        }
        TrainingPageView.Init(isOTMode, OnClickProgressButton, OnClickSubmitButton, OnClickNextScreen, OnClickMiniProgressBar);
    }
    public void SetTrainingProgressButtonVOs(TrainingProgressButtonVO[] trainingProgressButtonVOs)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::SetTrainingProgressButtonVOs");
        }
        TrainingPageView.SetTrainingProgressButtonVOs(trainingProgressButtonVOs);
    }
    public void SetProgress(float currentProgress, int uiProgress)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::SetProgress");
        }
        TrainingPageView.SetProgress(currentProgress, uiProgress);
    }
    public void ResetView()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::ResetView");
        }
        TrainingPageView.ResetView();
    }
    public void ShowProgressBar()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::ShowProgressBar");
        }
        TrainingPageView.ShowProgressBar();
    }
    public void ForceShowProgressBar()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::ForceShowProgressBar");
        }
        TrainingPageView.ForceShowProgressBar();
    }
    private void OnClickProgressButton(TrainingProgressButtonVO trainingProgressButtonVO)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::OnClickProgressButton");
        }

    }
    /// <summary>
    /// No payload is attached, so listeners must read the submission state from elsewhere.
    /// </summary>
    private void OnClickSubmitButton()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::OnClickSubmitButton");
        }
        SendNotification(NotiConst.E_OnClickSubmit);
    }
    /// <summary>
    /// The view decides when onComplete runs and what int it carries; the mediator passes the
    /// callback through without reading it.
    /// </summary>
    public void GenerateGame(Action<int> onComplete)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::GenerateGame");
        }
        TrainingPageView.GenerateGame(onComplete);
    }
    /// <summary>
    /// The progress bar is moved to the top right before the splash notification is sent. PureMVC
    /// delivers notifications synchronously, so anything that reacts to the splash sees the bar
    /// already repositioned.
    /// </summary>
    private void OnClickNextScreen()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::OnClickNextScreen");
        }
        ProgressBarToRightTop();
        SendNotification(NotiConst.E_ShowTrainingGameSplashPage);
    }
    /// <summary>
    /// A tap on the mini progress bar is reported as a request to close the game splash.
    /// </summary>
    private void OnClickMiniProgressBar()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::OnClickMiniProgressBar");
        }

        SendNotification(NotiConst.E_CloseGameSplash);
    }
    /// <summary>
    /// EnableSubmitButton makes the same view call as its first step.
    /// </summary>
    public void SetSubmitButtonText(float progress)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::SetSubmitButtonText");
        }
        TrainingPageView.SetSubmitButtonText(progress);
    }
    public void ProgressBarToRightTop()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::ProgressBarToRightTop");
        }
        TrainingPageView.ProgressBarToRightTop();
    }
    public void CloseMiniProgressBar()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::CloseMiniProgressBar");
        }
        TrainingPageView.CloseMiniProgressBar();
    }
    /// <summary>
    /// This calls the view's FromExitGameToTrainingPage, whose name differs from this method's.
    /// </summary>
    public void FromGameBackToTrainingPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::FromGameBackToTrainingPage");
        }
        TrainingPageView.FromExitGameToTrainingPage();
    }
    public void FromCompleteGameToTrainingPage(Action onComplete)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::FromCompleteGameToTrainingPage");
        }
        TrainingPageView.FromCompleteGameToTrainingPage(onComplete);
    }
    /// <summary>
    /// Both callbacks go straight to the view, which fixes their order and the int given to
    /// onComplete.
    /// </summary>
    public void FromCompleteGameAndNextTrainingToTrainingPage(Action onProgressBarShowed, Action<int> onComplete)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::FromCompleteGameAndNextTrainingToTrainingPage");
        }
        TrainingPageView.FromCompleteGameAndNextTrainingToTrainingPage(onProgressBarShowed, onComplete);
    }
    public void FromCompleteGameAndCompleteTrainingToTrainingPage(Action onComplete)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::FromCompleteGameAndCompleteTrainingToTrainingPage");
        }
        TrainingPageView.FromCompleteGameAndCompleteTrainingToTrainingPage(onComplete);
    }
    /// <summary>
    /// This is public, so callers can use it directly as well as through
    /// E_ActiveAnimationFrontBlock.
    /// </summary>
    public void ActiveAnimationFrontBlock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::ActiveAnimationFrontBlock");
        }
        TrainingPageView.ActiveAnimationFrontBlock();
    }
    public void DeactiveAnimationFrontBlock()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::DeactiveAnimationFrontBlock");
        }
        TrainingPageView.DeactiveAnimationFrontBlock();
    }
    public void OnShowTrainingReport()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::OnShowTrainingReport");
        }
        TrainingPageView.DoFadeOutProgressText();
    }

    /// <summary>
    /// The order matters: the label is set from currentProgress before the enable animation plays,
    /// so the animated button already shows the new text. The progress bar is shown last.
    /// </summary>
    public void EnableSubmitButton(float currentProgress)
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::EnableSubmitButton");
        }
        TrainingPageView.SetSubmitButtonText(currentProgress);
        TrainingPageView.PlayEnableSubmitButtonAnimation();
        TrainingPageView.ShowProgressBar();
    }
    /// <summary>
    /// Unlike OnClickNextScreen, this does not move the progress bar; only the view's transition
    /// runs.
    /// </summary>
    public void FromSplashGameToTrainingPage()
    {
        if (Debugger.IsShowLog(Debugger.LogType.Mediator))
        {
            Debugger.Log(Debugger.LogType.Mediator, "TrainingPageMediator::FromSplashGameToTrainingPage");
        }
        TrainingPageView.FromSplashGameToTrainingPage();
    }
}
