/*
 * Six numbered pattern kinds, then NONE as the seventh value, 6.
 */
namespace v009_cantseeme
{
    public enum PatternType
    {
        Type1,
        Type2,
        Type3,
        Type4,
        Type5,
        Type6,
        NONE,
    }
}
