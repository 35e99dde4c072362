using System.Drawing;
using System.Threading;
using Pelredex.GraphicsModel;

namespace Pelredex.Graphics
{
    /// <summary>
    /// Provides method for measuring text size.
    /// </summary>
    public static class FontMetrics
    {
        private static readonly System.Drawing.Graphics MeasureGraphics;
        /// <summary>
        /// SpinLock is a struct, so this field must stay non-readonly; otherwise Enter and Exit
        /// would act on copies and never exclude anything.
        /// </summary>
        private static SpinLock _lock;

        /// <summary>
        /// A 1x1 bitmap provides a Graphics surface used only for measuring; nothing is drawn.
        /// </summary>
        static FontMetrics()
        {
            var dummybmp = new Bitmap(1, 1);
            MeasureGraphics = System.Drawing.Graphics.FromImage(dummybmp);
        }

        /// <summary>
        /// Returns the width and height of a specified text.
        /// </summary>
        /// <param name="text">String to measure.</param>
        /// <param name="font">Font definition for the text.</param>
        /// <returns>Required size.</returns>
        public static Size Measure(string text, Font font, Size screenSize)
        {
            // Infinite bounds let the text lay out without any width or height limit.
            return Measure(text, font, new Size(double.PositiveInfinity, double.PositiveInfinity), screenSize);
        }

        /// <summary>
        /// Returns the width and height of a specified text within a rectangle.
        /// </summary>
        /// <param name="text">String to measure.</param>
        /// <param name="font">Font definition for the text.</param>
        /// <param name="size">Rectangle to measure within.</param>
        /// <returns>Required size.</returns>
        public static Size Measure(string text, Font font, Size size, Size screenSize)
        {
            return Measure(text, font, size, false, screenSize);
        }

        /// <summary>
        /// Returns the width and height of a specified text within a rectangle.
        /// </summary>
        /// <param name="text">String to measure.</param>
        /// <param name="font">Font definition for the text.</param>
        /// <param name="size">Rectangle to measure within.</param>
        /// <param name="singleLine">Specifies whether the text is single line or can be wrapped.</param>
        /// <returns>Required size.</returns>
        public static Size Measure(string text, Font font, Size size, bool singleLine, Size screenSize)
        {
            // MeasureString gives a zero size for empty text, so a single space is measured to get
            // one line's height.
            if (text == null || text == "")
                text = " ";
            var format = new System.Drawing.StringFormat();
            format.Trimming = StringTrimming.EllipsisCharacter;
            if (singleLine)
            {
                format.FormatFlags = System.Drawing.StringFormatFlags.NoWrap;
            }
            bool gotLock = false;
            try
            {
                // GDI+ Graphics objects are not thread-safe, so calls on the shared surface are
                // serialised.
                _lock.Enter(ref gotLock);
                return MetricsHelper.FromGdi(MeasureGraphics.MeasureString(text, font.GetGdiFont(new PelredexSize(screenSize.Width, screenSize.Height)), new SizeF((float) size.Width, (float) size.Height), format));
            }
            finally
            {
                // The lock is released only if Enter actually acquired it.
                if (gotLock)
                {
                    _lock.Exit();
                }
            }
        }
    }
}
