/*
 * Moves a UI image along y at a steady speed while fading it out, then hides it, resets it and
 * reports through onDisappear. Nothing moves until InitSettings has stored the settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class BGMove : MonoBehaviour
{
    public delegate void OnDisappear();

    private Image self;

    private float distance;
    private float duration;
    private float y_target_pos;

    private Vector2 target_pos;
    private Vector2 default_pos;

    private RectTransform rt;
    private bool setting_ready = false;
    public OnDisappear onDisappear;

    // Update is called once per frame
    void Update()
    {
        if (setting_ready) {
            float y = rt.anchoredPosition.y;
            // Speed is distance/duration per second, and alpha falls by 1/duration per second.
            // With distance 300 and duration 3 the image rises 100 units a second, and from alpha
            // 1 it reaches the 0.05 cutoff after about 2.85 seconds.
            y += distance / duration * Time.deltaTime;

            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, y);

            Color c = self.color;

            float a = c.a - (1f / duration) * Time.deltaTime;

            c.a = a;

            self.color = c;

            // On finishing, alpha is reset to 1 so the next reuse starts visible, and the callback
            // runs last, after the reset.
            if (self.color.a <= 0.05f) {
                gameObject.SetActive(false);

                rt.anchoredPosition = default_pos;
                setting_ready = false;
                a = 1f;
                c.a = a;
                self.color = c;

                onDisappear?.Invoke();
            }
        }
    }

    public void InitSettings(float _distance, float _duration, Vector2 _default_pos)
    {
        // Adds an Image when none exists, so self is set either way.
        if (gameObject.GetComponent<Image>() != null)
        {
            self = gameObject.GetComponent<Image>();
        }
        else
        {
            gameObject.AddComponent<Image>();
            self = gameObject.GetComponent<Image>();
        }

        rt = gameObject.GetComponent<RectTransform>();
        default_pos = _default_pos;

        distance = _distance;
        duration = _duration;

        y_target_pos = rt.anchoredPosition.y + distance;
        target_pos = new Vector2(rt.anchoredPosition.x, y_target_pos);

        setting_ready = true;
    }
}
