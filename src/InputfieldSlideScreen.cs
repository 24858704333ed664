/*
 * Slides a target panel up while the input field on this object has focus, and puts the panel back
 * when focus goes. Init stores the panel and its resting anchored position; until Init is called,
 * LateUpdate returns at once. LateUpdate turns each change of focus into one call of
 * OnFocusedChange. That method measures the field on screen and, if it sits too low, starts a
 * half-second delayed move. It stops any pending move before each new move or reset, so only one
 * is ever queued.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputfieldSlideScreen : MonoBehaviour
{
    private Canvas canvas;
    private RectTransform targetRectTransform;
    private Vector2 startPos;

    private InputField inputField;
    private RectTransform rectTransform;
    private bool isVisible = false;
    private Coroutine coDelayMove;


    void Awake()
    {
        canvas = UIRoot.ScreenRoot.GetComponent<Canvas>();
        inputField = GetComponent<InputField>();
        // Hides the separate native text box that mobile keyboards show above themselves.
        inputField.shouldHideMobileInput = true;
        rectTransform = GetComponent<RectTransform>();
    }

    public void Init(RectTransform targetRectTransform)
    {
        this.targetRectTransform = targetRectTransform;
        // Each slide is an offset from this position and each reset returns to it, so Init must
        // run while the panel is at rest.
        startPos = targetRectTransform.anchoredPosition;
    }

    void LateUpdate()
    {
        if(targetRectTransform == null)
        {
            return;
        }

        if(!isVisible && inputField.isFocused)
        {
            isVisible = true;
            OnFocusedChange();
        }
        else if (isVisible && !inputField.isFocused)
        {
            isVisible = false;
            OnFocusedChange();
        }
    }

    void OnFocusedChange()
    {
        if(isVisible)
        {
            Vector3[] screenCorners = new Vector3[4] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
            Rect rectPos= rectTransform.GetScreenRect(canvas);

            float moveUI_Line = Screen.height / 1.5f;
            float moveUI_Percent = moveUI_Line / Screen.height * 100f;

            // Percentage of the screen below the field's bottom edge; GetScreenRect measures y
            // from the top, so y + height is that edge's distance from the top. moveUI_Percent is
            // always about 66.7. Example: on a 1920-pixel screen, a bottom edge 1600 pixels down
            // gives 16.7%, so percent is 50 and a 1000-unit-tall panel rises 500 units.
            float screenBottom = ((Screen.height - (rectPos.y + rectPos.height)) / Screen.height * 100);

            if (moveUI_Percent> screenBottom)
            {
                float percent = moveUI_Percent - screenBottom;
                float y = targetRectTransform.rect.height / 100 * percent;
                Vector2 pos = startPos;
                pos.y += y;

                FreeCoDelayMove();

                coDelayMove = StartCoroutine(DelayMove(pos));
            }
            else
            {
                FreeCoDelayMove();
                targetRectTransform.anchoredPosition = startPos;
            }
        }
        else
        {
            FreeCoDelayMove();
            targetRectTransform.anchoredPosition = startPos;
        }
    }

    void FreeCoDelayMove()
    {
        if(coDelayMove != null)
        {
            StopCoroutine(coDelayMove);
            coDelayMove = null;
        }
    }

    /// <summary>
    /// Applies the raised position after half a second of scaled time; if focus is lost first,
    /// FreeCoDelayMove stops it and the panel never moves.
    /// </summary>
    IEnumerator DelayMove(Vector2 pos)
    {
        yield return new WaitForSeconds(0.5f);
        targetRectTransform.anchoredPosition = pos;
    }
}
