namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Continues a sequence to the left of its first sample.
    /// </summary>
    public interface ILeftExtrapolator<T>
    {
        /// <summary>
        /// Takes the sequence that starts at data[offset].
        /// </summary>
        void SetSequence(T[] data, int offset, int count);

        /// <summary>
        /// Writes count extension samples starting at position (negative: -1 is the sample just
        /// before the first one) into destination[offset].
        /// </summary>
        void ReadExtension(int position, T[] destination, int offset, int count);
    }
}
