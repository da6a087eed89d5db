/*
 * Provides lazy helpers for sequences that are already sorted by the given comparer. Merge
 * interleaves two such sequences, CheapDistinct drops runs of adjacent equal items, and
 * DistinctMerge chains them into a sorted union. Nothing is sorted here, so unsorted input can
 * yield unsorted output with duplicates left in. Because the work runs inside iterators, the null
 * checks fire only when enumeration starts, not at the call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types
{
    public static class CollectionHelper
    {
        public static IEnumerable<T1> CheapDistinct<T1>(IEnumerable<T1> source)
        {
            return CheapDistinct(source, Comparer<T1>.Default);
        }

        /// <summary>
        /// Yields the first item of each run the comparer calls equal. Only neighbours are
        /// compared, so [1,2,1] comes back unchanged, and an empty source yields nothing.
        /// </summary>
        public static IEnumerable<T1> CheapDistinct<T1>(IEnumerable<T1> source, IComparer<T1> comparer)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (comparer == null) throw new ArgumentNullException("comparer");
            using (var sorted = source.GetEnumerator())
            {
                if (sorted.MoveNext())
                {
                    var last = sorted.Current;
                    while (sorted.MoveNext())
                    {
                        if (comparer.Compare(last, sorted.Current) == 0) continue;
                        yield return last;
                        last = sorted.Current;
                    }
                    yield return last;
                }
            }
        }

        public static IEnumerable<T1> Merge<T1>(IEnumerable<T1> source1, IEnumerable<T1> source2)
        {
            return Merge(source1, source2, Comparer<T1>.Default);
        }

        /// <summary>
        /// When the current items compare equal, the one from source1 is yielded and both sides
        /// advance, so a matching pair yields one item. Once either side runs out, the rest of the
        /// other is copied unchanged.
        /// </summary>
        public static IEnumerable<T1> Merge<T1>(IEnumerable<T1> source1, IEnumerable<T1> source2, IComparer<T1> comparer)
        {
            if (source1 == null) throw new ArgumentNullException("source1");
            if (source2 == null) throw new ArgumentNullException("source2");
            if (comparer == null) throw new ArgumentNullException("comparer");

            using (var e1 = source1.GetEnumerator())
            using (var e2 = source2.GetEnumerator())
            {
                bool v1 = e1.MoveNext();
                bool v2 = e2.MoveNext();

                while (v1 && v2)
                {
                    int result = comparer.Compare(e1.Current, e2.Current);
                    if (result < 0)
                    {
                        yield return e1.Current;
                        v1 = e1.MoveNext();
                    }
                    else if (result > 0)
                    {
                        yield return e2.Current;
                        v2 = e2.MoveNext();
                    }
                    else
                    {
                        yield return e1.Current;
                        v1 = e1.MoveNext();
                        v2 = e2.MoveNext();
                    }
                }

                while (v1)
                {
                    yield return e1.Current;
                    v1 = e1.MoveNext();
                }

                while (v2)
                {
                    yield return e2.Current;
                    v2 = e2.MoveNext();
                }
            }
        }

        public static IEnumerable<T1> DistinctMerge<T1>(IEnumerable<T1> source1, IEnumerable<T1> source2)
        {
            return DistinctMerge(source1, source2, Comparer<T1>.Default);
        }

        public static IEnumerable<T1> DistinctMerge<T1>(this IEnumerable<T1> source1, IEnumerable<T1> source2, IComparer<T1> comparer)
        {
            // Merging [1,2,2,5] with [2,3] gives 1,2,2,3,5, because only the first 2 pairs with
            // the right-hand 2; CheapDistinct then reduces this to 1,2,3,5.
            return CheapDistinct(Merge(source1, source2, comparer), comparer);
        }
    }
}
