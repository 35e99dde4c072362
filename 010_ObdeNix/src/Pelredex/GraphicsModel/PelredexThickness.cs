/*
 * Immutable four-sided spacing that records whether all sides are equal within tolerance, so
 * ToString can print a single number.
 */
using System.Diagnostics;
namespace Pelredex.GraphicsModel
{
    internal struct PelredexThickness
    {
        internal readonly double Left;
        internal readonly double Top;
        internal readonly double Right;
        internal readonly double Bottom;
        /// <summary>
        /// AllEq and All go together: All holds the shared value when AllEq is true and -1
        /// otherwise.
        /// </summary>
        internal readonly bool AllEq;
        internal readonly double All;


        [DebuggerStepThrough]
        internal PelredexThickness(double all)
        {
            AllEq = true;
            All = Left = Right = Top = Bottom = all;
        }

        [DebuggerStepThrough]
        internal PelredexThickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            // Each side is compared with Left, so near-equal sides such as 2 and 2 + 1e-12 still
            // count as all equal.
            AllEq = Left.IsEqual(Top) && Left.IsEqual(Right) && Left.IsEqual(Bottom);
            if(AllEq)
                All = Left;
            else
                All = -1;
        }

        [DebuggerStepThrough]
        public override string ToString()
        {
            if(AllEq)
                return All.ToString();
            // Unequal sides print as left;top;right;bottom, e.g. 1;2;1;2.
            return Left.ToString() + ";" + Top.ToString() + ";" + Right.ToString() + ";" + Bottom.ToString();
        }
    }
}
