namespace f009_darumaotoshi
{
    /// <summary>
    /// none comes after the three actions, which keep values 0 to 2.
    /// </summary>
    public enum CorrectAction
    {
        left,
        right,
        click,
        none,
    }
}
