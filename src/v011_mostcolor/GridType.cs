/*
 * Two integer constants, COLOR1 and COLOR2, equal to 1 and 2.
 */
namespace v011_mostcolor
{
    public static class GridType
    {
        public const int COLOR1 = 1;
        public const int COLOR2 = 2;
    }
}
