/*
 * Draws a timer bar whose width is a ratio of the base image's width, which Init reads once: a
 * ratio of 0.25 on a 400-wide base gives a width of 100. The bar's height is kept.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestionTimerView : MonoBehaviour
{
    [SerializeField] Image timerBar;
    [SerializeField] Image timerBarBase;
    RectTransform timer_bar_rect;

    float max_width;

    public void Init()
    {
        timer_bar_rect = timerBar.GetComponent<RectTransform>();
        max_width = timerBarBase.GetComponent<RectTransform>().sizeDelta.x;
    }

    public void UpdateBarView(float ratio)
    {
        Vector2 size = new Vector2(ratio * max_width, timer_bar_rect.sizeDelta.y);
        timer_bar_rect.sizeDelta = size;
    }

}
