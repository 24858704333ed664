/*
 * Serializable UnityEvent with no arguments, so listeners can be set in the Inspector.
 */
using UnityEngine;
using PelraVio;

namespace l003_sailboat {
	[System.Serializable]
	public class  OnShipToBeDestroyEvent : UnityEngine.Events.UnityEvent
	{
	}
}
