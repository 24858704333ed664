/*
 * Serializable UnityEvent types for begin, during and end of dragging a FishGroupView; the end
 * event also carries a RectTransform.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace e012_otherhalf {
	[Serializable]
	public class OnFishGroupBeginDragEvent : UnityEvent<PointerEventData, FishGroupView> {
	}
	
	[Serializable]
	public class OnFishGroupDragEvent : UnityEvent<PointerEventData, FishGroupView> {
	}
	
	[Serializable]
	public class OnFishGroupEndDragEvent : UnityEvent<PointerEventData, FishGroupView, RectTransform> {
	}
}
