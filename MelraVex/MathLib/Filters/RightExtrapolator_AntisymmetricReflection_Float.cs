using System;

namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Point reflection about the last sample: x[n - 1 + k] = 2 * x[n - 1] - x[n - 1 - k]. The
    /// extension keeps the value and the slope at the edge. Positions up to n - 2 are available,
    /// n being the number of samples kept.
    /// </summary>
    public class RightExtrapolator_AntisymmetricReflection_Float : IRightExtrapolator<float>
    {
        private readonly float[] sequence;
        private int last;

        /// <param name="length">number of trailing samples kept from the sequence</param>
        public RightExtrapolator_AntisymmetricReflection_Float(int length)
        {
            sequence = new float[length];
        }

        public void SetSequence(float[] data, int offset, int count)
        {
            int kept = Math.Min(count, sequence.Length);
            Array.Copy(data, offset + count - kept, sequence, 0, kept);
            last = kept - 1;
        }

        public void ReadExtension(int position, float[] destination, int offset, int count)
        {
            float edge2 = 2 * sequence[last];
            for (int i = 0; i < count; i++)
                destination[offset + i] = edge2 - sequence[last - 1 - (position + i)];
        }
    }
}
