using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace GameCommonUI
{
    /// <summary>
    /// Raised with the pointer data while a paged view is dragged.
    /// </summary>
    [System.Serializable]
    public class OnBasicDragEvent : UnityEvent<PointerEventData>
    {
    }
}
