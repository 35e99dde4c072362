/*
 * Immutable serializable 2D point of doubles; ToString writes X and Y separated by a semicolon.
 */
using System;
namespace Pelredex.GraphicsModel
{
    [Serializable]
    internal struct PelredexPoint
    {
        internal PelredexPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        internal readonly double X;
        internal readonly double Y;

        public override string ToString()
        {
            return string.Format(X.ToString() + ";" + Y.ToString());
        }
    }
}
