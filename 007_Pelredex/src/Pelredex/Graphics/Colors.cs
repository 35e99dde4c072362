using System;
using System.Globalization;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Commonly used colors.
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// Looks up a public static property of this class by exact, case-sensitive name, so "Red"
        /// matches and "red" does not.
        /// </summary>
        internal static Graphics.Color ByName(string name)
        {
            // A null name, an unknown name or the name of this method all fail inside this block
            // and come out as ArgumentException.
            try
            {
                // GetProperty returns null for an unknown name, and the following call then
                // throws; the cast holds because every property here returns Color.
                return (Graphics.Color)typeof (Colors).GetProperty(name).GetGetMethod(false).Invoke(null, null);
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception, so the exact failure is
                // still visible.
                throw new ArgumentException(string.Format(CultureInfo.CurrentUICulture,
                                                          "Failed to match color by name \"{0}\"", name), e);
            }
        }

        #region Color properties

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFF0F8FF.
        /// </summary>
        public static Color AliceBlue
        {
            // Arguments are alpha, then red, green, blue, in decimal. Each read builds a new Color
            // and nothing is cached. Here 240, 248, 255 are hex F0, F8, FF.
            get { return new Color(255, 240, 248, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFAEBD7.
        /// </summary>
        public static Color AntiqueWhite
        {
            // 250, 235, 215 are hex FA, EB, D7.
            get { return new Color(255, 250, 235, 215); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF00FFFF.
        /// </summary>
        public static Color Aqua
        {
            // 0, 255, 255 are hex 00, FF, FF.
            get { return new Color(255, 0, 255, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF7FFFD4.
        /// </summary>
        public static Color Aquamarine
        {
            // 127, 255, 212 are hex 7F, FF, D4.
            get { return new Color(255, 127, 255, 212); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFF0FFFF.
        /// </summary>
        public static Color Azure
        {
            // 240, 255, 255 are hex F0, FF, FF.
            get { return new Color(255, 240, 255, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFF5F5DC.
        /// </summary>
        public static Color Beige
        {
            // 245, 245, 220 are hex F5, F5, DC.
            get { return new Color(255, 245, 245, 220); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFE4C4.
        /// </summary>
        public static Color Bisque
        {
            // 255, 228, 196 are hex FF, E4, C4.
            get { return new Color(255, 255, 228, 196); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF000000.
        /// </summary>
        public static Color Black
        {
            get { return new Color(255, 0, 0, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFEBCD.
        /// </summary>
        public static Color BlanchedAlmond
        {
            // 255, 235, 205 are hex FF, EB, CD.
            get { return new Color(255, 255, 235, 205); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF0000FF.
        /// </summary>
        public static Color Blue
        {
            get { return new Color(255, 0, 0, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF8A2BE2.
        /// </summary>
        public static Color BlueViolet
        {
            // 138, 43, 226 are hex 8A, 2B, E2.
            get { return new Color(255, 138, 43, 226); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFA52A2A.
        /// </summary>
        public static Color Brown
        {
            // 165, 42, 42 are hex A5, 2A, 2A.
            get { return new Color(255, 165, 42, 42); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFDEB887.
        /// </summary>
        public static Color BurlyWood
        {
            // 222, 184, 135 are hex DE, B8, 87.
            get { return new Color(255, 222, 184, 135); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF5F9EA0.
        /// </summary>
        public static Color CadetBlue
        {
            // 95, 158, 160 are hex 5F, 9E, A0.
            get { return new Color(255, 95, 158, 160); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF7FFF00.
        /// </summary>
        public static Color Chartreuse
        {
            // 127, 255, 0 are hex 7F, FF, 00.
            get { return new Color(255, 127, 255, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFD2691E.
        /// </summary>
        public static Color Chocolate
        {
            // 210, 105, 30 are hex D2, 69, 1E.
            get { return new Color(255, 210, 105, 30); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFF7F50.
        /// </summary>
        public static Color Coral
        {
            // 255, 127, 80 are hex FF, 7F, 50.
            get { return new Color(255, 255, 127, 80); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF6495ED.
        /// </summary>
        public static Color CornflowerBlue
        {
            // 100, 149, 237 are hex 64, 95, ED.
            get { return new Color(255, 100, 149, 237); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFF8DC.
        /// </summary>
        public static Color Cornsilk
        {
            // 255, 248, 220 are hex FF, F8, DC.
            get { return new Color(255, 255, 248, 220); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFDC143C.
        /// </summary>
        public static Color Crimson
        {
            // 220, 20, 60 are hex DC, 14, 3C.
            get { return new Color(255, 220, 20, 60); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF00FFFF.
        /// </summary>
        public static Color Cyan
        {
            // Same value as Aqua; the two compare by their channels, not by name.
            get { return new Color(255, 0, 255, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF00008B.
        /// </summary>
        public static Color DarkBlue
        {
            // 139 is hex 8B.
            get { return new Color(255, 0, 0, 139); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF008B8B.
        /// </summary>
        public static Color DarkCyan
        {
            // 0, 139, 139 are hex 00, 8B, 8B.
            get { return new Color(255, 0, 139, 139); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFB8860B.
        /// </summary>
        public static Color DarkGoldenrod
        {
            // 184, 134, 11 are hex B8, 86, 0B.
            get { return new Color(255, 184, 134, 11); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF666666.
        /// </summary>
        public static Color DarkGray
        {
            // 102 in each colour channel is hex 66.
            get { return new Color(255, 102, 102, 102); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF006400.
        /// </summary>
        public static Color DarkGreen
        {
            // 100 is hex 64.
            get { return new Color(255, 0, 100, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFBDB76B.
        /// </summary>
        public static Color DarkKhaki
        {
            // 189, 183, 107 are hex BD, B7, 6B.
            get { return new Color(255, 189, 183, 107); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF8B008B.
        /// </summary>
        public static Color DarkMagenta
        {
            // 139, 0, 139 are hex 8B, 00, 8B.
            get { return new Color(255, 139, 0, 139); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF556B2F.
        /// </summary>
        public static Color DarkOliveGreen
        {
            // 85, 107, 47 are hex 55, 6B, 2F.
            get { return new Color(255, 85, 107, 47); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFF8C00.
        /// </summary>
        public static Color DarkOrange
        {
            // 255, 140, 0 are hex FF, 8C, 00.
            get { return new Color(255, 255, 140, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF9932cc.
        /// </summary>
        public static Color DarkOrchid
        {
            // 153, 50, 204 are hex 99, 32, CC.
            get { return new Color(255, 153, 50, 204); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF8B0000.
        /// </summary>
        public static Color DarkRed
        {
            // 139 is hex 8B.
            get { return new Color(255, 139, 0, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFE9967A.
        /// </summary>
        public static Color DarkSalmon
        {
            // 233, 150, 122 are hex E9, 96, 7A.
            get { return new Color(255, 233, 150, 122); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF8FBC8F.
        /// </summary>
        public static Color DarkSeaGreen
        {
            // 143, 188, 143 are hex 8F, BC, 8F.
            get { return new Color(255, 143, 188, 143); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF483D8B.
        /// </summary>
        public static Color DarkSlateBlue
        {
            // 72, 61, 139 are hex 48, 3D, 8B.
            get { return new Color(255, 72, 61, 139); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF2F4F4F.
        /// </summary>
        public static Color DarkSlateGray
        {
            // 47, 79, 79 are hex 2F, 4F, 4F.
            get { return new Color(255, 47, 79, 79); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF00CED1.
        /// </summary>
        public static Color DarkTurquoise
        {
            // 0, 206, 209 are hex 00, CE, D1.
            get { return new Color(255, 0, 206, 209); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF008080.
        /// </summary>
        public static Color DarkTeal
        {
            // 0, 128, 128 are hex 00, 80, 80.
            get { return new Color(255, 0, 128, 128); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF9400D3.
        /// </summary>
        public static Color DarkViolet
        {
            // 148, 0, 211 are hex 94, 00, D3.
            get { return new Color(255, 148, 0, 211); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFF1493.
        /// </summary>
        public static Color DeepPink
        {
            // 255, 20, 147 are hex FF, 14, 93.
            get { return new Color(255, 255, 20, 147); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF00BFFF.
        /// </summary>
        public static Color DeepSkyBlue
        {
            // 0, 191, 255 are hex 00, BF, FF.
            get { return new Color(255, 0, 191, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF696969.
        /// </summary>
        public static Color DimGray
        {
            // 105 in each colour channel is hex 69.
            get { return new Color(255, 105, 105, 105); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF1E90FF.
        /// </summary>
        public static Color DodgerBlue
        {
            // 30, 144, 255 are hex 1E, 90, FF.
            get { return new Color(255, 30, 144, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFB22222.
        /// </summary>
        public static Color Firebrick
        {
            // 178, 34, 34 are hex B2, 22, 22.
            get { return new Color(255, 178, 34, 34); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFFAF0.
        /// </summary>
        public static Color FloralWhite
        {
            // 255, 250, 240 are hex FF, FA, F0.
            get { return new Color(255, 255, 250, 240); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF228B22.
        /// </summary>
        public static Color ForestGreen
        {
            // 34, 139, 34 are hex 22, 8B, 22.
            get { return new Color(255, 34, 139, 34); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFF00FF.
        /// </summary>
        public static Color Fuchsia
        {
            get { return new Color(255, 255, 0, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFDCDCDC.
        /// </summary>
        public static Color Gainsboro
        {
            // 220 in each colour channel is hex DC.
            get { return new Color(255, 220, 220, 220); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFF8F8FF.
        /// </summary>
        public static Color GhostWhite
        {
            // 248, 248, 255 are hex F8, F8, FF.
            get { return new Color(255, 248, 248, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFD700.
        /// </summary>
        public static Color Gold
        {
            // 255, 215, 0 are hex FF, D7, 00.
            get { return new Color(255, 255, 215, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFDAA520.
        /// </summary>
        public static Color Goldenrod
        {
            // 218, 165, 32 are hex DA, A5, 20.
            get { return new Color(255, 218, 165, 32); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF808080.
        /// </summary>
        public static Color Gray
        {
            // 128 in each colour channel is hex 80.
            get { return new Color(255, 128, 128, 128); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF008000.
        /// </summary>
        public static Color Green
        {
            get { return new Color(255, 0, 128, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFADFF2F.
        /// </summary>
        public static Color GreenYellow
        {
            // 173, 255, 47 are hex AD, FF, 2F.
            get { return new Color(255, 173, 255, 47); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFF0FFF0.
        /// </summary>
        public static Color Honeydew
        {
            // 240, 255, 240 are hex F0, FF, F0.
            get { return new Color(255, 240, 255, 240); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFF69B4.
        /// </summary>
        public static Color HotPink
        {
            // 255, 105, 180 are hex FF, 69, B4.
            get { return new Color(255, 255, 105, 180); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFCD5C5C.
        /// </summary>
        public static Color IndianRed
        {
            // 205, 92, 92 are hex CD, 5C, 5C.
            get { return new Color(255, 205, 92, 92); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF4B0082.
        /// </summary>
        public static Color Indigo
        {
            // 75, 0, 130 are hex 4B, 00, 82.
            get { return new Color(255, 75, 0, 130); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFFFF0.
        /// </summary>
        public static Color Ivory
        {
            // 255, 255, 240 are hex FF, FF, F0.
            get { return new Color(255, 255, 255, 240); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFF0E68C.
        /// </summary>
        public static Color Khaki
        {
            // 240, 230, 140 are hex F0, E6, 8C.
            get { return new Color(255, 240, 230, 140); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFE6E6FA.
        /// </summary>
        public static Color Lavender
        {
            // 230, 230, 250 are hex E6, E6, FA.
            get { return new Color(255, 230, 230, 250); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFF0F5.
        /// </summary>
        public static Color LavenderBlush
        {
            // 255, 240, 245 are hex FF, F0, F5.
            get { return new Color(255, 255, 240, 245); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF7CFC00.
        /// </summary>
        public static Color LawnGreen
        {
            // 124, 252, 0 are hex 7C, FC, 00.
            get { return new Color(255, 124, 252, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFFACD.
        /// </summary>
        public static Color LemonChiffon
        {
            // 255, 250, 205 are hex FF, FA, CD.
            get { return new Color(255, 255, 250, 205); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFADD8E6.
        /// </summary>
        public static Color LightBlue
        {
            // 173, 216, 230 are hex AD, D8, E6.
            get { return new Color(255, 173, 216, 230); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFF08080.
        /// </summary>
        public static Color LightCoral
        {
            // 240, 128, 128 are hex F0, 80, 80.
            get { return new Color(255, 240, 128, 128); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFE0FFFF.
        /// </summary>
        public static Color LightCyan
        {
            // 224, 255, 255 are hex E0, FF, FF.
            get { return new Color(255, 224, 255, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFAFAD2.
        /// </summary>
        public static Color LightGoldenrodYellow
        {
            // 250, 250, 210 are hex FA, FA, D2.
            get { return new Color(255, 250, 250, 210); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFD3D3D3.
        /// </summary>
        public static Color LightGray
        {
            // 211 in each colour channel is hex D3.
            get { return new Color(255, 211, 211, 211); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF90EE90.
        /// </summary>
        public static Color LightGreen
        {
            // 144, 238, 144 are hex 90, EE, 90.
            get { return new Color(255, 144, 238, 144); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFB6C1.
        /// </summary>
        public static Color LightPink
        {
            // 255, 182, 193 are hex FF, B6, C1.
            get { return new Color(255, 255, 182, 193); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFA07A.
        /// </summary>
        public static Color LightSalmon
        {
            // 255, 160, 122 are hex FF, A0, 7A.
            get { return new Color(255, 255, 160, 122); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF20B2AA.
        /// </summary>
        public static Color LightSeaGreen
        {
            // 32, 178, 170 are hex 20, B2, AA.
            get { return new Color(255, 32, 178, 170); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF87CEFA.
        /// </summary>
        public static Color LightSkyBlue
        {
            // 135, 206, 250 are hex 87, CE, FA.
            get { return new Color(255, 135, 206, 250); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF778899.
        /// </summary>
        public static Color LightSlateGray
        {
            // 119, 136, 153 are hex 77, 88, 99.
            get { return new Color(255, 119, 136, 153); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFB0C4DE.
        /// </summary>
        public static Color LightSteelBlue
        {
            // 176, 196, 222 are hex B0, C4, DE.
            get { return new Color(255, 176, 196, 222); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFFFE0.
        /// </summary>
        public static Color LightYellow
        {
            // 255, 255, 224 are hex FF, FF, E0.
            get { return new Color(255, 255, 255, 224); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF00FF00.
        /// </summary>
        public static Color Lime
        {
            get { return new Color(255, 0, 255, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF32CD32.
        /// </summary>
        public static Color LimeGreen
        {
            // 50, 205, 50 are hex 32, CD, 32.
            get { return new Color(255, 50, 205, 50); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFAF0E6.
        /// </summary>
        public static Color Linen
        {
            // 250, 240, 230 are hex FA, F0, E6.
            get { return new Color(255, 250, 240, 230); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFF00FF.
        /// </summary>
        public static Color Magenta
        {
            // Same value as Fuchsia.
            get { return new Color(255, 255, 0, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF800000.
        /// </summary>
        public static Color Maroon
        {
            get { return new Color(255, 128, 0, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF66CDAA.
        /// </summary>
        public static Color MediumAquamarine
        {
            // 102, 205, 170 are hex 66, CD, AA.
            get { return new Color(255, 102, 205, 170); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF0000CD.
        /// </summary>
        public static Color MediumBlue
        {
            // 205 is hex CD.
            get { return new Color(255, 0, 0, 205); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFBA55D3.
        /// </summary>
        public static Color MediumOrchid
        {
            // 186, 85, 211 are hex BA, 55, D3.
            get { return new Color(255, 186, 85, 211); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF9370DB.
        /// </summary>
        public static Color MediumPurple
        {
            // 147, 112, 219 are hex 93, 70, DB.
            get { return new Color(255, 147, 112, 219); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF3CB371.
        /// </summary>
        public static Color MediumSeaGreen
        {
            // 60, 179, 113 are hex 3C, B3, 71.
            get { return new Color(255, 60, 179, 113); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF7B68EE.
        /// </summary>
        public static Color MediumSlateBlue
        {
            // 123, 104, 238 are hex 7B, 68, EE.
            get { return new Color(255, 123, 104, 238); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF00FA9A.
        /// </summary>
        public static Color MediumSpringGreen
        {
            // 0, 250, 154 are hex 00, FA, 9A.
            get { return new Color(255, 0, 250, 154); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF48D1CC.
        /// </summary>
        public static Color MediumTurquoise
        {
            // 72, 209, 204 are hex 48, D1, CC.
            get { return new Color(255, 72, 209, 204); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFC71585.
        /// </summary>
        public static Color MediumVioletRed
        {
            // 199, 21, 133 are hex C7, 15, 85.
            get { return new Color(255, 199, 21, 133); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF191970.
        /// </summary>
        public static Color MidnightBlue
        {
            // 25, 25, 112 are hex 19, 19, 70.
            get { return new Color(255, 25, 25, 112); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFF5FFFA.
        /// </summary>
        public static Color MintCream
        {
            // 245, 255, 250 are hex F5, FF, FA.
            get { return new Color(255, 245, 255, 250); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFE4E1.
        /// </summary>
        public static Color MistyRose
        {
            // 255, 228, 225 are hex FF, E4, E1.
            get { return new Color(255, 255, 228, 225); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFE4B5.
        /// </summary>
        public static Color Moccasin
        {
            // 255, 228, 181 are hex FF, E4, B5.
            get { return new Color(255, 255, 228, 181); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFDEAD.
        /// </summary>
        public static Color NavajoWhite
        {
            // 255, 222, 173 are hex FF, DE, AD.
            get { return new Color(255, 255, 222, 173); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF000080.
        /// </summary>
        public static Color Navy
        {
            get { return new Color(255, 0, 0, 128); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFDF5E6.
        /// </summary>
        public static Color OldLace
        {
            // 253, 245, 230 are hex FD, F5, E6.
            get { return new Color(255, 253, 245, 230); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF808000.
        /// </summary>
        public static Color Olive
        {
            get { return new Color(255, 128, 128, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF6B8E23.
        /// </summary>
        public static Color OliveDrab
        {
            // 107, 142, 35 are hex 6B, 8E, 23.
            get { return new Color(255, 107, 142, 35); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFA500.
        /// </summary>
        public static Color Orange
        {
            // 255, 165, 0 are hex FF, A5, 00.
            get { return new Color(255, 255, 165, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFF4500.
        /// </summary>
        public static Color OrangeRed
        {
            // 255, 69, 0 are hex FF, 45, 00.
            get { return new Color(255, 255, 69, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFDA70D6.
        /// </summary>
        public static Color Orchid
        {
            // 218, 112, 214 are hex DA, 70, D6.
            get { return new Color(255, 218, 112, 214); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFEEE8AA.
        /// </summary>
        public static Color PaleGoldenrod
        {
            // 238, 232, 170 are hex EE, E8, AA.
            get { return new Color(255, 238, 232, 170); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF98FB98.
        /// </summary>
        public static Color PaleGreen
        {
            // 152, 251, 152 are hex 98, FB, 98.
            get { return new Color(255, 152, 251, 152); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFAFEEEE.
        /// </summary>
        public static Color PaleTurquoise
        {
            // 175, 238, 238 are hex AF, EE, EE.
            get { return new Color(255, 175, 238, 238); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFDB7093.
        /// </summary>
        public static Color PaleVioletRed
        {
            // 219, 112, 147 are hex DB, 70, 93.
            get { return new Color(255, 219, 112, 147); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFEFD5.
        /// </summary>
        public static Color PapayaWhip
        {
            // 255, 239, 213 are hex FF, EF, D5.
            get { return new Color(255, 255, 239, 213); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFDAB9.
        /// </summary>
        public static Color PeachPuff
        {
            // 255, 218, 185 are hex FF, DA, B9.
            get { return new Color(255, 255, 218, 185); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFCD853F.
        /// </summary>
        public static Color Peru
        {
            // 205, 133, 63 are hex CD, 85, 3F.
            get { return new Color(255, 205, 133, 63); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFC0CB.
        /// </summary>
        public static Color Pink
        {
            // 255, 192, 203 are hex FF, C0, CB.
            get { return new Color(255, 255, 192, 203); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFDDA0DD.
        /// </summary>
        public static Color Plum
        {
            // 221, 160, 221 are hex DD, A0, DD.
            get { return new Color(255, 221, 160, 221); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFB0E0E6.
        /// </summary>
        public static Color PowderBlue
        {
            // 176, 224, 230 are hex B0, E0, E6.
            get { return new Color(255, 176, 224, 230); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF800080.
        /// </summary>
        public static Color Purple
        {
            get { return new Color(255, 128, 0, 128); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFF0000.
        /// </summary>
        public static Color Red
        {
            get { return new Color(255, 255, 0, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFBC8F8F.
        /// </summary>
        public static Color RosyBrown
        {
            // 188, 143, 143 are hex BC, 8F, 8F.
            get { return new Color(255, 188, 143, 143); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF4169E1.
        /// </summary>
        public static Color RoyalBlue
        {
            // 65, 105, 225 are hex 41, 69, E1.
            get { return new Color(255, 65, 105, 225); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF8B4513.
        /// </summary>
        public static Color SaddleBrown
        {
            // 139, 69, 19 are hex 8B, 45, 13.
            get { return new Color(255, 139, 69, 19); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFA8072.
        /// </summary>
        public static Color Salmon
        {
            // 250, 128, 114 are hex FA, 80, 72.
            get { return new Color(255, 250, 128, 114); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFF4A460.
        /// </summary>
        public static Color SandyBrown
        {
            // 244, 164, 96 are hex F4, A4, 60.
            get { return new Color(255, 244, 164, 96); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF2E8B57.
        /// </summary>
        public static Color SeaGreen
        {
            // 46, 139, 87 are hex 2E, 8B, 57.
            get { return new Color(255, 46, 139, 87); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFF5EE.
        /// </summary>
        public static Color SeaShell
        {
            // 255, 245, 238 are hex FF, F5, EE.
            get { return new Color(255, 255, 245, 238); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFA0522D.
        /// </summary>
        public static Color Sienna
        {
            // 160, 82, 45 are hex A0, 52, 2D.
            get { return new Color(255, 160, 82, 45); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFC0C0C0.
        /// </summary>
        public static Color Silver
        {
            // 192 in each colour channel is hex C0.
            get { return new Color(255, 192, 192, 192); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF87CEEB.
        /// </summary>
        public static Color SkyBlue
        {
            // 135, 206, 235 are hex 87, CE, EB.
            get { return new Color(255, 135, 206, 235); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF6A5ACD.
        /// </summary>
        public static Color SlateBlue
        {
            // 106, 90, 205 are hex 6A, 5A, CD.
            get { return new Color(255, 106, 90, 205); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF708090.
        /// </summary>
        public static Color SlateGray
        {
            // 112, 128, 144 are hex 70, 80, 90.
            get { return new Color(255, 112, 128, 144); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFFAFA.
        /// </summary>
        public static Color Snow
        {
            // 255, 250, 250 are hex FF, FA, FA.
            get { return new Color(255, 255, 250, 250); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF00FF7F.
        /// </summary>
        public static Color SpringGreen
        {
            // 0, 255, 127 are hex 00, FF, 7F.
            get { return new Color(255, 0, 255, 127); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF4682B4.
        /// </summary>
        public static Color SteelBlue
        {
            // 70, 130, 180 are hex 46, 82, B4.
            get { return new Color(255, 70, 130, 180); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFD2B48C.
        /// </summary>
        public static Color Tan
        {
            // 210, 180, 140 are hex D2, B4, 8C.
            get { return new Color(255, 210, 180, 140); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF00FFFF.
        /// </summary>
        public static Color Teal
        {
            get { return new Color(255, 0, 255, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFD8BFD8.
        /// </summary>
        public static Color Thistle
        {
            // 216, 191, 216 are hex D8, BF, D8.
            get { return new Color(255, 216, 191, 216); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFF6347.
        /// </summary>
        public static Color Tomato
        {
            // 255, 99, 71 are hex FF, 63, 47.
            get { return new Color(255, 255, 99, 71); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #00FFFFFF.
        /// </summary>
        public static Color Transparent
        {
            // Alpha 0 makes this the only fully see-through entry; its white channels matter only
            // where colours are blended.
            get { return new Color(0, 255, 255, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF40E0D0.
        /// </summary>
        public static Color Turquoise
        {
            // 64, 224, 208 are hex 40, E0, D0.
            get { return new Color(255, 64, 224, 208); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFEE82EE.
        /// </summary>
        public static Color Violet
        {
            // 238, 130, 238 are hex EE, 82, EE.
            get { return new Color(255, 238, 130, 238); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFF5DEB3.
        /// </summary>
        public static Color Wheat
        {
            // 245, 222, 179 are hex F5, DE, B3.
            get { return new Color(255, 245, 222, 179); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFFFFF.
        /// </summary>
        public static Color White
        {
            get { return new Color(255, 255, 255, 255); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFF5F5F5.
        /// </summary>
        public static Color WhiteSmoke
        {
            // 245 in each colour channel is hex F5.
            get { return new Color(255, 245, 245, 245); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FFFFFF00.
        /// </summary>
        public static Color Yellow
        {
            get { return new Color(255, 255, 255, 0); }
        }

        /// <summary>
        /// Gets a system-defined color that has an ARGB value of #FF9ACD32.
        /// </summary>
        public static Color YellowGreen
        {
            // 154, 205, 50 are hex 9A, CD, 32.
            get { return new Color(255, 154, 205, 50); }
        }
        #endregion
    }
}
