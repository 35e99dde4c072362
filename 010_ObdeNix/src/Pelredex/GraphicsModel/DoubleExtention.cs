/*
 * Double helpers for layout: Norm clamps negatives to zero, and IsEqual treats values less than
 * 1e-10 apart as equal.
 */
using System;
namespace Pelredex.GraphicsModel
{
    static class DoubleExtention
    {
        const double Eps = 1.0e-10;

        internal static double Norm(this double value)
        {
            if(value < 0.0)
                return 0.0;
            return value;
        }

        internal static bool IsEqual(this double value0, double value1)
        {
            return Math.Abs(value0 - value1) < Eps;
        }
    }
}
