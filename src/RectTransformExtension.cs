/*
 * Extension helpers for RectTransform. GetScreenRect measures a UI element in screen pixels with
 * the origin at the top-left corner, and Clear destroys all of its children.
 */
using UnityEngine;

public static class RectTransformExtension
{
    public static Rect GetScreenRect(this RectTransform rectTransform, Canvas canvas)
    {
        var corners = new Vector3[4];
        var screenCoords = new Vector3[2];
        //获取方形（图片）四个角的世界坐标
        rectTransform.GetWorldCorners(corners);
        //判断该canvas渲染模式是什么模式
        if (canvas != null && (canvas.renderMode == RenderMode.ScreenSpaceCamera || canvas.renderMode == RenderMode.WorldSpace))
        {
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that
            // order, so indices 1 and 3 are opposite corners. Overlay canvases, and a null canvas,
            // use a null camera instead.
            screenCoords[0] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[1]);
            screenCoords[1] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[3]);
        }
        else
        {
            screenCoords[0] = RectTransformUtility.WorldToScreenPoint(null, corners[1]);
            screenCoords[1] = RectTransformUtility.WorldToScreenPoint(null, corners[3]);
        }

        // Flipping y puts the origin on the top edge, so the top-left corner becomes the rect
        // position and the height comes out positive.
        screenCoords[0].y = Screen.height - screenCoords[0].y;
        screenCoords[1].y = Screen.height - screenCoords[1].y;
        return new Rect(screenCoords[0], screenCoords[1] - screenCoords[0]);
    }

    /// <summary>
    /// Destroys every child; like any Destroy, they go at the end of the frame.
    /// </summary>
    public static void Clear(this RectTransform rectTransform)
    {
        for (int i = rectTransform.childCount - 1; i >= 0; i--)
        {
            Object.Destroy(rectTransform.GetChild(i).gameObject);
        }
    }
}
