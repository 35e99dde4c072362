/*
 * Bit values for the sides of a shape that reserve half the stroke width, with extension methods
 * that test each bit. Values combine with bitwise OR, as Ellipse and Rectangle do for all four
 * sides.
 */
namespace Pelredex.Graphics
{
    /// <summary>
    /// Indicates the position of stroke against the figure.
    /// </summary>
    internal enum StrokeIndent
    {
        None = 0x00,
        Left = 0x01,
        Top = 0x02,
        Right = 0x04,
        Bottom = 0x08
    }

    internal static class StrokeIndentExtensions
    {
        public static bool IsLeft(this StrokeIndent indent)
        {
            // True when the Left bit is set, whatever other bits are present.
            return (indent & StrokeIndent.Left) == StrokeIndent.Left;
        }

        public static bool IsTop(this StrokeIndent indent)
        {
            return (indent & StrokeIndent.Top) == StrokeIndent.Top;
        }

        public static bool IsRight(this StrokeIndent indent)
        {
            return (indent & StrokeIndent.Right) == StrokeIndent.Right;
        }

        public static bool IsBottom(this StrokeIndent indent)
        {
            return (indent & StrokeIndent.Bottom) == StrokeIndent.Bottom;
        }
    }
}
