namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Zero-phase block filter: the block is run forward and then backward through the same
    /// filter. Before that it is extended on both sides by LengthOfTransientZone extrapolated
    /// samples, so that the start-up transients of the two passes fall outside the data.
    /// </summary>
    public abstract class DoublePassFilter<T> : IOfflineFilter<T, T>
    {
        /// <summary>
        /// Number of extrapolated samples added on each side of a block.
        /// </summary>
        public int LengthOfTransientZone { get; set; }

        public abstract int DoFilter(T[] sourceData, T[] destinationData, int sourceIndex, int destinationIndex, int count);
    }
}
