/*
 * Serializable UnityEvent whose listeners take no arguments.
 */
using UnityEngine;
using UnityEngine.Events;

namespace a003_conveyorbelt
{
    [System.Serializable]
    public class OnDisableLevelSelectEvent : UnityEvent
    {
    }
}
