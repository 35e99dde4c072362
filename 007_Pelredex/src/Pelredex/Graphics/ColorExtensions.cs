/*
 * Extension methods that build a new Color with one channel (alpha, red, green or blue) replaced
 * by the given byte and the other three channels copied from the source color.
 */
namespace Pelredex.Graphics
{
    public static class ColorExtensions
    {
        public static Color ResetA(this Color color, byte a)
        {
            return new Color(a, color.R, color.G, color.B);
        }
        public static Color ResetR(this Color color, byte r)
        {
            return new Color(color.A, r, color.G, color.B);
        }
        public static Color ResetG(this Color color, byte g)
        {
            return new Color(color.A, color.R, g, color.B);
        }
        public static Color ResetB(this Color color, byte b)
        {
            return new Color(color.A, color.R, color.G, b);
        }
    }
}
