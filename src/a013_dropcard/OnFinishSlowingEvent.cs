/*
 * A named, serializable UnityEvent whose listeners take no arguments.
 */
using UnityEngine;
using UnityEngine.Events;

namespace a013_dropcard
{
    [System.Serializable]
    public class OnFinishSlowingEvent: UnityEvent
    {
    }
}
