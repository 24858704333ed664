/*
 * Fades a set of UI graphics in or out together. Each method sets every graphic's alpha to a start
 * value, then starts a CrossFadeAlpha toward the end value. The Yield variants then wait out the
 * fade time, so a coroutine can continue once the fade should be over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MaskableGraphicAttr : MonoBehaviour
{
    public MaskableGraphic[] graphics;

    [ContextMenu("fadein")]
    public void AllFadeIn(float fade_in_time = 0.33f)
    {
        for (int i = 0; i < graphics.Length; i++)
        {
            // Alpha starts at 0.01 rather than 0; the true argument runs the fade on unscaled
            // time, so it proceeds even when Time.timeScale is 0.
            graphics[i].canvasRenderer.SetAlpha(0.01f);
            graphics[i].CrossFadeAlpha(1f, fade_in_time, true);
        }
    }
    public IEnumerator YieldAllFadeIn(float fade_in_time = 0.33f)
    {
        for (int i = 0; i < graphics.Length; i++)
        {
            graphics[i].canvasRenderer.SetAlpha(0.01f);
            graphics[i].CrossFadeAlpha(1f, fade_in_time, true);
        }
        // WaitForSeconds counts scaled time, while the fade above runs on unscaled time.
        yield return new WaitForSeconds(fade_in_time);
    }
    [ContextMenu("fadeout")]
    public void AllFadeOut(float fade_out_time = 0.33f)
    {
        for (int i = 0; i < graphics.Length; i++)
        {
            graphics[i].canvasRenderer.SetAlpha(1f);
            graphics[i].CrossFadeAlpha(0.01f, fade_out_time, true);
        }
    }
    public IEnumerator YieldAllFadeOut(float fade_out_time = 0.33f)
    {
        for (int i = 0; i < graphics.Length; i++)
        {
            graphics[i].canvasRenderer.SetAlpha(1f);
            graphics[i].CrossFadeAlpha(0.01f, fade_out_time, true);
        }
        yield return new WaitForSeconds(fade_out_time);
    }
}
