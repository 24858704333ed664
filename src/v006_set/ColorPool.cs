/*
 * Mushroom colours; their values 0, 1 and 2 enter IsSet's sum-mod-3 test.
 */
namespace v006_set
{
    public enum ColorPool
    {
        red,
        yellow,
        blue,
    }
}
