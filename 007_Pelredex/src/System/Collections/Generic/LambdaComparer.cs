/*
 * Wraps a Func<T,T,int> as an IComparer<T> and forwards each Compare call to it. The static Create
 * has its own type parameter, so the T used to reach it plays no part.
 */
using System;
using System.Collections.Generic;

namespace System.Collections.Generic
{
    public class LambdaComparer<T> : IComparer<T>
    {
        private readonly Func<T, T, int> _compareFn;
        public LambdaComparer(Func<T, T, int> fn)
        {
            _compareFn = fn;
        }
        public int Compare(T x, T y)
        {
            return _compareFn(x, y);
        }
        public static LambdaComparer<TC> Create<TC>(Func<TC, TC, int> fn)
        {
            return new LambdaComparer<TC>(fn);
        }
    }
}
