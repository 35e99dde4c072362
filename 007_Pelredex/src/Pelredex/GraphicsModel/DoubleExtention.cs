using System;

namespace Pelredex.GraphicsModel
{
    /// <summary>
    /// doubleの拡張メソッド
    /// </summary>
    static class DoubleExtention
    {
        /// <summary>
        /// double値の0の閾値
        /// </summary>
        private const double Eps = 1e-10;

        /// <summary>
        /// doubleの正規化
        /// doubleが負ならば0を返す
        /// doubleが0以上ならそのまま返す
        /// </summary>
        /// <param name="value">doubleの値</param>
        /// <returns>値</returns>
        internal static double Norm(this double value)
        {
            // Negative lengths become 0, so that subtracting margins or padding never yields a
            // negative size.
            if (value < 0)
                return 0;
            return value;
        }

        /// <summary>
        /// Values closer than 1e-10 count as equal, so rounding noise does not clear AllEq.
        /// </summary>
        internal static bool IsEqual(this double value0, double value1)
        {
            return Math.Abs(value0 - value1) < Eps;
        }
    }
}
