/*
 * Adds sequence helpers: an in-place list sort by a derived key, a filter that keeps only items of
 * one reference type, and a pass-through that checks a cancellation token before each element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace MeldaRix.Sync.MigrationEngine.Extensions
{
    public static class CollectionExtension
    {
        public static List<TElement> Sort<TElement, TKey>(this List<TElement> list, Func<TElement, TKey> key)
    where TKey : IComparable<TKey>
        {
            // The key is computed again for both items on every comparison, and List.Sort is
            // unstable, so elements with equal keys may change order.
            var comparer = new ComparerFunc<TElement>((x, y) => key(x).CompareTo(key(y)));
            list.Sort(comparer);
            return list;
        }

        private class ComparerFunc<T> : IComparer<T>
        {
            private readonly Func<T, T, int> _compare;

            public ComparerFunc(Func<T, T, int> compare)
            {
                _compare = compare;
            }

            public int Compare(T x, T y)
            {
                return _compare(x, y);
            }
        }

        public static IEnumerable<T> WhereType<T>(this IEnumerable seq) where T : class
        {
            // A null sequence yields nothing instead of throwing, and null items or items of other
            // types are skipped.
            if (seq == null)
                yield break;

            foreach (var item in seq)
            {
                var converted = item as T;
                if (converted != null)
                    yield return converted;
            }
        }

        public static IEnumerable<T> WithCancellation<T>(this IEnumerable<T> source, CancellationToken cancellation)
        {
            foreach (var element in source)
            {
                // The token is checked before each yield, so cancellation surfaces on the
                // consumer's next MoveNext.
                cancellation.ThrowIfCancellationRequested();

                yield return element;
            }
        }
    }
}
