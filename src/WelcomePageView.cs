/*
 * Shows a welcome panel with the player's name. Show plays a sound, waits, triggers the entry
 * animation and fades in; the close button fades out and then calls the onClose callback from
 * Init. Input stays disabled during each fade, so the close button cannot fire mid-transition.
 * Three particle systems are started and stopped together on request.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WelcomePageView : BaseView
{
    public CanvasGroup canvasGroup;
    public Animator animator;

    public Button btnClose;

    public Text txtName;

    public ParticleSystem particleSystem1;
    public ParticleSystem particleSystem2;
    public ParticleSystem particleSystem3;

    private Action onClose;

    protected override void Awake()
    {
        base.Awake();
        btnClose.onClick.AddListener(OnClickClose);
    }

    public void Init(string displayName, Action onClose)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "WelcomePageView::Init");
        }

        this.onClose = onClose;
        this.txtName.text = displayName;
    }

    public void Show()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "WelcomePageView::Show");
        }

        SoundManager.instance.PlayStartCompleteTraining();

        // Interaction returns only after the 0.75 s fade-in completes.
        canvasGroup.interactable = false;
        Wait(WaitConst.Wait0500, () =>
        {
            animator.SetTrigger("in");
            this.canvasGroup.DoFade(1, 0.75f).OnComplete(() =>
            {
                this.canvasGroup.interactable = true;
            });
        });
    }

    public void OnClickClose()
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "WelcomePageView::OnClickClose");
        }

        SoundManager.instance.PlayNormalButtonClick();

        // Blocks repeat clicks while fading; onClose runs only after the 0.5 s fade ends.
        canvasGroup.interactable = false;
        this.canvasGroup.DoFade(0, 0.5f).OnComplete(() =>
        {
            if (this.onClose != null)
            {
                this.onClose();
            }
        });
    }

    public void PlayParticle()
    {
        this.particleSystem1.Play();
        this.particleSystem2.Play();
        this.particleSystem3.Play();
    }

    public void ForceStopParticle()
    {
        this.particleSystem1.Stop();
        this.particleSystem2.Stop();
        this.particleSystem3.Stop();
    }
}
