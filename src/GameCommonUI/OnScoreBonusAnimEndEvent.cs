using UnityEngine.Events;

namespace GameCommonUI
{
    /// <summary>
    /// Raised by a score bonus pop-up when its animation ends.
    /// </summary>
    [System.Serializable]
    public class OnScoreBonusAnimEndEvent : UnityEvent<ScoreBonusViewPrefab>
    {
    }
}
