/*
 * Adapts a pair of delegates into an IEqualityComparer so dictionaries and sets can use ad hoc
 * equality, with Equals and GetHashCode each forwarding straight to its stored delegate.
 */
using System;

namespace System.Collections.Generic
{
    public class LambdaEqualityComparer<T> : IEqualityComparer<T>
    {
        /// <summary>
        /// Compares by reference identity but hashes with the object's own GetHashCode.
        /// </summary>
        public static readonly LambdaEqualityComparer<T> Default = new LambdaEqualityComparer<T>((T t1, T t2) => ReferenceEquals(t1, t2), (T t) => t.GetHashCode());

        readonly Func<T, T, Boolean> _equalsFn;
        readonly Func<T, Int32> _getHashCodefn;

        public LambdaEqualityComparer(Func<T, T, Boolean> equalsFn, Func<T, Int32> getHashCodeFn)
        {
            _equalsFn = equalsFn;
            _getHashCodefn = getHashCodeFn;
        }

        public Boolean Equals(T x, T y)
        { return _equalsFn(x, y); }

        public Int32 GetHashCode(T obj)
        { return _getHashCodefn(obj); }
    }
}
