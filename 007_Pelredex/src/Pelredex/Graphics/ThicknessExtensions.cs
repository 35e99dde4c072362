/*
 * Converts between an outer area and the inner area left after a Thickness is taken off, resolving
 * each side against the screen size with GetAbsolute. ApplyTo moves a point in by the left and top
 * sides and shrinks a size by both sides of each axis. DisapplyFrom does the reverse. The Rect
 * overloads treat location and size separately through the Point and Size overloads.
 */
using System;

namespace Pelredex.Graphics {
    internal static class ThicknessExtensions {
        public static Point ApplyTo(this Thickness t, Point point, Pelredex.GraphicsModel.PelredexSize screenSize) {
            return new Point(
                point.X + t.Left.GetAbsolute(screenSize),
                point.Y + t.Top.GetAbsolute(screenSize));
        }

        /// <summary>
        /// Width loses left plus right and height loses top plus bottom, each result passed through
        /// ZeroIfNegative. When that changes a value, DisapplyFrom cannot restore the original
        /// size.
        /// </summary>
        public static Size ApplyTo(this Thickness t, Size size, Pelredex.GraphicsModel.PelredexSize screenSize) {
            return new Size(
                (size.Width - t.Left.GetAbsolute(screenSize) - t.Right.GetAbsolute(screenSize)).ZeroIfNegative(),
                (size.Height - t.Top.GetAbsolute(screenSize) - t.Bottom.GetAbsolute(screenSize)).ZeroIfNegative());
        }

        /// <summary>
        /// For example, rect (0, 0, 100, 50) with every side resolving to 10 becomes (10, 10, 80,
        /// 30).
        /// </summary>
        public static Rect ApplyTo(this Thickness t, Rect rect, Pelredex.GraphicsModel.PelredexSize screenSize) {
            return new Rect(ApplyTo(t, rect.Location, screenSize), ApplyTo(t, rect.Size, screenSize));
        }

        public static Point DisapplyFrom(this Thickness t, Point point, Pelredex.GraphicsModel.PelredexSize screenSize) {
            return new Point(
                point.X - t.Left.GetAbsolute(screenSize),
                point.Y - t.Top.GetAbsolute(screenSize));
        }

        /// <summary>
        /// The inverse of the shrinking ApplyTo: it adds both sides of each axis back to grow the
        /// inner size to the outer one.
        /// </summary>
        public static Size DisapplyFrom(this Thickness t, Size size, Pelredex.GraphicsModel.PelredexSize screenSize) {
            return new Size(
                (size.Width + t.Left.GetAbsolute(screenSize) + t.Right.GetAbsolute(screenSize)).ZeroIfNegative(),
                (size.Height + t.Top.GetAbsolute(screenSize) + t.Bottom.GetAbsolute(screenSize)).ZeroIfNegative());
        }

        public static Rect DisapplyFrom(this Thickness t, Rect rect, Pelredex.GraphicsModel.PelredexSize screenSize) {
            return new Rect(DisapplyFrom(t, rect.Location, screenSize), DisapplyFrom(t, rect.Size, screenSize));
        }
    }
}
