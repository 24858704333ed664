/*
 * Inspector-assignable event carrying the clicked ButtonView and its pointer data.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace l003_sailboat {
	[System.Serializable]
	public class OnButtonClickedEvent : UnityEngine.Events.UnityEvent <ButtonView,PointerEventData>
	{
		public OnButtonClickedEvent()
		{

		}
	}
}
