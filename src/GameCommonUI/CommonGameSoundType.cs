namespace GameCommonUI
{
    /// <summary>
    /// Sound effects shared by every game, played through CommonUI.PlaySFX.
    /// </summary>
    public enum CommonGameSoundType
    {
        correct,
        incorrect,
        selectDeselect,
        boom
    }
}
