namespace GameCommonUI
{
    /// <summary>
    /// State of one goal row in the tutorial progress window.
    /// </summary>
    public enum TutorialGoalStateType
    {
        notOpened,
        notFinished,
        waitForFinishAnim,
        finished
    }
}
