using System;
using UnityEngine;

/// <summary>
/// Watches for a player who stops touching the screen. After idleTimeToPopup seconds of game time
/// without a touch it calls the popup callback; if the popup is not answered within
/// popupTimeToFinish seconds it calls the forced-finish callback and stops.
/// </summary>
public class IdleChecker : MonoBehaviour
{
    [SerializeField] float idleTimeToPopup = 60f;
    [SerializeField] float popupTimeToFinish = 15f;

    GameTimer timer;
    Action onForcedFinish;
    Action onCallPopup;

    bool checking;
    bool popupShown;
    float lastActiveTime;

    /// <summary>
    /// The checker measures time on this timer, so it stops counting while the game timer does.
    /// </summary>
    public void InitTimer(GameTimer gameTimer)
    {
        timer = gameTimer;
    }

    public void RegisterEvent(Action forcedFinish, Action callPopup)
    {
        onForcedFinish = forcedFinish;
        onCallPopup = callPopup;
    }

    /// <summary>
    /// Starts (or restarts) counting idle time from now.
    /// </summary>
    public void StartChecker()
    {
        checking = true;
        popupShown = false;
        lastActiveTime = timer.currentTime;
    }

    public void StopChecker()
    {
        checking = false;
        popupShown = false;
    }

    /// <summary>
    /// The player agreed to end the game from the popup.
    /// </summary>
    public void PopUpConfirm()
    {
        StopChecker();
    }

    /// <summary>
    /// The player chose to go on: the popup is closed and idle time counts again from now.
    /// </summary>
    public void PopUpCancel()
    {
        popupShown = false;
        lastActiveTime = timer.currentTime;
    }

    void Update()
    {
        if (!checking)
        {
            return;
        }

        if (!popupShown)
        {
            if (Input.GetMouseButtonDown(0))
            {
                lastActiveTime = timer.currentTime;
            }
            else if (timer.currentTime - lastActiveTime >= idleTimeToPopup)
            {
                popupShown = true;
                lastActiveTime = timer.currentTime;
                if (onCallPopup != null)
                {
                    onCallPopup();
                }
            }
        }
        else if (timer.currentTime - lastActiveTime >= popupTimeToFinish)
        {
            StopChecker();
            if (onForcedFinish != null)
            {
                onForcedFinish();
            }
        }
    }
}
