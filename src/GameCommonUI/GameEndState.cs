namespace GameCommonUI
{
    /// <summary>
    /// Why a game ended; idleOvertime and none are saved as inactive records.
    /// </summary>
    public enum GameEndState
    {
        none,
        complete,
        idleOvertime
    }
}
