namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Continues a sequence to the right of its last sample.
    /// </summary>
    public interface IRightExtrapolator<T>
    {
        /// <summary>
        /// Takes the sequence that ends at data[offset + count - 1].
        /// </summary>
        void SetSequence(T[] data, int offset, int count);

        /// <summary>
        /// Writes count extension samples starting at position (0 is the sample just after the
        /// last one) into destination[offset].
        /// </summary>
        void ReadExtension(int position, T[] destination, int offset, int count);
    }
}
