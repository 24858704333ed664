/*
 * Plays the company logo sequence once Unity's splash screen has finished: the animator's play
 * trigger, a wait, the logo sound, another wait, then a fade of the canvas group before the
 * caller's onComplete runs. StartAnimation nests each step in the previous step's callback, so
 * every step starts only after the one before it ends.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

public class LogoView : BaseView
{
    public CanvasGroup canvasGroup;
    public Animator animator;

    public void PlayAnimation()
    {
        animator.SetTrigger("play");
    }

    public void DoFadeOut(Action onComplete)
    {
        canvasGroup.DoFade(0f, 0.33f).OnComplete(() => 
        {
            onComplete();
        });
    }

    public void StartAnimation(Action onComplete)
    {
        if (Debugger.IsShowLog(Debugger.LogType.View))
        {
            Debugger.Log(Debugger.LogType.View, "LogoView::StartAnimation");
        }
        WaitSplashScreen(() =>
        {
            PlayAnimation();
            Wait(WaitConst.Wait1500, () =>
            {
                SoundManager.instance.PlayInAppCompanyLogo();
                Wait(WaitConst.Wait1000, () =>
                {
                    DoFadeOut(() =>
                    {
                        onComplete();
                    });
                });
            });
        });
    }

    private void WaitSplashScreen(Action onComplete)
    {
        StartCoroutine(StartWaitSplashScreen(onComplete));
    }

    private IEnumerator StartWaitSplashScreen(Action onComplete)
    {
        // Skips one frame before polling SplashScreen.isFinished each frame, so onComplete never
        // runs in the same frame StartAnimation was called.
        yield return null;
        while (SplashScreen.isFinished == false)
        {
            yield return null;
        }
        if (onComplete != null)
        {
            onComplete();
        }
    }
}
