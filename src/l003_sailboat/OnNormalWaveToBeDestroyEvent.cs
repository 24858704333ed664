/*
 * Serializable UnityEvent with no arguments, so listeners can be set in the Inspector.
 */
using UnityEngine;

namespace l003_sailboat {
	[System.Serializable]
	public class OnNormalWaveToBeDestroyEvent : UnityEngine.Events.UnityEvent
	{
	}
}
