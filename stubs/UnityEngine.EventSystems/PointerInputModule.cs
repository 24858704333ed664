// Stand-in for UnityEngine.EventSystems.PointerInputModule (Unity UI): the pointer handling of an input module.
namespace UnityEngine.EventSystems
{
    public abstract class PointerInputModule : BaseInputModule
    {
        // Sends the drag of a pointer to the object it drags: OnBeginDrag once, then OnDrag.
        protected virtual void ProcessDrag(PointerEventData pointerEvent)
        {
            if (pointerEvent.pointerDrag == null) return;
            var handlers = pointerEvent.pointerDrag.GetComponents<Component>();
            if (!pointerEvent.dragging)
            {
                foreach (var c in handlers) if (c is IBeginDragHandler h) h.OnBeginDrag(pointerEvent);
                pointerEvent.dragging = true;
            }
            foreach (var c in handlers) if (c is IDragHandler h) h.OnDrag(pointerEvent);
        }
    }
}
