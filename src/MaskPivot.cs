/// <summary>
/// Where a TextureMask rect is measured from.
/// </summary>
public enum MaskPivot
{
    Left_Bottom,
    Top
}
