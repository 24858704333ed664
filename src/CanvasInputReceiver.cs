/*
 * Holds four UnityEvent fields for pointer-down, drag start, dragging and drag end on a UI object,
 * which the EventSystem reaches through the handler interfaces. Init creates the event objects,
 * and OnDestroy removes the listeners from each one that exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CanvasInputReceiver : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler{

    public OnCanvasPointerDownEvent onCanvasPointerDown;
    public OnCanvasBeginDragEvent onCanvasBeginDrag;
    public OnCanvasDraggingEvent onCanvasDragging;
    public OnCanvasEndDragEvent onCanvasEndDrag;

	/// <summary>
	/// Replaces any existing event objects, so listeners added before Init are dropped; call it
	/// before subscribing.
	/// </summary>
	public void Init()
    {
        onCanvasPointerDown = new OnCanvasPointerDownEvent();
        onCanvasBeginDrag = new OnCanvasBeginDragEvent();
        onCanvasDragging = new OnCanvasDraggingEvent();
        onCanvasEndDrag = new OnCanvasEndDragEvent();
    }

    /// <summary>
    /// A field is still null when Init has not run, so each field is checked before
    /// RemoveAllListeners.
    /// </summary>
    void OnDestroy()
    {
        if(onCanvasPointerDown != null)
        {
            onCanvasPointerDown.RemoveAllListeners();
        }

        if(onCanvasBeginDrag!=null)
        {
            onCanvasBeginDrag.RemoveAllListeners();
        }

        if(onCanvasDragging!=null)
        {
            onCanvasDragging.RemoveAllListeners();
        }

        if(onCanvasEndDrag!=null)
        {
            onCanvasEndDrag.RemoveAllListeners();
        }
    }

	public void OnPointerDown(PointerEventData data)
	{
	}

	public void OnBeginDrag(PointerEventData data)
	{
	}

	public void OnDrag(PointerEventData data)
	{
	}

	public void OnEndDrag(PointerEventData data)
	{
	}
}
