/*
 * Serializable UnityEvent types that carry PointerEventData for canvas pointer-down, begin-drag,
 * dragging and end-drag, so listeners can be wired in the Inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[System.Serializable]
public class OnCanvasPointerDownEvent : UnityEngine.Events.UnityEvent<PointerEventData>
{

}

[System.Serializable]
public class OnCanvasBeginDragEvent : UnityEngine.Events.UnityEvent<PointerEventData>
{

}

[System.Serializable]
public class OnCanvasDraggingEvent : UnityEngine.Events.UnityEvent<PointerEventData>
{

}

[System.Serializable]
public class OnCanvasEndDragEvent : UnityEngine.Events.UnityEvent<PointerEventData>
{

}
