namespace ObdeNix.Data
{
    /// <summary>
    /// Same members and order as PelredexWrapMode, so the numeric values match.
    /// </summary>
    internal enum PelredexImageWrapMode
    {
        None,
        Scale,
        Tile
    }
}
