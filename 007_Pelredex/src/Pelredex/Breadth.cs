/*
 * Breadth stores a length as a number plus a unit and turns it into pixels only once a screen size
 * is known. Arithmetic and comparison operators keep the unit. They throw when two units differ,
 * or when a plain double is added to a breadth that is not Absolute. The public GetAbsolute(width,
 * height) checks the screen size, wraps it in a PelredexSize and dispatches on Unit. Screen units
 * multiply Value by a screen dimension, and font units multiply it by a size derived from the
 * screen through one of four scaling helpers.
 */
using System;
using Pelredex.GraphicsModel;

namespace Pelredex
{
    /// <summary>
    /// What a Breadth's value counts: plain pixels (Absolute), a share of a screen dimension, or
    /// a multiple of a standard font size.
    /// </summary>
    public enum BreadthUnit
    {
        /// <summary>
        /// Absolute is 0, so default(Breadth) is zero absolute pixels.
        /// </summary>
        Absolute = 0,
        ScreenWidth,
        ScreenHeight,
        MinDim,
        MaxDim,
        Small,
        Medium,
        Large,
        ExtraLarge
    }

    /// <summary>
    /// Breadth structure is used for storing some size in device independent way.
    /// Developer may use breadths as Width, Height, "Window UI part Size" and etc.
    /// <para>
    /// Small thing: breadths work like UoM "meters", When you want to use
    ///  them, you need to transform it to absolute size: [use <code>myBr.</code> <see cref="Breadth.GetAbsolute(double, double)"/>].
    /// </para>
    /// </summary>
    public struct Breadth
    {

        /// <summary>
        /// Base font sizes in pixels: 8, 11, 16 and 24. The screen-based scaling helpers below
        /// multiply these.
        /// </summary>
        const double _standardSmallFontSize = 8;
        const double _standardNormalFontSize = 8 + 3.0f;
        const double _standardLargeFontSize = 8 + 8.0f;
        const double _standardExtraLargeFontSize = 8 + 16.0f;

        public readonly double Value;
        public readonly BreadthUnit Unit;

        public Breadth(double val, BreadthUnit unit)
        {
            Value = val;
            Unit = unit;
        }

        public Breadth(double val)
            : this(val, BreadthUnit.Absolute)
        {
        }

        public Breadth(BreadthUnit unit)
            : this(0, unit)
        {
        }

        /// <summary>
        /// A bare number converts to Absolute, so `Breadth b = 10;` means 10 pixels.
        /// </summary>
        public static implicit operator Breadth(double val)
        {
            return new Breadth(val);
        }

        /// <summary>
        /// Only Absolute converts back, since any other unit has no pixel value until a screen size
        /// is given.
        /// </summary>
        public static explicit operator double(Breadth breadth)
        {
            if (breadth.Unit != BreadthUnit.Absolute)
                throw new InvalidCastException("Breadth unit is not absolute");

            return breadth.Value;
        }

        /// <summary>
        /// Scaling keeps the unit, so 0.5 ScreenWidth * 2 gives 1.0 ScreenWidth.
        /// </summary>
        public static Breadth operator *(Breadth b, double d)
        {
            return new Breadth(b.Value * d, b.Unit);
        }

        public static Breadth operator *(double d, Breadth b)
        {
            return b * d;
        }

        /// <summary>
        /// Division follows double rules, so dividing by 0 yields an infinite or NaN Value rather
        /// than an exception.
        /// </summary>
        public static Breadth operator /(Breadth b, double d)
        {
            return new Breadth(b.Value / d, b.Unit);
        }

        public static Breadth operator +(Breadth b)
        {
            return b;
        }

        public static Breadth operator +(Breadth b1, Breadth b2)
        {
            if (b1.Unit != b2.Unit)
                throw new InvalidOperationException("Breadth units are not the same");

            return new Breadth(b1.Value + b2.Value, b1.Unit);
        }

        /// <summary>
        /// Adding a raw number only makes sense for pixels. For other units the number's meaning
        /// would be ambiguous.
        /// </summary>
        public static Breadth operator +(Breadth b, double d)
        {
            if (b.Unit != BreadthUnit.Absolute)
                throw new InvalidOperationException("Breadth unit is not absolute");

            return new Breadth(b.Value + d, b.Unit);
        }

        public static Breadth operator +(double d, Breadth b)
        {
            return b + d;
        }

        public static Breadth operator -(Breadth b)
        {
            return new Breadth(-b.Value, b.Unit);
        }

        /// <summary>
        /// Subtraction is addition of the negation, so it inherits the same-unit check.
        /// </summary>
        public static Breadth operator -(Breadth b1, Breadth b2)
        {
            return b1 + -b2;
        }

        public static Breadth operator -(Breadth b, double d)
        {
            return b + -d;
        }

        /// <summary>
        /// Goes through d + (-b), so it throws for any non-Absolute b.
        /// </summary>
        public static Breadth operator -(double d, Breadth b)
        {
            return d + -b;
        }

        /// <summary>
        /// Unlike + with a double, this adds 1 in the breadth's own unit without checking, e.g. 0.5
        /// ScreenWidth becomes 1.5 ScreenWidth.
        /// </summary>
        public static Breadth operator ++(Breadth b)
        {
            return new Breadth(b.Value + 1, b.Unit);
        }

        public static Breadth operator --(Breadth b)
        {
            return new Breadth(b.Value - 1, b.Unit);
        }

        /// <summary>
        /// Equality never throws. Different units compare unequal even if they would resolve to the
        /// same pixels, and a NaN Value is unequal to itself.
        /// </summary>
        public static bool operator ==(Breadth b1, Breadth b2)
        {
            return b1.Value == b2.Value && b1.Unit == b2.Unit;
        }

