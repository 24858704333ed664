/*
 * Mushroom shapes; like the other pools, the set rule uses values 0 to 2.
 */
namespace v006_set
{
    public enum ShapePool
    {
        tree,
        tall,
        little,
    }
}
