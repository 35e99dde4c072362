/*
 * Immutable two-dimensional coordinate used as a child's layout position; ToString joins X and Y
 * with a semicolon.
 */
using System;

namespace Pelredex.GraphicsModel
{
    [Serializable]
    struct PelredexPoint
    {
        internal readonly double X;

        internal readonly double Y;

        internal PelredexPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        {
            return string.Format("{0};{1}", X, Y);
        }
    }
}
