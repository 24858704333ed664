using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Content of a tutorial window. The progress and finish windows list one row per goal
/// (scrollStringArray and goalStates, flat over the chapters); the skip and leave windows use
/// only the texts and buttons. A null action leaves its button hidden.
/// </summary>
public class TutorialWindowDataClass
{
    public string subtitleTxt;
    public string progressTxt;

    public string leftString;
    public UnityAction leftAction;
    public string rightString;
    public UnityAction rightAction;

    public string[] scrollStringArray;
    public GameCommonUI.TutorialGoalStateType[] goalStates;
    public List<int> progressList;
    public int[] totalList;
    /// <summary>
    /// Where the goal rows go: the window's layoutGroupParent.
    /// </summary>
    public Transform place;
    public int bigChapterCount;
    public int currentGoal;
}
