/*
 * Serializable UnityEvent that passes a SwitchView with its PointerEventData.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace a003_conveyorbelt
{
    [System.Serializable]
    public class OnSwitchClickedEvent : UnityEvent<SwitchView, PointerEventData>
    {
    }
}
