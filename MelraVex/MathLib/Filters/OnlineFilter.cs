namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Streaming filter: every call continues the signal of the previous calls, and the state
    /// between samples is kept inside the filter.
    /// </summary>
    public abstract class OnlineFilter<TIn, TOut>
    {
        /// <summary>
        /// Delay of the output relative to the input, in samples, as declared by the filter.
        /// </summary>
        public double TimeDelay { get; protected set; }

        /// <summary>
        /// Filters count samples from sourceData[sourceIndex] into destinationData[destinationIndex]
        /// and returns the number of samples written.
        /// </summary>
        public abstract int DoFilter(
            TIn[] sourceData, TOut[] destinationData,
            int sourceIndex, int destinationIndex, int count);

        /// <summary>
        /// Same index in source and destination.
        /// </summary>
        public int DoFilter(TIn[] sourceData, TOut[] destinationData, int index, int count)
        {
            return DoFilter(sourceData, destinationData, index, index, count);
        }

        /// <summary>
        /// Whole source array into the start of the destination (may be the same array).
        /// </summary>
        public int DoFilter(TIn[] sourceData, TOut[] destinationData)
        {
            return DoFilter(sourceData, destinationData, 0, 0, sourceData.Length);
        }
    }
}
