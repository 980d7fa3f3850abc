/*
 * Fixed size choices for square and round seals, in ascending order.
 */
namespace tsAccounting
{
    public static class SealSize
    {
        public static float[] squareSize = { 15, 18, 21, 24, 27 };
        public static float[] circleSize = { 10.5f, 12, 13.5f, 15, 16.5f, 18 };
    }
}
