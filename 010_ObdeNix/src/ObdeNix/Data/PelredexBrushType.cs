/*
 * Kinds of brush: none, plain colour, gradient or image.
 */
using System.Windows.Media;

namespace ObdeNix.Data
{
    internal enum PelredexBrushType
    {
        None,
        Color,
        Gradient,
        Image
    }
}