        public static bool operator !=(Breadth b1, Breadth b2)
        {
            return !(b1 == b2);
        }

        public static bool operator >(Breadth b1, Breadth b2)
        {
            if (b1.Unit != b2.Unit)
                throw new InvalidOperationException("Breadth units are not the same");

            return b1.Value > b2.Value;
        }

        /// <summary>
        /// Because &gt; is evaluated first, mixed units throw here too instead of returning false.
        /// </summary>
        public static bool operator >=(Breadth b1, Breadth b2)
        {
            return (b1 > b2) || (b1 == b2);
        }

        /// <summary>
        /// Defined as the negation of &gt;=, so it also throws on mixed units.
        /// </summary>
        public static bool operator <(Breadth b1, Breadth b2)
        {
            return !(b1 >= b2);
        }

        public static bool operator <=(Breadth b1, Breadth b2)
        {
            return !(b1 > b2);
        }

        public override bool Equals(object o)
        {
            return (o is Breadth) && this == ((Breadth)o);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode() ^ Unit.GetHashCode();
        }

        public override string ToString()
        {
            // Produces text such as "0.5$ScreenWidth".
            return Value.ToString() + '$' + Unit.ToString();
        }

        /// <summary>
        /// Multiplies Value by the pixel size of one unit, e.g. 0.5 with a width of 800 gives 400.
        /// </summary>
        internal double GetAbsolute(double unitSize)
        {
            return Value * unitSize;
        }

        internal  double SmallUnit(double screenWidth, double screenHeight)
        {
            // The reference height is the width in portrait, or 3/4 of the height otherwise. For
            // 800x600 it is 450, so the scale is (450/240 + 600/320)/2 = 1.875 and Small = 8 *
            // 1.875 = 15, above the floor of 6.
            var height = (screenWidth < screenHeight) ? screenWidth : screenHeight * 3 / 4;
            var fontSize = Math.Max(_standardSmallFontSize * (Math.Min(screenHeight, height) / 240 + Math.Max(screenHeight, height) / 320) / 2, 6);
            return fontSize;
        }

        internal double NormalUnit(double screenWidth, double screenHeight)
        {
            var height = (screenWidth < screenHeight) ? screenWidth : screenHeight * 3 / 4;
            // Same scale as Small with base 11 and floor 8. For 800x600 this gives 11 * 1.875 =
            // 20.625.
            var fontSize = Math.Max(_standardNormalFontSize * (Math.Min(screenHeight, height) / 240 + Math.Max(screenHeight, height) / 320) / 2, 8);
            return fontSize;
        }

        internal double LargeUnit(double screenWidth, double screenHeight)
        {
            var height = (screenWidth < screenHeight) ? screenWidth : screenHeight * 3 / 4;
            // Base 16 with floor 9. For portrait 480x800 the scale is (480/240 + 800/320)/2 =
            // 2.25, giving 36.
            var fontSize = Math.Max(_standardLargeFontSize * (Math.Min(screenHeight, height) / 240 + Math.Max(screenHeight, height) / 320) / 2, 9);
            return fontSize;
        }

        internal double ExtraUnit(double screenWidth, double screenHeight)
        {
            var height = (screenWidth < screenHeight) ? screenWidth : screenHeight * 3 / 4;
            // Base 24 with no lower bound, so tiny screens can give very small sizes. For 800x600
            // this gives 45.
            var fontSize = _standardExtraLargeFontSize * (Math.Min(screenHeight, height) / 240 + Math.Max(screenHeight, height) / 320) / 2;
            return fontSize;
        }

        /// <summary>
        /// Get "size" presentation in real device.
        /// </summary>
        /// <param name="width"> Set screen width </param>
        /// <param name="height"> Set screen height </param>
        public double GetAbsolute(double width, double height)
        {

            // Rejects zero, negative, infinite and NaN sizes before any unit math runs.
            if (width <= 0 || height <= 0 || double.IsInfinity(width) ||
                double.IsInfinity(height) || double.IsNaN(width) || double.IsNaN(height))
            {
                throw new ArgumentException("The values of width and height must be more than 0 and less then Infinity");
            }

            return GetAbsolute(new PelredexSize(width, height));
        }

        internal double GetAbsolute(PelredexSize screenSize)
        {
            // Each non-Absolute case resolves one unit's pixel size and multiplies it by Value.
            switch (Unit)
            {
                case BreadthUnit.Absolute:
                    return Value;
                case BreadthUnit.ScreenWidth:
                    return GetAbsolute(screenSize.Width);
                case BreadthUnit.ScreenHeight:
                    return GetAbsolute(screenSize.Height);
                case BreadthUnit.MinDim:
                    // For 800x600, 0.1 MinDim resolves to 0.1 * 600 = 60.
                    return GetAbsolute(Math.Min(screenSize.Width, screenSize.Height));
                case BreadthUnit.MaxDim:
                    return GetAbsolute(Math.Max(screenSize.Width, screenSize.Height));
                case BreadthUnit.Small:
                    return GetAbsolute(SmallUnit(screenSize.Width, screenSize.Height));
                case BreadthUnit.Medium:
                    return GetAbsolute(NormalUnit(screenSize.Width, screenSize.Height));
                case BreadthUnit.Large:
                    return GetAbsolute(LargeUnit(screenSize.Width, screenSize.Height));
                case BreadthUnit.ExtraLarge:
                    return GetAbsolute(ExtraUnit(screenSize.Width, screenSize.Height));
            }
            // Reached only for a Unit outside the declared members, such as a value cast from an
            // int. Value is then returned as if it were absolute.
            return Value;
        }
    }
}
