/*
 * Keeps a normalized list of half-open intervals. The constructor sorts the input by Begin, drops
 * empty intervals and merges each overlapping or touching interval into the last kept one. Set
 * difference walks both sorted lists in one pass and sends its result through the same
 * constructor. The list is not changed after construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MelraVex.MathLib.Common
{
    /// <summary>
    /// A set of half-open intervals [Begin, End), kept sorted, disjoint and without empty
    /// members; touching or overlapping intervals are joined.
    /// </summary>
    public class HalfOpenIntervalSet<T> : IReadOnlyList<Interval<T>> where T : IComparable<T>
    {
        private readonly List<Interval<T>> items = new List<Interval<T>>();

        public HalfOpenIntervalSet()
        {
        }

        public HalfOpenIntervalSet(IEnumerable<Interval<T>> intervals)
        {
            var sorted = new List<Interval<T>>(intervals);
            // The merge below keeps the larger End, so the order among equal Begins does not
            // matter.
            sorted.Sort((a, b) => a.Begin.CompareTo(b.Begin));
            foreach (var x in sorted)
            {
                if (x.End.CompareTo(x.Begin) <= 0)
                    continue;
                int last = items.Count - 1;
                // Touching counts as joined: [1,3) and [3,5) become [1,5), since Begin 3 is not
                // above End 3.
                if (last >= 0 && x.Begin.CompareTo(items[last].End) <= 0)
                {
                    if (x.End.CompareTo(items[last].End) > 0)
                        items[last] = new Interval<T>(items[last].Begin, x.End);
                }
                else
                    items.Add(x);
            }
        }

        public int Count => items.Count;

        public Interval<T> this[int index] => items[index];

        public static explicit operator HalfOpenIntervalSet<T>(Interval<T> interval)
        {
            return new HalfOpenIntervalSet<T>(new[] { interval });
        }

        /// <summary>
        /// The points of a that are not in b.
        /// </summary>
        public static HalfOpenIntervalSet<T> operator -(HalfOpenIntervalSet<T> a, HalfOpenIntervalSet<T> b)
        {
            var result = new List<Interval<T>>();
            int j = 0;
            foreach (var x in a.items)
            {
                T begin = x.Begin;
                // Intervals of b ending at or before begin cannot cut this or any later item of a,
                // because a is sorted and disjoint, so j only moves forward.
                while (j < b.items.Count && b.items[j].End.CompareTo(begin) <= 0)
                    j++;
                for (int k = j; k < b.items.Count && b.items[k].Begin.CompareTo(x.End) < 0; k++)
                {
                    if (b.items[k].Begin.CompareTo(begin) > 0)
                        result.Add(new Interval<T>(begin, b.items[k].Begin));
                    // Example: a = [0,10) and b = {[2,4), [6,8)} give [0,2) and [4,6) here, then
                    // [8,10) after the loop.
                    if (b.items[k].End.CompareTo(begin) > 0)
                        begin = b.items[k].End;
                }
                if (begin.CompareTo(x.End) < 0)
                    result.Add(new Interval<T>(begin, x.End));
            }
            return new HalfOpenIntervalSet<T>(result);
        }

        public IEnumerator<Interval<T>> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
