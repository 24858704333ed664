/*
 * Plays an end-of-training animation that shows the experience gained, then waits for a screen tap
 * to play the exit animation and notify the caller. CallParticles and CallAddExp trigger the gem
 * particles, sounds and callbacks, and both do nothing in OT mode. Init both configures the view
 * and starts the entry animation, so it is the call that shows it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EndTrainingAnimationView : BaseView
{
    #region public
    public Animator animator = null;
    public Text txtTrainingAddExp = null;
    public Button btnScreen = null;
    public FlyParticle fp = null;
    #endregion

    #region field
    private Action onClickScreen;
    private Action onAnimationEnd;
    private Action onCallParticles;
    private Action onCallAddExp;
    /// <summary>
    /// When true, CallParticles and CallAddExp skip their effects and callbacks.
    /// </summary>
    private bool isOTMode;
    #endregion

    #region unity stuff
    protected override void Awake()
    {
        base.Awake();
        btnScreen.onClick.AddListener(OnClickScreen);
    }
    #endregion

    #region public method
    /// <summary>
    /// Callbacks are stored before In runs. The text is left empty for a percentage of 0 or less;
    /// for example, 15 shows the message with "15%" in colour.
    /// </summary>
    public void Init(bool isOTMode, int expPrecentage, Action onClickScreen, Action onAnimationEnd, Action onCallParticles, Action onCallAddExp)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EndTrainingAnimationView::Init");
        }
        this.isOTMode = isOTMode;
        this.onClickScreen = onClickScreen;
        this.onAnimationEnd = onAnimationEnd;
        this.onCallParticles = onCallParticles;
        this.onCallAddExp = onCallAddExp;

        if (expPrecentage <= 0)
        {
            txtTrainingAddExp.text = string.Empty;
        }
        else
        {
            txtTrainingAddExp.text = "你的熟練度已上升<color=#EFA35B>" + expPrecentage + "%</color>";
        }

        In();
    }

    public void In()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EndTrainingAnimationView::In");
        }
        animator.SetTrigger("in");

        SoundManager.instance.PlayStartCompleteTraining();
    }

    /// <summary>
    /// onAnimationEnd fires only after the Wait2500 delay that follows the "out" trigger, giving
    /// the exit animation time to play.
    /// </summary>
    void Out()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EndTrainingAnimationView::Out");
        }
        animator.SetTrigger("out");

        Wait(WaitConst.Wait2500, () => {
            if (onAnimationEnd != null)
            {
                onAnimationEnd();
            }
        });
    }
    #endregion
    
    #region event
    /// <summary>
    /// The screen button is disabled first, so repeated taps cannot trigger Out and onClickScreen
    /// more than once. onClickScreen runs right away, before onAnimationEnd.
    /// </summary>
    private void OnClickScreen()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EndTrainingAnimationView::OnClickScreen");
        }
        btnScreen.interactable = false;
        Out();
        SoundManager.instance.PlayNormalButtonClick();

        if (onClickScreen != null) onClickScreen();
    }

    /// <summary>
    /// Plays the particle and break sounds, schedules the fill-bar sound after Wait0500, and then
    /// notifies onCallParticles.
    /// </summary>
    public void CallParticles()
    {
        if (!isOTMode)
        {
            fp.PlayParticles();
            SoundManager.instance.PlayBreakGem();

            Wait(WaitConst.Wait0500, DelayAddGemToBarSound);

            if (onCallParticles != null) onCallParticles();
        }
    }

    private void DelayAddGemToBarSound()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EndTrainingAnimationView::DelayAddGemToBarSound");
        }
        PlayGemFillBar();
    }

    public void CallAddExp()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "EndTrainingAnimationView::CallAddExp");
        }
        if (!isOTMode)
        {
            if (onCallAddExp != null) onCallAddExp();
        }
    }
    #endregion

    #region 音效
    void PlayBreakGem()
    {
        SoundManager.instance.PlayBreakGem();
    }

    void PlayGemFillBar()
    {
        SoundManager.instance.PlayGemFillBar();
    }
    #endregion
}
