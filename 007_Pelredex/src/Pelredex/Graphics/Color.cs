namespace Pelredex.Graphics
{
    /// <summary>
    /// An ARGB color. It is a class, so a missing color is null; two colors are equal when their
    /// four channels are equal (Colors hands out a new instance on every read).
    /// </summary>
    public sealed class Color
    {
        public byte A { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// Packs the channels so that, written little-endian (Add32), the bytes go out as A, R, G, B:
        /// the order the client reads a color in.
        /// </summary>
        public int ToArgb()
        {
            return A | (R << 8) | (G << 16) | (B << 24);
        }

        public static bool operator ==(Color c1, Color c2)
        {
            if (ReferenceEquals(c1, c2))
                return true;
            if (ReferenceEquals(c1, null) || ReferenceEquals(c2, null))
                return false;
            return c1.A == c2.A && c1.R == c2.R && c1.G == c2.G && c1.B == c2.B;
        }

        public static bool operator !=(Color c1, Color c2)
        {
            return !(c1 == c2);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as Color);
        }

        public override int GetHashCode()
        {
            return ToArgb();
        }
    }
}
