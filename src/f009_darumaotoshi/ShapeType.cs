namespace f009_darumaotoshi
{
    /// <summary>
    /// Three shapes, with values 0 to 2 in the order shown.
    /// </summary>
    public enum ShapeType
    {
        board,
        rhombus,
        arrow,
    }
}
