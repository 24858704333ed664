using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Data for the result screen. score and targetScore are integer strings; the progress values are
/// fractions of the target and are read only in training.
/// </summary>
public class ResultMenuDataClass
{
    public GameController.GameEngine engineType;
    public string chineseName;
    public string nameSpace;

    public string score;
    public string targetScore;
    public int startLevel;
    public int endLevel;
    public bool isNewHighScore;

    public Color scopeColor;

    public string[] infoStatTitle;
    public string[] infoStatContent;

    public float startProgress;
    public float endProgress;

    public UnityAction btnLeftAction;
    public UnityAction btnRightAction;
    public bool btnLeftEnable = true;
    public bool btnRightEnable = true;
    /// <summary>
    /// Null keeps the label the left button has.
    /// </summary>
    public ResultMenuBtnTextType? btnLeftTextType;
}
