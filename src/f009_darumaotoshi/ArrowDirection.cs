namespace f009_darumaotoshi
{
    /// <summary>
    /// none comes after the four directions, which keep values 0 to 3.
    /// </summary>
    public enum ArrowDirection
    {
        up,
        left,
        down,
        right,
        none,
    }
}
