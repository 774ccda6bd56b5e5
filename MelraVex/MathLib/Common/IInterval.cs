/*
 * Read-only pair of bounds, Begin and End, of an interval.
 */
namespace MelraVex.MathLib.Common
{
    public interface IInterval<T>
    {
        T Begin { get; }
        T End { get; }
    }
}
