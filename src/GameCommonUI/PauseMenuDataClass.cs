using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Data for the pause menu and the quick recap. SetupCommonUI takes the recap part (prefabs,
/// strings, recap actions); ShowPauseMenu takes the menu part (name, scope, level, actions).
/// </summary>
public class PauseMenuDataClass
{
    public string chineseName;
    public string scope;
    public int currentLevel;

    public GameObject[] quickRecapPrefab;
    public string[] quickRecapString;

    /// <summary>
    /// Label of the exit button; null keeps the label it has.
    /// </summary>
    public string exitString;

    public UnityAction pageInEndAction;
    public UnityAction resumeAction;
    /// <summary>
    /// Null hides the restart button.
    /// </summary>
    public UnityAction restartAction;
    public UnityAction exitAction;
    public UnityAction quickRecapAction;

    public UnityAction recapToMenuAction;
    public UnityAction recapToGameAction;
}
