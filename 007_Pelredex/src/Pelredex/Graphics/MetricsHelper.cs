/*
 * Extension methods convert rectangles, sizes and points between Pelredex's double-based types and
 * System.Drawing's float and integer types.
 */
using System;
using System.Drawing;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
	public static class MetricsHelper
	{
		public static RectangleF ToGdi(this Rect rect) {
			// Doubles are narrowed to float, so very large or very precise values lose precision.
			return new RectangleF ((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
		}

		public static Rect FromGdi(this System.Drawing.Rectangle rect) {
			return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
		}
		
		public static System.Drawing.Size ToGdi(this Size size) {
			// Capped so that rounding up cannot exceed Int32.MaxValue.
			if(size.Width > Int32.MaxValue - 1) size = new Size(Int32.MaxValue - 1, size.Height);
			if(size.Height > Int32.MaxValue - 1) size = new Size(size.Width, Int32.MaxValue - 1);
			// Rounds up, so a value of 2.0 gives 2 and 3.0 gives 3,
			// while 2.5 gives 3.
			return new System.Drawing.Size(Convert.ToInt32(Math.Ceiling(size.Width)), Convert.ToInt32(Math.Ceiling(size.Height)));
		}
		
		public static Size FromGdi(this System.Drawing.Size size) {
			return new Size (size.Width, size.Height);
		}
		
		public static Size FromGdi(this System.Drawing.SizeF size) {
			// Adds 0.1 to each side, so a measured 12.0 becomes 12.1 and, passed back through
			// ToGdi, is rounded up to 13.
			return new Size (size.Width + 0.1, size.Height + 0.1);
		}

		public static System.Drawing.Point ToGdi(this Point point) {
			// Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 gives 2 and
			// 3.5 gives 4; values outside the Int32 range throw OverflowException.
			return new System.Drawing.Point(Convert.ToInt32(point.X), Convert.ToInt32(point.Y));
		}
		
		public static Point FromGdi(this System.Drawing.Point point) {
			return new Point (point.X, point.Y);;
		}
	}
}
