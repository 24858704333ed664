/*
 * Three values numbered 0 to 2; NoRotate is the default, 0.
 */
namespace v009_cantseeme
{
    public enum RotationType
    {
        NoRotate,
        LeftRotate,
        RightRotate,
    }
}
