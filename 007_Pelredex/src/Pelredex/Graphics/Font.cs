using System.Drawing;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Describes a text font.
    /// </summary>
    public sealed class Font
    {
        private Breadth _emSize;
        private FontFamily _family;
        private FontStyle _fontStyle;

        internal System.Drawing.Font GetGdiFont(PelredexSize screenSize)
        {
            // Each call creates a new GDI+ font sized for the given screen; the caller owns it and
            // it is disposable.
            return new System.Drawing.Font(_family.GdiFontFamily, (float)_emSize.GetAbsolute(screenSize), FontHelper.ToGdi(_fontStyle));
        }
        
        /// <summary>
        /// Creates new font by name and size
        /// </summary>
        /// <param name="familyName">Name of the font family.</param>
        /// <param name="emSize">Font size value.</param>
        public Font(string familyName, Breadth emSize)
            : this(new FontFamily(familyName), emSize)
        {

        }

        /// <summary>
        /// Creates new font by family object and size
        /// </summary>
        /// <param name="family">Font family object.</param>
        /// <param name="emSize">Font size value.</param>
        public Font(FontFamily family, Breadth emSize)
            : this(family, emSize, FontStyle.Regular)
        {
        }

        /// <summary>
        /// Creates new font by family object, size and style
        /// </summary>
        /// <param name="family">Font family object.</param>
        /// <param name="emSize">Font size value.</param>
        /// <param name="style">Font style.</param>
        public Font(FontFamily family, Breadth emSize, FontStyle style)
        {
            _emSize = emSize;
            _family = family;
            _fontStyle = style;
        }

        internal Font(System.Drawing.Font font)
        {
            _family = new FontFamily(font.FontFamily.Name);
            // Takes the GDI+ font's own size value as the em size, with no screen scaling.
            _emSize = font.Size;
            _fontStyle = FontHelper.FromGdi(font.Style);
        }

        /// <summary>
        /// Gets the size of the font.
        /// </summary>
        public Breadth Size
        {
            get
            {
                // Returns the em size scaled by four thirds, so an em size of 12 reads as 16.
                return _emSize * 4.0 / 3.0;
            }
        }

        internal int Family
        {
            get
            {
                string family = this._family.Name;

                // Checks run in order and are case-sensitive, so a name containing both "Times"
                // and "Arial" yields 1, and an unmatched name yields 0.
                if (family.Contains("Times"))
                    return 1;

                if (family.Contains("Arial"))
                    return 2;

                if (family.Contains("Courier"))
                    return 3;

                return 0;
            }
        }

        internal int Style
        {
            get
            {
                // Bit flags: bold 1, italic 2, underline 4, so bold italic gives 3.
                int result = 0;
                if ((this._fontStyle & FontStyle.Bold) == FontStyle.Bold)
                    result |= 1;

                if ((this._fontStyle & FontStyle.Italic) == FontStyle.Italic)
                    result |= 2;

                if ((this._fontStyle & FontStyle.Underline) == FontStyle.Underline)
                    result |= 4;

                return result;
            }
        }

        /// <summary>
        /// Gets a font family of font
        /// </summary>
        public FontFamily FontFamily
        {
            get
            {
                return this._family;
            }
        }

        /// <summary>
        /// Gets a font style of font
        /// </summary>
        public FontStyle FontStyle
        {
            get
            {
                return this._fontStyle;
            }
        }
    }
}
