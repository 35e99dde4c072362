/*
 * Null and empty checks written as extension methods, so they can be called on a null receiver
 * without throwing, plus an int sentinel for no value.
 */
using System.Diagnostics;

namespace System
{
    public static class NullExtensions
    {
        /// <summary>
        /// An int that stands for no value.
        /// </summary>
        public const int NULL_INT = -1;

        [DebuggerStepThrough]
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }
        [DebuggerStepThrough]
        public static bool IsNull<T>(this T value) where T : class
        {
            return value == null;
        }

        [DebuggerStepThrough]
        public static bool IsNotNull<T>(this T value) where T : class
        {
            return !value.IsNull();
        }
    }
}
