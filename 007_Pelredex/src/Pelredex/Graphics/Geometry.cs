/*
 * Plain value types for screen layout: points and sizes in pixels, rectangles built from either,
 * and four-sided thicknesses in Breadth units. Point and Size compare by exact equality of their
 * doubles. Their Equals and GetHashCode follow those operators, so equal values also hash alike.
 * Rect stores only X, Y, Width and Height and computes its edges, location and size on each read,
 * so changing X or Width moves Right and Location at once.
 */
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
    /// <summary>
    /// A point in screen pixels. Empty is the origin (0, 0).
    /// </summary>
    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// A new zero point on each read, the same value as default(Point).
        /// </summary>
        public static Point Empty
        {
            get { return new Point(0, 0); }
        }

        /// <summary>
        /// Componentwise: (3, 4) + (1, -2) gives (4, 2).
        /// </summary>
        public static Point operator +(Point p1, Point p2)
        {
            return new Point(p1.X + p2.X, p1.Y + p2.Y);
        }

        /// <summary>
        /// Gives the offset from p2 to p1: (5, 5) - (2, 1) is (3, 4).
        /// </summary>
        public static Point operator -(Point p1, Point p2)
        {
            return new Point(p1.X - p2.X, p1.Y - p2.Y);
        }

        /// <summary>
        /// Exact comparison with no tolerance, so a point at 0.1 + 0.2 and one at 0.3 count as
        /// different.
        /// </summary>
        public static bool operator ==(Point p1, Point p2)
        {
            return p1.X == p2.X && p1.Y == p2.Y;
        }

        public static bool operator !=(Point p1, Point p2)
        {
            return !(p1 == p2);
        }

        public override bool Equals(object obj)
        {
            return obj is Point && this == (Point)obj;
        }

        /// <summary>
        /// Combines the hashes of both coordinates, so points equal by the operator always hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }
    }

    /// <summary>
    /// A size in screen pixels. Empty is 0 x 0.
    /// </summary>
    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Copies Width and Height from the graphics model's size into this pixel size.
        /// </summary>
        internal Size(PelredexSize size)
            : this(size.Width, size.Height)
        {
        }

        public static Size Empty
        {
            get { return new Size(0, 0); }
        }

        /// <summary>
        /// The same exact, field-by-field comparison as Point.
        /// </summary>
        public static bool operator ==(Size s1, Size s2)
        {
            return s1.Width == s2.Width && s1.Height == s2.Height;
        }

        public static bool operator !=(Size s1, Size s2)
        {
            return !(s1 == s2);
        }

        public override bool Equals(object obj)
        {
            return obj is Size && this == (Size)obj;
        }

        public override int GetHashCode()
        {
            return Width.GetHashCode() ^ Height.GetHashCode();
        }
    }

    /// <summary>
    /// A rectangle given by its top-left corner and its size. Right and Bottom are the exclusive
    /// far edges (X + Width, Y + Height).
    /// </summary>
    public struct Rect
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Takes X and Y from location and Width and Height from size.
        /// </summary>
        public Rect(Point location, Size size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public static Rect Empty
        {
            get { return new Rect(0, 0, 0, 0); }
        }

        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        /// <summary>
        /// Computed on every read: a Rect of (10, 20, 30, 40) has Right 40 and Bottom 60, which are
        /// the first column and row outside it.
        /// </summary>
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }

        public Point Location
        {
            get { return new Point(X, Y); }
        }

        public Size Size
        {
            get { return new Size(Width, Height); }
        }
    }

    /// <summary>
    /// The four edge widths of a margin or padding, each a device independent Breadth.
    /// </summary>
    public struct Thickness
    {
        public Breadth Left { get; private set; }
        public Breadth Top { get; private set; }
        public Breadth Right { get; private set; }
        public Breadth Bottom { get; private set; }

        /// <summary>
        /// Uses one Breadth for all four edges, in the order left, top, right, bottom.
        /// </summary>
        public Thickness(Breadth all)
            : this(all, all, all, all)
        {
        }

        public Thickness(Breadth left, Breadth top, Breadth right, Breadth bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
