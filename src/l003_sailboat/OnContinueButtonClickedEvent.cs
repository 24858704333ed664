/*
 * Serializable UnityEvent carrying only pointer data, assignable in the Inspector.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace l003_sailboat {
	[System.Serializable]
	public class OnContinueButtonClickedEvent : UnityEngine.Events.UnityEvent <PointerEventData> 
	{
		public OnContinueButtonClickedEvent()
		{
		}
	}
}
