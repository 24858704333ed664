namespace GameCommonUI
{
    /// <summary>
    /// Kind of target popup; GameTargetView writes its text for scoreTarget and difficultUp.
    /// </summary>
    public enum TargetPopUpType
    {
        scoreTarget,
        levelUpScoreTarget,
        difficultUp
    }
}
