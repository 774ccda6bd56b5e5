using System;

namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Point reflection about the first sample: x[-k] = 2 * x[0] - x[k]. The extension keeps the
    /// value and the slope at the edge, so filters started on it show little transient.
    /// Positions down to -(n - 1) are available, n being the number of samples kept.
    /// </summary>
    public class LeftExtrapolator_AntisymmetricReflection_Float : ILeftExtrapolator<float>
    {
        private readonly float[] sequence;

        /// <param name="length">number of leading samples kept from the sequence</param>
        public LeftExtrapolator_AntisymmetricReflection_Float(int length)
        {
            sequence = new float[length];
        }

        public void SetSequence(float[] data, int offset, int count)
        {
            Array.Copy(data, offset, sequence, 0, Math.Min(count, sequence.Length));
        }

        public void ReadExtension(int position, float[] destination, int offset, int count)
        {
            float edge2 = 2 * sequence[0];
            for (int i = 0; i < count; i++)
                destination[offset + i] = edge2 - sequence[-(position + i)];
        }
    }
}
