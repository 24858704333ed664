/*
 * Declares a serializable UnityEvent that carries the clicked GridView and its pointer data.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace v011_mostcolor {
	[Serializable]
	public class OnGridClickedEvent: UnityEvent<GridView, PointerEventData>  {
	}
}
