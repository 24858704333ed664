/*
 * Declares two UnityEvent types carrying a bool and a PointerEventData; only OnExampleEvent is
 * serializable.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace f003_pietmondrianmansion
{
    [Serializable]
    public class OnExampleEvent : UnityEvent<bool, PointerEventData>
    { }

    public class OnButtonClickedEvent : UnityEvent<bool, PointerEventData>
    { }
}
