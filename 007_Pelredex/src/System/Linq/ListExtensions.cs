using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace System.Linq
{
    public static class ListExtensions
    {
        [DebuggerStepThrough]
        public static void ForEach<T>(this IList<T> list, Action<T> action)
        {
            foreach (var item in list)
                action(item);
        }

        // Replace the first occurrence of item1 in the list with item2
        [DebuggerStepThrough]
        public static void Replace<T>(this IList<T> list, T item1, T item2)
        {
            list[list.IndexOf(item1)] = item2;
        }

        // Remove the elements from this list that the comparator function returns true
        [DebuggerStepThrough]
        public static void Remove<T>(this IList<T> list, Func<T, bool> comparator)
        {
            // Decrementing i after RemoveAt re-checks the element that moved into the freed slot,
            // so consecutive matches are all removed.
            for (int i = 0; i < list.Count; i++)
            {
                if (comparator(list[i]))
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
        }

        // Remove the first element from this list that the comparator function returns true
        [DebuggerStepThrough]
        public static void RemoveFirst<T>(this IList<T> list, Func<T, bool> comparator)
        {
            var index = list.IndexOf(comparator);
            if (index >= 0)
                list.RemoveAt(index);
        }

        // Append the specified elements to this list
        [DebuggerStepThrough]
        public static void Append<TElement>(this IList<TElement> target, IEnumerable<TElement> source)
        {
            source.ForEach(target.Add);
        }

        // Insert the specified elements to this list at the specified index
        [DebuggerStepThrough]
        public static void InsertRange<TDestinationElement, TSourceElement>(this IList<TDestinationElement> dest, int index, IEnumerable<TSourceElement> source)
            where TSourceElement : TDestinationElement
        {
            source.ForEach(x => dest.Insert(index++, x));
        }

        // Insert the specified element after the first 'where' element 
        [DebuggerStepThrough]
        public static void InsertAfter<TElement>(this IList<TElement> list, TElement where, TElement what)
        {
            // A null where inserts at the front. When where is absent, IndexOf gives -1, so +1
            // also lands at 0.
            int i = where == null ? 0 : list.IndexOf(where) + 1;
            list.Insert(i, what);
        }

        // Insert the specified elements after the first 'where' element 
        [DebuggerStepThrough]
        public static void InsertRangeAfter<TTarget, TSource>(this IList<TTarget> list, TTarget where, IEnumerable<TSource> ts)
            where TSource : TTarget
        {
            int i = where == null ? 0 : list.IndexOf(where) + 1;
            list.InsertRange(i, ts);
        }

        // Insert the specified value in sorted order
        [DebuggerStepThrough]
        public static void InsertSorted<TKey, TElement>(this IList<TElement> list, Func<TElement, TKey> keySelector, IComparer<TKey> comparer, TElement what)
        {
            var compare = keySelector(what);
            int insertionPoint = list.IndexOf(e => comparer.Compare(keySelector(e), compare) > 0);
            list.Insert(insertionPoint == -1 ? list.Count : insertionPoint, what);
        }

        [DebuggerStepThrough]
        public static bool IsNullOrEmpty<T>(this IList<T> source)
        {
            return source != null ? !source.Any() : true;
        }
    }
}
