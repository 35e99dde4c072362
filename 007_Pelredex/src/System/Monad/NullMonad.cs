/*
 * Null-guarded chaining helpers run a function or action on the receiver only when it is non-null,
 * or when a Nullable has a value. Otherwise they return a fallback or do nothing. With falls back
 * to default(TResult) or to a caller-supplied value, and WithStruct wraps a struct result in a
 * Nullable, so a null receiver stays distinguishable from a computed default.
 */
namespace System.Monad
{
    public static class NullMonad
    {
        public static TResult With<TInput, TResult>(this TInput o, Func<TInput, TResult> evaluator)
            where TInput : class
        {
            if (o != null)
                return evaluator(o);
            return default(TResult);
        }

        public static void DoWith<TInput>(this TInput o, Action<TInput> action)
            where TInput : class
        {
            if (o == null) return;
            action(o);
        }

        public static void DoWith<TInput>(this TInput? o, Action<TInput> action)
            where TInput : struct
        {
            if (!o.HasValue) return;
            action(o.Value);
        }

        public static TResult? WithStruct<TInput, TResult>(this TInput o, Func<TInput, TResult> evaluator)
            where TInput : class
            where TResult : struct
        {
            if (o == null) return null;
            return evaluator(o);
        }

        public static TResult? WithStruct<TInput, TResult>(this TInput? o, Func<TInput, TResult> evaluator)
            where TInput : struct
            where TResult : struct
        {
            if (o == null) return null;
            return evaluator(o.Value);
        }

        /// <summary>
        /// The caller evaluates failureValue before the call, even when o is not null.
        /// </summary>
        public static TResult With<TInput, TResult>(this TInput o, Func<TInput, TResult> evaluator, TResult failureValue)
            where TInput : class
        {
            if (o != null)
                return evaluator(o);
            return failureValue;
        }
    }
}
