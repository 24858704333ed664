/*
 * Sides a hummingbird enters from; BirdAppear casts 0 or 1 here.
 */
namespace a016_quickeye
{
    public enum Direction
    {
        left,
        right,
    }
}
