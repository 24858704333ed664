/*
 * Declares the Shape enum, which names no values.
 */
namespace a009_insect
{
    public enum Shape
    {
    }
}
