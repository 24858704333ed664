/*
 * Three top kinds, Type1 to Type3, numbered 0 to 2.
 */
namespace v009_cantseeme
{
    public enum TopType
    {
        Type1,
        Type2,
        Type3,
    }
}
