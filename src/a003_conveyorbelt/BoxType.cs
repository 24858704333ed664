/*
 * Box and entrance shapes, chosen by casting a shape index.
 */
namespace a003_conveyorbelt
{
    public enum BoxType
    {
        box,
        circle,
    }
}
