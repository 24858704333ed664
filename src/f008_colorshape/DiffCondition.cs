/*
 * The feature a wire's rule compares: a signal's colour or its shape.
 */
namespace f008_colorshape
{
    public enum DiffCondition
    {
        Color,
        Type,
    }
}
