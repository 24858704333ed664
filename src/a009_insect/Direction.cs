/*
 * The way an insect faces, cast from a feature index 0 to 3.
 */
namespace a009_insect
{
    public enum Direction
    {
        north,
        east,
        south,
        west,
    }
}
