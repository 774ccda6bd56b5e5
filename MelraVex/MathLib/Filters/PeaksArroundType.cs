namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Neighbourhood in which a peak must be the extremum; the value is its radius in samples.
    /// </summary>
    public enum PeaksArroundType
    {
        around_20 = 20
    }
}
