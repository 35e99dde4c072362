/*
 * Extension helpers that test doubles for NaN, infinity and sign, and that swap non-finite or
 * negative values for finite ones. The replacement helpers are chained together, so their results
 * depend on which of them handle NaN.
 */
using System;
using System.Diagnostics;

namespace System
{
	public static class DoubleExtensions
	{
		[DebuggerStepThrough]
		public static Boolean IsNaN (this Double value)
		{ return Double.IsNaN(value); }

		[DebuggerStepThrough]
		public static Boolean IsNotNaN (this Double value)
		{ return !IsNaN(value); }

		[DebuggerStepThrough]
		public static Double ZeroIfNaN (this Double value)
		{ return IsNotNaN(value) ? value : 0.0; }

		[DebuggerStepThrough]
		public static Boolean IsInfinity (this Double value)
		{ return Double.IsInfinity(value); }

		/// <summary>
		/// NaN passes through unchanged and only infinities are clamped; for example, negative
		/// infinity becomes Double.MinValue.
		/// </summary>
		[DebuggerStepThrough]
		public static Double LimitValueIfInfinity (this Double value)
		{ return MinValueIfNegativeInfinity(MaxValueIfPositiveInfinity(value)); }

		[DebuggerStepThrough]
		public static Boolean IsPositiveInfinity (this Double value)
		{ return Double.IsPositiveInfinity(value); }
		
		[DebuggerStepThrough]
		public static Double MaxValueIfPositiveInfinity (this Double value)
		{ return IsPositiveInfinity(value) ? Double.MaxValue : value; }
		
		[DebuggerStepThrough]
		public static Boolean IsNegativeInfinity (this Double value)
		{ return Double.IsNegativeInfinity(value); }
		
		[DebuggerStepThrough]
		public static Double MinValueIfNegativeInfinity (this Double value)
		{ return IsNegativeInfinity(value) ? Double.MinValue : value; }

		/// <summary>
		/// Turns any double into a finite one: NaN becomes 0.0, positive infinity becomes
		/// Double.MaxValue, negative infinity becomes Double.MinValue, and finite values stay as
		/// they are.
		/// </summary>
		[DebuggerStepThrough]
		public static Double ToNumeric (this Double value)
		{ return value.ZeroIfNaN().MaxValueIfPositiveInfinity().MinValueIfNegativeInfinity(); }

		/// <summary>
		/// Any comparison with NaN is false, so NaN is neither negative nor positive, yet
		/// IsNonNegative and IsNonPositive both return true for it; -0.0 also counts as
		/// non-negative.
		/// </summary>
		[DebuggerStepThrough]
		public static Boolean IsNegative (this Double value)
		{ return value < 0.0; }

		[DebuggerStepThrough]
		public static Boolean IsNonNegative (this Double value)
		{ return !IsNegative(value); }

		[DebuggerStepThrough]
		public static Boolean IsPositive (this Double value)
		{ return value > 0.0; }

		[DebuggerStepThrough]
		public static Boolean IsNonPositive (this Double value)
		{ return !IsPositive(value); }

		[DebuggerStepThrough]
		public static Boolean IsFinite (this Double value)
		{ return !IsNotFinite(value); }

		[DebuggerStepThrough]
		public static Boolean IsNotFinite (this Double value)
		{ return IsNaN(value) || IsInfinity(value); }

		/// <summary>
		/// NaN is returned unchanged because IsNegative(NaN) is false.
		/// </summary>
		[DebuggerStepThrough]
		public static Double ZeroIfNegative (this Double value)
		{ return IsNegative(value) ? 0.0 : value; }
	}
}
