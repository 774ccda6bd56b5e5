/*
 * Immutable interval whose Begin and End are fixed by the constructor.
 */
namespace MelraVex.MathLib.Common
{
    public class Interval<T> : IInterval<T>
    {
        public Interval(T begin, T end)
        {
            Begin = begin;
            End = end;
        }

        public T Begin { get; }

        public T End { get; }
    }
}
