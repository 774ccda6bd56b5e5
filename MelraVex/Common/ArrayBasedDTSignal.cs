/*
 * Presents count samples of an array as an IDTSignal; with copy they go into a new array,
 * otherwise the caller's array is kept and later changes to it show through.
 */
using System;

namespace MelraVex.Common
{
    /// <summary>
    /// A signal over count samples of an array from offset on, copied or shared.
    /// </summary>
    public class ArrayBasedDTSignal<T> : IDTSignal<T>
    {
        private readonly T[] data;
        private readonly int offset;
        private readonly int count;

        public ArrayBasedDTSignal(T[] data, int offset, int count, bool copy)
        {
            if (copy)
            {
                this.data = new T[count];
                Array.Copy(data, offset, this.data, 0, count);
                // The copy starts at index zero, so the stored offset must be zero too.
                offset = 0;
            }
            else
                this.data = data;
            this.offset = offset;
            this.count = count;
        }

        public int Read(int position, T[] destination, int destinationOffset, int length)
        {
            // Clamps to the samples left; count 10, position 8, length 5 copies 2, and a position
            // past the end copies 0.
            int n = Math.Max(0, Math.Min(length, count - position));
            Array.Copy(data, offset + position, destination, destinationOffset, n);
            return n;
        }
    }
}
