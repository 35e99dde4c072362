/*
 * Immutable serializable width and height pair whose equality tolerates differences under 1e-10
 * per axis through IsEqual; its text form puts the Delimeter character between width and height.
 */
using System;
using System.Diagnostics;
using System.Windows;
namespace Pelredex.GraphicsModel
{
    [Serializable]
    internal struct PelredexSize
    {
        internal readonly double Width;
        internal readonly double Height;

        public const char Delimeter = '✕';

        [DebuggerStepThrough]
        internal PelredexSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        [DebuggerStepThrough]
        public PelredexSize(Size size)
        {
            Width = size.Width;
            Height = size.Height;
        }

        /// <summary>
        /// A new zero size on each access.
        /// </summary>
        public static PelredexSize Empty
        {
            get
            {
                return new PelredexSize(0, 0);
            }
        }

        [DebuggerStepThrough]
        public override bool Equals(object obj)
        {
            // Objects that are not a PelredexSize compare unequal; matching ones go through the
            // tolerant == operator.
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
            return x.Width.IsEqual(y.Width) && x.Height.IsEqual(y.Height);
        }

        [DebuggerStepThrough]
        public static bool operator !=(PelredexSize x, PelredexSize y)
        {
            return !(x == y);
        }

        [DebuggerStepThrough]
        public override string ToString()
        {
            // Numbers use the current culture; e.g. width 800 and height 600 give 800✕600.
            return (Width.ToString() + Delimeter + Height.ToString());   
        }
    }
}
