using UnityEngine.Events;

namespace GameCommonUI
{
    /// <summary>
    /// Raised with the goal id of the tutorial row whose button was clicked.
    /// </summary>
    [System.Serializable]
    public class OnPlayTutorialGoalBtnClickEvent : UnityEvent<int>
    {
    }
}
