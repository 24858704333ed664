/*
 * Line movement: stop for inactive lines, otherwise down or up.
 */
namespace a013_dropcard
{
    public enum LineDirection
    {
        stop,
        down,
        up,
    }
}
