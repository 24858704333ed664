/*
 * Serializable UnityEvent carrying a bool, the released FishGroupView and the pointer data.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace e012_otherhalf {
    [Serializable]
    public class OnFishGroupPointerUpEvent : UnityEvent<bool, FishGroupView, PointerEventData> {
    }
}
