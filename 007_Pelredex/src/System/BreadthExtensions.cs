/*
 * Extension methods that test and normalise a Breadth by its Value while keeping its Unit. The
 * ...If... methods each replace one special value: NaN with the Breadth built from the unit alone,
 * positive infinity with double.MaxValue, negative infinity with double.MinValue. ToNumeric chains
 * all three. The sign tests compare against that unit-only Breadth through Breadth's own
 * operators.
 */
using System;
using Pelredex;

namespace System
{
    public static class BreadthExtensions
    {
        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsNaN(this Breadth value) => Double.IsNaN(value.Value);
        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsNotNaN(this Breadth value) => !value.IsNaN();
        [System.Diagnostics.DebuggerStepThrough]
        public static Breadth ZeroIfNaN(this Breadth value)
            => value.IsNotNaN()
                ? value
                : new Breadth(value.Unit);

        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsInfinity(this Breadth value) => Double.IsInfinity(value.Value);
        [System.Diagnostics.DebuggerStepThrough]
        public static Breadth LimitValueIfInfinity(this Breadth value)
            => value.MaxValueIfPositiveInfinity()
                .MinValueIfNegativeInfinity();

        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsPositiveInfinity(this Breadth value) => Double.IsPositiveInfinity(value.Value);
        [System.Diagnostics.DebuggerStepThrough]
        public static Breadth MaxValueIfPositiveInfinity(this Breadth value)
            => value.Value.IsPositiveInfinity()
                ? new Breadth(Double.MaxValue, value.Unit)
                : value;

        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsNegativeInfinity(this Breadth value) => Double.IsNegativeInfinity(value.Value);
        [System.Diagnostics.DebuggerStepThrough]
        public static Breadth MinValueIfNegativeInfinity(this Breadth value)
            => value.Value.IsNegativeInfinity()
                ? new Breadth(Double.MinValue, value.Unit)
                : value;

        [System.Diagnostics.DebuggerStepThrough]
        public static Breadth ToNumeric(this Breadth value)
            => value.ZeroIfNaN()
                .MaxValueIfPositiveInfinity()
                .MinValueIfNegativeInfinity();

        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsNegative(this Breadth value)
            => value < new Breadth(value.Unit);
        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsNonNegative(this Breadth value)
            => !value.IsNegative();

        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsPositive(this Breadth value)
            => value > new Breadth(value.Unit);
        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsNonPositive(this Breadth value)
            => !value.IsPositive();

        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsFinite(this Breadth value)
            => !value.IsNotFinite();
        [System.Diagnostics.DebuggerStepThrough]
        public static bool IsNotFinite(this Breadth value)
            => value.IsNaN() || value.IsInfinity();

        [System.Diagnostics.DebuggerStepThrough]
        public static Breadth ZeroIfNegative(this Breadth value)
            => value.IsNonNegative()
                ? value
                : new Breadth(value.Unit);
    }
}
