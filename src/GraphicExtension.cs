using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// SetAlpha on an Image or Text: changes only the alpha of its colour.
/// </summary>
public static class GraphicExtension
{
    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }
}
