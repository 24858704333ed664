/*
 * Runs one fade tween on the assigned image at a time: starting a new fade, stopping or releasing
 * first kills any running tween, and Release also destroys the GameObject.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ImageFade : MonoBehaviour
{
    public Image image;

    Tween tweenFade;

    public void StartFade(float to, float duration)
    {
        FreeTweenFade();
        tweenFade = image.DoFade(to, duration);
    }

    public void Stop()
    {
        FreeTweenFade();
    }

    public void Release()
    {
        FreeTweenFade();
        Destroy(gameObject);
    }

    private void FreeTweenFade()
    {
        if (tweenFade != null)
        {
            tweenFade.Kill();
            tweenFade = null;
        }
    }
} 
