/*
 * Turns pointer input into left and right page actions. A fast drag calls one of them once per
 * drag, and a release outside a drag calls one depending on the screen half it lands on.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
public class InitPageInputEvent : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerUpHandler, IPointerDownHandler
{
    public Action onRight;
    public Action onLeft;
    bool isDrag;

    public void Init(Action onRight, Action onLeft)
    {
        this.onRight = onRight;
        this.onLeft = onLeft;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDrag = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (isDrag)
        {
            // Example: a drag that moves 25 pixels left in one event gives delta.x below zero and
            // calls onRight; clearing isDrag stops further calls until the next drag begins.
            if (eventData.delta.magnitude > 20)
            {
                isDrag = false;
                if (eventData.delta.x <= 0)
                {
                    if (onRight != null)
                    {
                        onRight();
                    }
                }
                else
                {
                    if (onLeft != null)
                    {
                        onLeft();
                    }
                }
            }
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDrag = false;
    }

    /// <summary>
    /// Kept even though empty, because the event system sends pointer-up only to an object that
    /// handles pointer-down.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!isDrag)
        {
            // A tap right of the screen's horizontal middle calls onRight; a tap at or left of the
            // middle calls onLeft.
            if(eventData.position.x > Screen.width/2)
            {
                if (onRight != null)
                {
                    onRight();
                }
            }
            else
            {
                if (onLeft != null)
                {
                    onLeft();
                }
            }
        }
    }
}
