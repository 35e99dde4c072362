/*
 * Converts Pelredex brushes and colors into new System.Drawing objects for GDI+ drawing. The Brush
 * overload dispatches on the brush type to a typed overload. Gradient and image brushes also take
 * the target rectangle, because the gradient span and the texture position are laid out relative
 * to it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Pelredex.Graphics
{
	internal static class DrawingHelper
	{
		/// <summary>
		/// Returns null for any brush type other than color, gradient or image, so callers must
		/// handle a null result.
		/// </summary>
		public static System.Drawing.Brush ToGdi(this Brush brush, RectangleF rect) {
			switch(brush.Type) {
			case BrushType.Color: return ToGdi(brush as SolidColorBrush);
			case BrushType.Gradient: return ToGdi(brush as GradientBrush, rect);
			case BrushType.Image: return ToGdi(brush as ImageBrush, rect);
			}
			return null;
		}
		
		public static SolidBrush ToGdi(this SolidColorBrush brush) {
			var c = brush.Color;
			return new SolidBrush(System.Drawing.Color.FromArgb((int)c.A,(int)c.R,(int)c.G, (int)c.B));
		}
		
		public static LinearGradientBrush ToGdi(this GradientBrush brush, RectangleF rect) {
			// Horizontal is also the fallback for any direction not listed below.
			var mode = LinearGradientMode.Horizontal;
			switch(brush.Direction) {
			case LineDirection.Horizontal:
				mode = LinearGradientMode.Horizontal;
				break;
			case LineDirection.Vertical:
				mode = LinearGradientMode.Vertical;
				break;
			case LineDirection.DiagonalDown:
				mode = LinearGradientMode.ForwardDiagonal;
				break;
			case LineDirection.DiagonalUp:
				mode = LinearGradientMode.BackwardDiagonal;
				break;
			}
			var gradient = new System.Drawing.Drawing2D.ColorBlend();
			gradient.Colors = brush.Colors.Select(color => color.ToGdi()).ToArray();
			// GDI+ requires the positions to start at 0 and end at 1, with one color per position,
			// or setting InterpolationColors throws.
			gradient.Positions = brush.Offsets.Select(d => (float)d).ToArray();
			// The two colors passed here are overridden by the multi-stop blend in
			// InterpolationColors. A rect with zero width or height makes this constructor throw.
			return new System.Drawing.Drawing2D.LinearGradientBrush(rect, new System.Drawing.Color(), new System.Drawing.Color(), mode) {
				InterpolationColors = gradient
			};
		}
		
		public static TextureBrush ToGdi(this ImageBrush brush, System.Drawing.RectangleF rect) {
			System.Drawing.TextureBrush res = null;
			var mode = brush.WrapMode;
			switch(mode) {
			case WrapMode.Tile:
				res = new System.Drawing.TextureBrush(brush.Image.GdiImage, System.Drawing.Drawing2D.WrapMode.Tile);
				break;
			case WrapMode.Scale:
				// A non-positive width or height leaves res null, so the method returns null.
				if(rect.Size.Width > 0 && rect.Size.Height > 0) {
					// The bitmap size is the rect size truncated to whole pixels and at least 1,
					// so 200.7 by 0.4 gives 200 by 1.
					using(var workImg=  new System.Drawing.Bitmap(Math.Max(1, (int) rect.Width), Math.Max(1, (int) rect.Height))) {
						using(System.Drawing.Graphics graphic = System.Drawing.Graphics.FromImage(workImg)) {
							var srcRect = new System.Drawing.Rectangle(0, 0, brush.Image.GdiImage.Width, brush.Image.GdiImage.Height);
							var dstRect = new System.Drawing.Rectangle(0, 0, workImg.Width, workImg.Height);
							System.Drawing.Imaging.ImageAttributes wrapMode = new System.Drawing.Imaging.ImageAttributes();
							// With TileFlipXY, the scaled draw samples mirrored pixels past the
							// image edges instead of transparent ones, so the stretched borders
							// stay opaque.
							wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
							graphic.DrawImage(brush.Image.GdiImage, dstRect, 0, 0, srcRect.Width, srcRect.Height, 
											  GraphicsUnit.Pixel, wrapMode);
							// The pre-stretched bitmap is used with Clamp, so it covers the rect
							// exactly once.
							res = new System.Drawing.TextureBrush(workImg, System.Drawing.Drawing2D.WrapMode.Clamp);
						}
					}
				}
				break;
			default:
				// Any other wrap mode draws the image once at its own size, and Clamp leaves the
				// rest of the area uncovered.
				res = new TextureBrush(brush.Image.GdiImage, System.Drawing.Drawing2D.WrapMode.Clamp);
				break;
			}

			// Moves the texture origin to the rect's top-left corner; otherwise the texture would
			// be anchored at the surface origin and appear shifted.
			if(res != null)
				res.TranslateTransform(rect.X, rect.Y);
			return res;
		}
		
		public static System.Drawing.Color ToGdi(this Pelredex.Graphics.Color color) {
			return System.Drawing.Color.FromArgb((int)color.A, (int)color.R, (int)color.G, (int)color.B);
		}
	}
}
