/*
 * Mushroom patterns, values 0 to 2, cast from FillField's random or computed numbers.
 */
namespace v006_set
{
    public enum PatternPool
    {
        plain,
        dots,
        strip,
    }
}
