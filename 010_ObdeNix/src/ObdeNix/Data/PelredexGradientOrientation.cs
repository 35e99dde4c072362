namespace ObdeNix.Data
{
    /// <summary>
    /// Starts at 1. DiagonalUp and DiagonalDown are swapped relative to PelredexDirectionDraw.
    /// </summary>
    internal enum PelredexGradientOrientation
    {
        Vertical = 0x01,
        Horizontal = 0x02,
        DiagonalUp = 0x03,
        DiagonalDown = 0x04
    }
}
