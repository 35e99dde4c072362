/*
 * Carries one typed value as event data, and the value can still be set after construction.
 */
using System.Diagnostics;

namespace System
{
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; set; }

        [DebuggerStepThrough]
        public EventArgs(T t)
        { Value = t; }
    }
}
