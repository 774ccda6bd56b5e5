/*
 * Read-only items ordered by key, with counts of keys up to one.
 */
namespace MelraVex.MathLib.AlgorithmsAndDataStructures
{
    public interface IReadOnlyOrderedList<TKey, TItem>
    {
        TItem this[int index] { get; }
        int CountOfLessOrEqual(TKey key);
    }
}
