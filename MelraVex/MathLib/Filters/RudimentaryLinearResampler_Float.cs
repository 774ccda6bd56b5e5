using MelraVex.MathLib.Common;

namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Streaming resampler by linear interpolation, without anti-alias filtering. ratio is
    /// source rate / destination rate: output sample j lies at source position j * ratio,
    /// counted over all calls. An output is written as soon as both source samples around it
    /// have arrived.
    /// </summary>
    public class RudimentaryLinearResampler_Float
    {
        private readonly long numerator;
        private readonly long denominator;
        // next output position in units of 1 / denominator source samples
        private long position;
        // source samples received so far
        private long received;
        private float lastSample;

        public RudimentaryLinearResampler_Float(Rational ratio)
        {
            numerator = ratio.Numerator;
            denominator = ratio.Denominator;
        }

        /// <summary>
        /// Destination length that always holds the output of one DoFilter call on sourceLength
        /// samples.
        /// </summary>
        public int GetSufficientDstLength(int sourceLength)
        {
            return (int)(sourceLength * denominator / numerator) + 1;
        }

        /// <summary>
        /// Returns the number of samples written to destinationData.
        /// </summary>
        public int DoFilter(float[] sourceData, float[] destinationData, int sourceIndex, int destinationIndex, int count)
        {
            long
            start = received,
            end = received + count;
            int written = 0;
            while (true)
            {
                long
                index = position / denominator,
                remainder = position % denominator,
                needed = remainder == 0 ? index : index + 1;
                if (needed >= end)
                    break;
                // Only the last sample of the previous call can still be needed.
                float value = index < start ? lastSample : sourceData[sourceIndex + (int)(index - start)];
                if (remainder != 0)
                {
                    float next = sourceData[sourceIndex + (int)(index + 1 - start)];
                    value += (next - value) * remainder / denominator;
                }
                destinationData[destinationIndex + written] = value;
                written++;
                position += numerator;
            }
            if (count > 0)
                lastSample = sourceData[sourceIndex + count - 1];
            received = end;
            return written;
        }
    }
}
