/*
 * Declares four states, numbered 0 to 3 in declaration order.
 */
namespace a016_quickeye
{
    public enum Status
    {
        Out,
        GoingIn,
        Stealing,
        GoingOut,
    }
}
