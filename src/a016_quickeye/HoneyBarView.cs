/*
 * Shows a fill level through the bar's width and colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace a016_quickeye
{
    public class HoneyBarView : GameViewBase
    {
        public Image honeyBar;

        public void SetBarValue(float honey)
        {

            // honey is a fraction: 0.5 gives a width of 245 out of 490; below 0.4 the bar is red,
            // otherwise green.
            honeyBar.GetComponent<RectTransform>().sizeDelta = new Vector2(490 * honey, 20);
            honeyBar.color = honey < 0.4f ? new Color32(212, 56, 0, 255) : new Color32(99, 166, 0, 255);
        }

        public void Active(bool active)
        {
            gameObject.SetActive(active);
        }
    }
}
