namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Streaming IIR filter: a cascade of second-order sections in transposed direct form II,
    /// computed in double. Coefficients are rows { b0, b1, b2, a0, a1, a2 } as made by
    /// ButterworthIIRF_Designing. The state starts at zero and carries over between calls;
    /// source and destination may be the same array.
    /// </summary>
    public class OnlineIIRFilter_Float : OnlineFilter<float, float>
    {
        // { b0, b1, b2, a1, a2 } divided by a0
        private readonly double[][] sections;
        private readonly double[] state1;
        private readonly double[] state2;

        /// <param name="coefficients">second-order sections { b0, b1, b2, a0, a1, a2 }</param>
        /// <param name="delay">declared output delay in samples, returned by TimeDelay</param>
        public OnlineIIRFilter_Float(double[][] coefficients, double delay = 0)
        {
            sections = Normalize(coefficients);
            state1 = new double[sections.Length];
            state2 = new double[sections.Length];
            TimeDelay = delay;
        }

        public override int DoFilter(
            float[] sourceData, float[] destinationData,
            int sourceIndex, int destinationIndex, int count)
        {
            for (int i = 0; i < count; i++)
                destinationData[destinationIndex + i] = (float)Step(sections, state1, state2, sourceData[sourceIndex + i]);
            return count;
        }

        /// <summary>
        /// Rows { b0, b1, b2, a0, a1, a2 } as { b0, b1, b2, a1, a2 } divided by a0.
        /// </summary>
        internal static double[][] Normalize(double[][] coefficients)
        {
            double[][] sections = new double[coefficients.Length][];
            for (int i = 0; i < coefficients.Length; i++)
            {
                double[] c = coefficients[i];
                double a0 = c[3];
                sections[i] = new double[] { c[0] / a0, c[1] / a0, c[2] / a0, c[4] / a0, c[5] / a0 };
            }
            return sections;
        }

        /// <summary>
        /// One sample through the cascade of normalized sections; the state is updated.
        /// </summary>
        internal static double Step(double[][] sections, double[] state1, double[] state2, double x)
        {
            for (int s = 0; s < sections.Length; s++)
            {
                double[] c = sections[s];
                double y = c[0] * x + state1[s];
                state1[s] = c[1] * x - c[3] * y + state2[s];
                state2[s] = c[2] * x - c[4] * y;
                x = y;
            }
            return x;
        }
    }
}
