/*
 * Extension methods convert fonts, font families and font styles between Pelredex types and
 * System.Drawing. Style flags are mapped bit by bit, so the two enums need not share numeric
 * values.
 */
using System;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
	internal static class FontHelper
	{
		public static System.Drawing.Font ToGdi(this Font font, PelredexSize screenSize) {
			// The GDI font depends on the screen size, which is passed on to GetGdiFont.
			return font.GetGdiFont(screenSize);
		}
		
		public static Font FromGdi(this System.Drawing.Font font) {
			// Wraps a clone, so disposing the caller's font does not affect the returned one.
			return new Font((System.Drawing.Font)font.Clone());
		}
		
		public static System.Drawing.FontFamily ToGdi(this FontFamily fontFamily) {
			// GDI+ throws ArgumentException when no installed family has this name.
			return new System.Drawing.FontFamily(fontFamily.Name);
		}
		
		public static FontFamily FromGdi(this System.Drawing.FontFamily fontFamily) {
			return new FontFamily(fontFamily.Name);
		}
		
		public static System.Drawing.FontStyle ToGdi(this FontStyle fontSytle) {
			var res = System.Drawing.FontStyle.Regular;
			// Each flag is tested separately, so Bold|Underline maps to Bold|Underline, and a
			// style with no flags stays Regular.
			if(fontSytle.HasFlag(FontStyle.Bold))
				res |= System.Drawing.FontStyle.Bold;
			if(fontSytle.HasFlag(FontStyle.Italic))
				res |= System.Drawing.FontStyle.Italic;
			if(fontSytle.HasFlag(FontStyle.Strikeout))
				res |= System.Drawing.FontStyle.Strikeout;
			if(fontSytle.HasFlag(FontStyle.Underline))
				res |= System.Drawing.FontStyle.Underline;
			return res;
		}
		
		public static FontStyle FromGdi(this System.Drawing.FontStyle fontSytle) {
			var res = FontStyle.Regular;
			if(fontSytle.HasFlag(System.Drawing.FontStyle.Bold))
				res |= FontStyle.Bold;
			if(fontSytle.HasFlag(System.Drawing.FontStyle.Italic))
				res |= FontStyle.Italic;
			if(fontSytle.HasFlag(System.Drawing.FontStyle.Strikeout))
				res |= FontStyle.Strikeout;
			if(fontSytle.HasFlag(System.Drawing.FontStyle.Underline))
				res |= FontStyle.Underline;
			return res;
		}

		public static int ToInt(this System.Drawing.FontStyle fontStyle) {
			var t = fontStyle;
			// Only a single style matches a case, so Bold|Italic reaches default and throws.
			// Strikeout gives 4 and Underline gives 8.
			switch(t) {
			case System.Drawing.FontStyle.Regular:
				return 0;
			case System.Drawing.FontStyle.Bold:
				return 1;
			case System.Drawing.FontStyle.Italic:
				return 2;
			case System.Drawing.FontStyle.Strikeout:
				return 4;
			case System.Drawing.FontStyle.Underline:
				return 8;
			default: throw new NotImplementedException("Unknown enum member");
			}
		}
	}
}
