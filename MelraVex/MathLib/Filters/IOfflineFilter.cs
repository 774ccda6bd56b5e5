namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Filter applied to a block of samples.
    /// </summary>
    public interface IOfflineFilter<TIn, TOut>
    {
        /// <summary>
        /// Filters count samples from sourceData[sourceIndex] into destinationData[destinationIndex]
        /// and returns the number of samples written.
        /// </summary>
        int DoFilter(TIn[] sourceData, TOut[] destinationData, int sourceIndex, int destinationIndex, int count);
    }
}
