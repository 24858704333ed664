/*
 * Sets each CanvasScaler's width/height match and each orthographic camera's size from the current
 * screen aspect ratio, including inactive objects found through Resources.FindObjectsOfTypeAll.
 */
using UnityEngine;

public class ScreenScaler : MonoBehaviour {

    public static void AutoScale() {
        float ratio = (float)Screen.width / Screen.height;

        float matchWidthOrHeight = 0;
        if (ratio < 1.7677778f)
        {
            matchWidthOrHeight = 0.589f;
        }
        else {
            // Grows with wider screens: a 2.0 ratio gives 2.0 / 1.7777778 * 0.589, about 0.663.
            matchWidthOrHeight = (ratio / 1.7777778f) * 0.589f;
        }
       
		UnityEngine.UI.CanvasScaler[] scalerArr =  Resources.FindObjectsOfTypeAll<UnityEngine.UI.CanvasScaler>();
        for (int i = 0; i < scalerArr.Length; ++i)
        {
            scalerArr[i].matchWidthOrHeight = matchWidthOrHeight;
        }

        float size = 7.68f;
        // Uses the same threshold as the match choice above.
        if (ratio >= 1.7677778f)
        {
            size = 6.83f;
        }

        Camera[] cameraArr = Resources.FindObjectsOfTypeAll<Camera>();
        for (int i = 0; i < cameraArr.Length; ++i) {
            Debug.Log("ScreenScaler cams: " + cameraArr[i].name);
            if (cameraArr[i].orthographic)
            {
                cameraArr[i].orthographicSize = size;
            }
        }
    }
}
