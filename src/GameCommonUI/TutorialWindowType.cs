namespace GameCommonUI
{
    /// <summary>
    /// Which tutorial window a pause opens: the progress list (pause button) or the skip popup
    /// (skip button).
    /// </summary>
    public enum TutorialWindowType
    {
        progressWindow,
        skipWindow
    }
}
