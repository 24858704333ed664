/*
 * Umbrella colours picked by index; NONE marks an umbrella with no second colour.
 */
namespace v009_cantseeme
{
    public enum ColorType
    {
        YELLOW,
        RED,
        GREEN,
        GRASS,
        GREY,
        BLUE,
        NONE,
    }
}
