/*
 * Internal layout enums: drawing options, horizontal and vertical alignment, orientation, and how
 * a size is worked out (fixed, wrap content or fill parent).
 */
using System;

namespace Pelredex.GraphicsModel
{
    /// <summary>
    /// Marked as flags, so both wrap bits can be set together as 0x03.
    /// </summary>
    [Flags]
    internal enum DrawOption
    {
        HorizontalWrapContent = 0x01,
        VerticalWrapContent = 0x02
    }

    internal enum PelredexHorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    internal enum PelredexVerticalAlignment
    {
        Top,
        Center,
        Bottom
    }

    internal enum PelredexOrientation
    {
        Vertical,
        Horizontal
    }

    internal enum PelredexSizeComputing
    {
        FixedSize,
        WrapContent,
        FillParent
    }
}
