/*
 * Extension methods over sequences that run actions per element, attach keys or indexes, find
 * elements by predicate or by reference identity, pair two sequences, pick extremes by a projected
 * key, compare sequences element by element and guard against null. Yield, Keyed, Unique, Zip and
 * TakeUntil are lazy iterators, while Force, the ForEach overloads, SequenceCompareTo and the
 * MaxBy and MinBy family consume the source at call time. Indexed is built on Keyed with a
 * counting keyer. MaxBy and MinBy delegate to their OrDefault forms and treat a default result as
 * an empty sequence.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace System.Linq
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Wraps one object as a one-element sequence; a null object gives a sequence holding one
        /// null.
        /// </summary>
        [DebuggerStepThrough]
        public static IEnumerable<T> Yield<T>(this T obj)
        {
            yield return obj;
        }

        /// <summary>
        /// Runs eagerly in enumeration order; an exception from act stops the loop at that element.
        /// </summary>
        [DebuggerStepThrough]
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> act)
        {
            foreach(var item in items)
            {
                act(item);
            }
        }

        /// <summary>
        /// The index passed to act starts at 0 and is incremented after each call, so it matches
        /// the element's position.
        /// </summary>
        [DebuggerStepThrough]
        public static void ForEach<T>(this IEnumerable<T> items, Action<T, int> act)
        {
            int i = 0;
            foreach(var item in items)
            {
                act(item, i++);
            }
        }

        /// <summary>
        /// The counter lives in this method's closure rather than in the iterator, so it is not
        /// reset if the returned sequence is enumerated again.
        /// </summary>
        [DebuggerStepThrough]
        public static IEnumerable<KeyValuePair<int, T>> Indexed<T>(this IEnumerable<T> items)
        {
            int count = 0;
            return items.Keyed(i => count++);
        }

        /// <summary>
        /// Lazy: keyer runs for each element only as the result is enumerated, and runs again on
        /// every re-enumeration.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValue>> Keyed<TKey, TValue>(this IEnumerable<TValue> items, Func<TValue, TKey> keyer)
        {
            foreach (var item in items)
            {
                var obj = item;
                yield return new KeyValuePair<TKey, TValue>(keyer(obj), obj);
            }
        }

        /// <summary>
        /// Returns the zero-based position of the first match and stops enumerating there; returns
        /// -1 when nothing matches or the sequence is empty.
        /// </summary>
        [DebuggerStepThrough]
        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            int i = 0;
            foreach(var item in items)
            {
                if (predicate(item))
                    return i;
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Uses item.Equals(elem), so for a reference type a null item throws
        /// NullReferenceException once the sequence has an element.
        /// </summary>
        [DebuggerStepThrough]
        public static int IndexOf<T>(this IEnumerable<T> items, T item)
        {
            return items.IndexOf(elem => item.Equals(elem));
        }

        /// <summary>
        /// Matches t by reference identity, not Equals, and returns the element after its first
        /// occurrence; default when t is absent, is last, or the sequence is empty.
        /// </summary>
        [DebuggerStepThrough]
        public static T Next<T>(this IEnumerable<T> list, T t)
        {
            bool retnext = false;
            foreach (var item in list)
                if (retnext)
                    return item;
            else
                if (ReferenceEquals(item, t))
                    retnext = true;
            return default(T);
        }

        /// <summary>
        /// Returns the element just before the first reference-identical match of t; callers get
        /// default both when t is first and when it is absent.
        /// </summary>
        [DebuggerStepThrough]
        public static T Previous<T>(this IEnumerable<T> list, T t)
        {
            T lastItem = default(T);
            foreach (var item in list)
            {
                if (ReferenceEquals(item, t))
                    return lastItem;

                lastItem = item;
            }
            return default(T);
        }

        /// <summary>
        /// Removes only consecutive duplicates, comparing each element with the last one yielded:
        /// with equality as eq, [1,1,2,1] gives [1,2,1]. The first element is always yielded.
        /// </summary>
        [DebuggerStepThrough]
        public static IEnumerable<T> Unique<T>(this IEnumerable<T> seq, Func<T, T, bool> eq)
        {
            var enumerator = seq.GetEnumerator();
            if (!enumerator.MoveNext())
                yield break;
            var last = enumerator.Current;
            yield return last;
            while (enumerator.MoveNext())
            {
                var e = enumerator.Current;
                if (!eq(last, e))
                {
                    last = e;
                    yield return last;
                }
            }
        }

        /// <summary>
        /// Runs any deferred work once, now, and stores the elements in a list that later
        /// enumerations read.
        /// </summary>
        [DebuggerStepThrough]
        public static IEnumerable<T> Force<T>(this IEnumerable<T> seq)
        {
            return seq.ToList();
        }

        /// <summary>
        /// Unlike Enumerable.Zip, which stops at the shorter input, this throws ArgumentException
        /// as soon as one sequence ends before the other; pairs already yielded stay delivered.
        /// </summary>
        [DebuggerStepThrough]
        public static IEnumerable<TResult> Zip<TFirst, TSecond, TResult>(this IEnumerable<TFirst> seq1, IEnumerable<TSecond> seq2, Func<TFirst, TSecond, TResult> zipper)
        {
            var seq1Enumerator = seq1.GetEnumerator();
            var seq2Enumerator = seq2.GetEnumerator();
            while (true)
            {
                // Both enumerators advance every round, keeping the two sequences in step.
                bool seq1Done = !seq1Enumerator.MoveNext();
                bool seq2Done = !seq2Enumerator.MoveNext();
                if (seq1Done && seq2Done)
                    yield break;

                // The XOR is true when exactly one sequence ended; the reported parameter name is
                // the one that ran out.
                if (seq1Done ^ seq2Done)
                    throw new ArgumentException("Zip for sequences with different length.", seq1Done ? "seq1" : "seq2");

                yield return zipper(seq1Enumerator.Current, seq2Enumerator.Current);
            }
        }

        /// <summary>
        /// Comparer&lt;TKey&gt;.Default throws when it compares two keys of a type that has no
        /// ordering.
        /// </summary>
        [DebuggerStepThrough]
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return source.MaxBy(selector, Comparer<TKey>.Default);
        }

        /// <summary>
        /// Relies on MaxByOrDefault returning default for an empty sequence, and throws
        /// InvalidOperationException whenever the result equals default.
        /// </summary>
        [DebuggerStepThrough]
        public static TSource MaxBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            var ret = source.MaxByOrDefault(selector, comparer);
            if (Equals(ret, default(TSource)))
                throw new InvalidOperationException("Sequence was empty");
            return ret;
        }

        [DebuggerStepThrough]
        public static TSource MaxByOrDefault<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return source.MaxByOrDefault(selector, Comparer<TKey>.Default);
        }

        /// <summary>
        /// Single pass that keeps the best element and its key, so selector runs once per element.
        /// Only a strictly greater key replaces the best, so ties keep the earliest: keys 3,5,5
        /// return the element at position 1.
        /// </summary>
        [DebuggerStepThrough]
        public static TSource MaxByOrDefault<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (selector == null) throw new ArgumentNullException("selector");
            if (comparer == null) throw new ArgumentNullException("comparer");
            // The using block disposes the enumerator even when selector or comparer throws.
            using (IEnumerator<TSource> sourceIterator = source.GetEnumerator())
            {
                if (!sourceIterator.MoveNext())
                    return default(TSource);
                TSource max = sourceIterator.Current;
                TKey maxKey = selector(max);
                while (sourceIterator.MoveNext())
                {
                    TSource candidate = sourceIterator.Current;
                    TKey candidateProjected = selector(candidate);
                    if (comparer.Compare(candidateProjected, maxKey) > 0)
                    {
                        max = candidate;
                        maxKey = candidateProjected;
                    }
                }
                return max;
            }
        }

        [DebuggerStepThrough]
        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return source.MinBy(selector, Comparer<TKey>.Default);
        }

        /// <summary>
        /// Throws InvalidOperationException whenever MinByOrDefault returns default, which is its
        /// result for an empty sequence.
        /// </summary>
        [DebuggerStepThrough]
        public static TSource MinBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            var ret = source.MinByOrDefault(selector, comparer);
            if (Equals(ret, default(TSource)))
                throw new InvalidOperationException("Sequence was empty");
            return ret;
        }

        [DebuggerStepThrough]
        public static TSource MinByOrDefault<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector)
        {
            return source.MinByOrDefault(selector, Comparer<TKey>.Default);
        }

        /// <summary>
        /// Mirror of MaxByOrDefault with the comparison reversed; a strictly smaller key is needed
        /// to replace the best, so keys 4,2,2 return the element at position 1.
        /// </summary>
        [DebuggerStepThrough]
        public static TSource MinByOrDefault<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector, IComparer<TKey> comparer)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (selector == null) throw new ArgumentNullException("selector");
            if (comparer == null) throw new ArgumentNullException("comparer");
            using (IEnumerator<TSource> sourceIterator = source.GetEnumerator())
            {
                if (!sourceIterator.MoveNext())
                    return default(TSource);
                TSource min = sourceIterator.Current;
                TKey minKey = selector(min);
                while (sourceIterator.MoveNext())
                {
                    TSource candidate = sourceIterator.Current;
                    TKey candidateProjected = selector(candidate);
                    if (comparer.Compare(candidateProjected, minKey) < 0)
                    {
                        min = candidate;
                        minKey = candidateProjected;
                    }
                }
                return min;
            }
        }

        /// <summary>
        /// Lexicographic comparison: the first unequal pair decides, and when one sequence is a
        /// prefix of the other the longer is greater. [1,2] against [1,3] gives 2.CompareTo(3),
        /// which is negative; [1,2] against [1] gives 1; equal sequences give 0.
        /// </summary>
        [DebuggerStepThrough]
        public static int SequenceCompareTo<T>(this IEnumerable<T> seq1, IEnumerable<T> seq2) where T : IComparable<T>
        {
            var diff1 = seq1.GetEnumerator();
            var diff2 = seq2.GetEnumerator();
            int ret = 0;
            while (ret == 0)
            {
                bool check1 = diff1.MoveNext();
                bool check2 = diff2.MoveNext();
                // If both ran out the sequences are equal and ret stays 0; otherwise the one that
                // still has elements counts as larger.
                if (!check1 || !check2)
                {
                    if (!check1 && !check2)
                        break;
                    else
                        ret = check1 ? 1 : -1;
                    break;
                }
                else
                    ret = diff1.Current.CompareTo(diff2.Current);
            }
            return ret;
        }

        /// <summary>
        /// Null counts as empty; otherwise Any checks for a first element, which starts an
        /// enumeration of the source.
        /// </summary>
        [DebuggerStepThrough]
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source != null ? !source.Any() : true;
        }

        /// <summary>
        /// Yields elements up to, but not including, the first one for which cond is true:
        /// [1,2,5,3] with cond x &gt; 4 gives [1,2].
        /// </summary>
        [DebuggerStepThrough]
        public static IEnumerable<T> TakeUntil<T>(this IEnumerable<T> source, Predicate<T> cond)
        {
            return source.TakeWhile(e => !cond(e));
        }

        /// <summary>
        /// Lets callers enumerate a possibly null sequence without checking for null.
        /// </summary>
        [DebuggerStepThrough]
        public static IEnumerable<T> EmptyIfDefault<T>(this IEnumerable<T> items)
        {
            return items ?? Enumerable.Empty<T>();
        }

        [DebuggerStepThrough]
        public static System.Collections.IEnumerable EmptyIfDefault(this System.Collections.IEnumerable items)
        {
            return items ?? Enumerable.Empty<object>();
        }

        /// <summary>
        /// Finds the element by counting predicate calls against the zero-based index; First throws
        /// InvalidOperationException when the index is negative or past the end.
        /// </summary>
        [DebuggerStepThrough]
        public static T Get<T>(this IEnumerable<T> items, int index)
        {
            int count = 0;
            return items.First(i => count++ == index);
        }
    }
}
