namespace f009_darumaotoshi
{
    /// <summary>
    /// Only one mode, color, with the value 0.
    /// </summary>
    public enum MainQuestionMode
    {
        color,
    }
}
