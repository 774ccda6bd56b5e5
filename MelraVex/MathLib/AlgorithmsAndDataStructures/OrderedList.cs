using System;
using System.Collections.Generic;

namespace MelraVex.MathLib.AlgorithmsAndDataStructures
{
    /// <summary>
    /// Items kept in ascending order of the key that keySelector gives; equal keys keep their
    /// order of adding.
    /// </summary>
    public class OrderedList<TKey, TItem> : IReadOnlyOrderedList<TKey, TItem>
    {
        private readonly Func<TItem, TKey> keySelector;
        private readonly Comparer<TKey> comparer = Comparer<TKey>.Default;
        private readonly List<TItem> items = new List<TItem>();

        public OrderedList(Func<TItem, TKey> keySelector)
        {
            this.keySelector = keySelector;
        }

        public int Count => items.Count;

        public TItem this[int index] => items[index];

        public void Add(TItem item)
        {
            items.Insert(CountOfLessOrEqual(keySelector(item)), item);
        }

        /// <summary>
        /// The number of items whose key is not greater than key, found by binary search.
        /// </summary>
        public int CountOfLessOrEqual(TKey key)
        {
            int lo = 0, hi = items.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (comparer.Compare(keySelector(items[mid]), key) <= 0)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }
    }
}
