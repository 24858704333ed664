/// <summary>
/// Page numbers for DragPageInfo. Empty is no page (nothing is left); Home is the account page,
/// the last page of both layouts (PageActiveCommand clamps it to the last index).
/// </summary>
public static class UIPageType
{
    public const int Empty = -1;
    public const int Home = 4;
}
