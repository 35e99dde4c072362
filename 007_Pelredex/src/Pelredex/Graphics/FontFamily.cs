namespace Pelredex.Graphics
{
    /// <summary>
    /// Specifies a group of type faces having a similar basic design and certain variations in styles.
    /// </summary>
    public sealed class FontFamily
    {
        internal readonly System.Drawing.FontFamily GdiFontFamily;

        /// <summary>
        /// Gets the name of font family
        /// </summary>
        public string Name
        {
            get { return GdiFontFamily.Name; }
        }

        /// <summary>
        /// Initializes the new font family by name
        /// </summary>
        /// <param name="name"></param>
        public FontFamily(string name)
        {
            // GDI+ throws ArgumentException here when no installed family has this name, so a bad
            // name fails at construction.
            GdiFontFamily = new System.Drawing.FontFamily(name);
        }
    }
}
