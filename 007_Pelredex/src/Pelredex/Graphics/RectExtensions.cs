using System;
using System.Drawing;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Provides helper methods for rectangle operations.
    /// </summary>
    public static class RectExtensions
    {
        /// <summary>
        /// Calculates intersection of two rectangles.
        /// </summary>
        public static Rect Intersect(this Rect rect1, Rect rect2)
        {
            double x = Math.Max(rect1.X, rect2.X);
            double x2 = Math.Min(rect1.X + rect1.Width, rect2.X + rect2.Width);
            double y = Math.Max(rect1.Y, rect2.Y);
            double y2 = Math.Min(rect1.Y + rect1.Height, rect2.Y + rect2.Height);
            // Edges that merely touch give a rectangle of zero width or height rather than Empty.
            // For example, (0,0,10,10) with (10,0,5,5) gives (10,0,0,5).
            if (x2 >= x && y2 >= y)
            {
                return new Rect(x, y, x2 - x, y2 - y);
            }
            return Rect.Empty;
        }

        /// <summary>
        /// Determines whether two rectangles have intersection.
        /// </summary>
        public static bool IntersectsWith(this Rect rect1, Rect rect2)
        {
            // Strict tests, so rectangles that only share an edge do not intersect here, unlike
            // Intersect above.
            return !(rect1.Left >= rect2.Right || rect1.Right <= rect2.Left || rect1.Top >= rect2.Bottom || rect1.Bottom <= rect2.Top);
        }

        /// <summary>
        /// Determines whether the specified rectangle contains the specified point.
        /// </summary>
        /// <param name="rect">Rectangle. This rectangle must have the following format: Left &lt;= Right and Top &lt;= Bottom, otherwise the function returns undefined result .</param>
        /// <param name="point">Point to check.</param>
        /// <returns><c>true</c> if the specified rect contains the specified point; otherwise, <c>false</c>.</returns>
        public static bool Contains(this Rect rect, Point point)
        {
            // Left and top edges are inclusive, right and bottom exclusive, so (10,5) is outside
            // (0,0,10,10).
            return rect.X <= point.X && point.X < rect.X + rect.Width && rect.Y <= point.Y && point.Y < rect.Y + rect.Height;
        }

        /// <summary>
        /// Find union of the two rectangles.
        /// </summary>
        public static Rect Union(this Rect rect1, Rect rect2)
        {
            // Returns the bounding box of both, which also covers any gap between them.
            double x = Math.Min(rect1.X, rect2.X);
            double x2 = Math.Max(rect1.X + rect1.Width, rect2.X + rect2.Width);
            double y = Math.Min(rect1.Y, rect2.Y);
            double y2 = Math.Max(rect1.Y + rect1.Height, rect2.Y + rect2.Height);
            return new Rect(x, y, x2 - x, y2 - y);
        }
    }
}
