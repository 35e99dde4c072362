/*
 * Memoizes a one-argument function in a dictionary guarded by a lock. The function runs outside
 * the lock, so concurrent callers may compute the same key more than once.
 */
using System;
using System.Collections.Generic;

namespace System.Collections.Specialized
{
    public class Apply1Cacher<TArg, TResult>
    {
        readonly Func<TArg, TResult> _f;
        Dictionary<TArg, TResult> _cache;

        public Apply1Cacher(Func<TArg, TResult> f)
        {
            _f = f;
            Reset();
        }

        public TResult Get(TArg a)
        {
            TResult r;
            // Working on a local copy means a Reset during this call leaves the call reading and
            // writing the old dictionary.
            var cache = _cache;
            bool found;
            lock (cache) { found = cache.TryGetValue(a, out r); }
            if (!found) {
                r = _f(a);
                lock (cache) {
                    TResult r2;
                    // The first stored result wins, so every caller for a key gets the same value.
                    if (!cache.TryGetValue(a, out r2)) {
                        cache[a] = r;
                    } else {
                        r = r2;
                    }
                }
            }
            return r;
        }

        public void Reset()
        { _cache = new Dictionary<TArg, TResult>(); }
    }

    public static class Pair
    {
        public static Pair<T1, T2> New<T1, T2>(T1 t1, T2 t2)
        { return new Pair<T1, T2>(t1, t2); }
    }
}
