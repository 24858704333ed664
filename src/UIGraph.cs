using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A line or filled graph inside a width by height area: point i of scales sits at an even step
/// along the width, at scales[i] (0 to 1) of the height. The views disable it, set scales and
/// enable it again so it is redrawn with the new data.
/// </summary>
public class UIGraph : MaskableGraphic
{
    public float[] scales;
    public float width;
    public float height;
    /// <summary>
    /// True fills the area under the line; false draws the line only.
    /// </summary>
    public bool fill;

    public void SetAlpha(float alpha)
    {
        Color c = color;
        c.a = alpha;
        color = c;
    }
}
