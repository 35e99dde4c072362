/*
 * Raise helpers that invoke an event delegate only when a handler is attached, so callers need no
 * null check before raising.
 */
using System;
using System.Diagnostics;

namespace System
{
    public static class EventExtensions
    {
        [DebuggerStepThrough]
        public static void Raise<TSender, TData>(this TypedEventHandler<TSender, EventArgs<TData>> @event, TSender sender, TData data)
        {
            if (null != @event)
                @event.Invoke(sender, new EventArgs<TData>(data));
        }

        [DebuggerStepThrough]
        public static void Raise<TSender, TEventArgs>(this TypedEventHandler<TSender, TEventArgs> @event, TSender sender, TEventArgs args)
          where TEventArgs : EventArgs
        {
            if (null != @event)
                @event(sender, args);
        }

        [DebuggerStepThrough]
        public static void Raise<TEventArgs>(this EventHandler<TEventArgs> @event, Object sender, TEventArgs args)
          where TEventArgs : EventArgs
        {
            if (null != @event)
                @event(sender, args);
        }
    }
}
