/// <summary>
/// Holds the current and next page numbers as two plain integers.
/// </summary>
public class DragPageInfo
{
    public int currentPageNum;
    public int nextPageNum;
}
