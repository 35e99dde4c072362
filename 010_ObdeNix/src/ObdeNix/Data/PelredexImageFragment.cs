/*
 * Holds a piece of an image with its origin and size, converting every assigned bitmap to 32-bit
 * BGRA. Equals, the == and != operators and GetHashCode all look only at the origin's X and Y, so
 * two fragments at the same origin count as equal whatever their image or size.
 */
namespace ObdeNix.Data
{
    using System.Windows.Media.Imaging;
    using Pelredex.GraphicsModel;
    public class PelredexImageFragment
    {
        private BitmapSource _bitmap;
        internal PelredexPoint Origin { get; set; }
        internal PelredexSize Size { get; set; }

        public BitmapSource Image
        {
            get
            {
                return _bitmap;
            }
            set
            {
                // The getter returns this converted wrapper rather than the object that was
                // assigned.
                _bitmap = new FormatConvertedBitmap(value,
                    System.Windows.Media.PixelFormats.Bgra32, null, 0);
            }
        }

        public override bool Equals(object obj)
        {
            PelredexImageFragment f = obj as PelredexImageFragment;

            // Size and Image are ignored, so fragments at the same origin are equal.
            return (f != null) &&
                   f.Origin.X == this.Origin.X &&
                   f.Origin.Y == this.Origin.Y;
        }

        public static bool operator ==(PelredexImageFragment fragment1, PelredexImageFragment fragment2)
        {
            // Two nulls give true here, and exactly one null gives false.
            if (ReferenceEquals(fragment1, fragment2))
                return true;
            if (ReferenceEquals(fragment1, null) || ReferenceEquals(fragment2, null))
                return false;

            return (fragment1.Origin.X == fragment2.Origin.X) &&
                   (fragment1.Origin.Y == fragment2.Origin.Y);
        }

        public static bool operator !=(PelredexImageFragment fragment1, PelredexImageFragment fragment2)
        {
            return !(fragment1 == fragment2);
        }

        public override int GetHashCode()
        {
            double d = Origin.X;
            // XORs the hashes of both origin coordinates, so fragments equal by origin share a
            // hash.
            return d.GetHashCode() ^ Origin.Y.GetHashCode();
        }
    }
}
