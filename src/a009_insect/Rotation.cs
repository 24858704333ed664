/*
 * Lists four rotation states: stationary, clockwise, anticlockwise and none.
 */
namespace a009_insect
{
    public enum Rotation
    {
        stationary,
        clockwise,
        anticlockwise,
        none,
    }
}
