namespace MelraVex.Common
{
    /// <summary>
    /// A discrete-time signal read by sample index.
    /// </summary>
    public interface IDTSignal<T>
    {
        /// <summary>
        /// Copies up to count samples from position on into destination and returns how many
        /// were there.
        /// </summary>
        int Read(int position, T[] destination, int offset, int count);
    }
}
