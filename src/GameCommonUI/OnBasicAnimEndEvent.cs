using UnityEngine.Events;

namespace GameCommonUI
{
    /// <summary>
    /// Raised when a view's animation ends.
    /// </summary>
    [System.Serializable]
    public class OnBasicAnimEndEvent : UnityEvent
    {
    }
}
