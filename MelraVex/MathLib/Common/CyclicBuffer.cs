using System;

namespace MelraVex.MathLib.Common
{
    /// <summary>
    /// Ring buffer of 2^order cells addressed by absolute sample index: index i lives in cell
    /// i mod 2^order. Position is the index the next appended sample gets; it may be negative.
    /// </summary>
    public class CyclicBuffer<T>
    {
        private readonly T[] data;
        private readonly long mask;

        public CyclicBuffer(int order)
        {
            data = new T[1 << order];
            mask = data.Length - 1;
        }

        /// <summary>
        /// The smallest order whose capacity holds length samples.
        /// </summary>
        public static int GetOrder(int length)
        {
            int order = 0;
            while ((1L << order) < length)
                order++;
            return order;
        }

        public static CyclicBuffer<T> FromLength(int length)
        {
            return new CyclicBuffer<T>(GetOrder(length));
        }

        public long Position { get; set; }

        public int Length => data.Length;

        public T this[long index]
        {
            get => data[index & mask];
            set => data[index & mask] = value;
        }

        public void Append(T[] source, int offset, int count)
        {
            for (int i = 0; i < count; i++)
                data[(Position + i) & mask] = source[offset + i];
            Position += count;
        }

        public void Read(long position, T[] destination, int offset, int count)
        {
            for (int i = 0; i < count; i++)
                destination[offset + i] = data[(position + i) & mask];
        }
    }
}
