/*
 * A serializable UnityEvent that passes a bool and the pointer event data to its listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

namespace m017_embroidery
{
    [Serializable]
    public class OnButtonClickedEvent : UnityEvent<bool, UnityEngine.EventSystems.PointerEventData> { }
}
