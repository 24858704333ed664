/*
 * Nine shape kinds, Type1 to Type9, numbered 0 to 8.
 */
namespace v009_cantseeme
{
    public enum ShapeType
    {
        Type1,
        Type2,
        Type3,
        Type4,
        Type5,
        Type6,
        Type7,
        Type8,
        Type9,
    }
}
