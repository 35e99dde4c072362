/*
 * Holds a width and height pair as a serializable value, built either from two doubles or from a
 * WPF Size. Sizes are compared with a tolerance, through DoubleExtention.IsEqual on each
 * dimension. Equals defers to ==, and != negates it. The text form joins the width and height with
 * the multiplication sign.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace Pelredex.GraphicsModel
{

    [Serializable]
    struct PelredexSize
    {
        public const Char Delimeter = '✕'; // 付加記号（乗算記号）

        internal readonly double Width;
        internal readonly double Height;

        [DebuggerStepThrough]
        internal PelredexSize(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        [DebuggerStepThrough]
        public PelredexSize(Size size)
        {
            this.Width = size.Width;
            this.Height = size.Height;
        }

        public static PelredexSize Empty
        {
            // Same as default(PelredexSize); both fields are zero.
            get { return new PelredexSize(0, 0); }
        }

        [DebuggerStepThrough]
        public override bool Equals(object obj)
        {
            // Any object that is not a PelredexSize, null included, gives false before the cast
            // runs.
            return obj is PelredexSize && this == (PelredexSize)obj;
        }

        [DebuggerStepThrough]
        public override int GetHashCode()
        {
            // Equality uses a tolerance, so sizes that compare equal must share one hash value.
            return 0;
        }
        [DebuggerStepThrough]
        public static bool operator ==(PelredexSize x, PelredexSize y)
        {
            // Both dimensions must pass IsEqual, so a width match alone is not enough.
            return DoubleExtention.IsEqual(x.Width, y.Width) && DoubleExtention.IsEqual(x.Height, y.Height);
        }
        [DebuggerStepThrough]
        public static bool operator !=(PelredexSize x, PelredexSize y)
        {
            return !(x == y);
        }

        [DebuggerStepThrough]
        public override string ToString()
        {
            // Width 3 and height 4 give "3✕4", with each number formatted for the current culture.
            return Width.ToString() + Delimeter.ToString() + Height.ToString();
        }
    }
}
