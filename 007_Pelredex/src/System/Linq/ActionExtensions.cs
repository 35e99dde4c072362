/*
 * Runs an action a given number of times, optionally passing it the zero-based iteration index; a
 * zero or negative count runs nothing.
 */
using System;
using System.Diagnostics;
using System.Linq.Expressions;

namespace System.Linq
{
    public static class ActionExtensions
    {
        [DebuggerStepThrough]
        public static void Times(this Int32 count, Action action)
        {
            for (Int32 i = 0; i < count; i++)
                action();
        }

        public static void Times(this Int32 count, Action<Int32> action)
        {
            for (Int32 i = 0; i < count; i++)
                action(i);
        }
    }
}
