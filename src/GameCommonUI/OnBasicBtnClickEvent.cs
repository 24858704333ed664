using UnityEngine.Events;

namespace GameCommonUI
{
    /// <summary>
    /// Raised when a HUD button is clicked.
    /// </summary>
    [System.Serializable]
    public class OnBasicBtnClickEvent : UnityEvent
    {
    }
}
