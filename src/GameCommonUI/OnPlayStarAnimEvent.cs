using UnityEngine.Events;

namespace GameCommonUI
{
    /// <summary>
    /// Raised with the index of the result star that starts to show.
    /// </summary>
    [System.Serializable]
    public class OnPlayStarAnimEvent : UnityEvent<int>
    {
    }
}
