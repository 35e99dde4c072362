/*
 * Immutable margin or padding with four sides that also records whether all sides are equal and,
 * if so, their shared value.
 */
using System.Diagnostics;

namespace Pelredex.GraphicsModel
{
    struct PelredexThickness
    {
        internal readonly double Left;

        internal readonly double Top;

        internal readonly double Right;

        internal readonly double Bottom;

        /// <summary>
        /// True when Top, Right and Bottom each match Left within the IsEqual tolerance; the
        /// single-value constructor always sets it.
        /// </summary>
        internal readonly bool AllEq;

        /// <summary>
        /// Holds the common side value when AllEq is true, otherwise -1.
        /// </summary>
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

            AllEq = Left.IsEqual(Top) && Left.IsEqual(Right) && Left.IsEqual(Bottom);

            if (AllEq)
            {
                All = Left;
                return;
            }
           
            All = -1;
        }

        [DebuggerStepThrough]
        public override string ToString()
        {
            // Prints a single number when all sides are equal, otherwise left;top;right;bottom.
            if (!AllEq)
                return
                     Left + ";" +
                      Top + ";" +
                    Right + ";" +
                   Bottom;
            return All.ToString();
        }
    }
}
