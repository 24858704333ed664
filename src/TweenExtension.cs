using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tweens of UI values over the given seconds. Each returns the DOTween tween, so OnComplete and
/// SetEase can be chained and Kill stops it.
/// </summary>
public static class TweenExtension
{
    public static Tweener DoFade(this CanvasGroup canvasGroup, float endValue, float duration)
    {
        return DOTween.To(() => canvasGroup.alpha, x => canvasGroup.alpha = x, endValue, duration);
    }

    public static Tweener DoFade(this Graphic graphic, float endValue, float duration)
    {
        return DOTween.To(() => graphic.color.a, x => graphic.SetAlpha(x), endValue, duration);
    }

    public static Tweener DoFillAmount(this Image image, float endValue, float duration)
    {
        return DOTween.To(() => image.fillAmount, x => image.fillAmount = x, endValue, duration);
    }

    /// <summary>
    /// Tweens the width (sizeDelta.x) only; the height stays.
    /// </summary>
    public static Tweener DoSizeX(this RectTransform rectTransform, float endValue, float duration)
    {
        return DOTween.To(() => rectTransform.sizeDelta.x, x => rectTransform.sizeDelta = new Vector2(x, rectTransform.sizeDelta.y), endValue, duration);
    }
}
