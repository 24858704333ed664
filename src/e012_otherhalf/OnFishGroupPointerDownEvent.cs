/*
 * Serializable UnityEvent carrying a bool, the pressed FishGroupView and the pointer data.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace e012_otherhalf {
    [Serializable]
    public class OnFishGroupPointerDownEvent : UnityEvent<bool, FishGroupView, PointerEventData> {
    }
}
