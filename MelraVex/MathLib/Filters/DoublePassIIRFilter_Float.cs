using System;

namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Forward-backward IIR filtering of a block: magnitude response squared, no phase shift.
    /// Coefficients are second-order sections { b0, b1, b2, a0, a1, a2 } as made by
    /// ButterworthIIRF_Designing (design them with passCount = 2 to keep the edge gains).
    /// The block is extended on both sides by antisymmetric reflection (repeated when the block
    /// is shorter than the zone) and each pass starts in the steady state of its first sample.
    /// Blocks are independent: no state is kept between calls.
    /// </summary>
    public class DoublePassIIRFilter_Float : DoublePassFilter<float>
    {
        // { b0, b1, b2, a1, a2 } divided by a0
        private readonly double[][] sections;

        /// <param name="coefficients">second-order sections { b0, b1, b2, a0, a1, a2 }</param>
        /// <param name="timeConstants">initial LengthOfTransientZone in time constants of the
        /// slowest pole (3 leaves about 5 % of a transient)</param>
        public DoublePassIIRFilter_Float(double[][] coefficients, int timeConstants)
        {
            sections = OnlineIIRFilter_Float.Normalize(coefficients);
            double maxRadius = 0;
            foreach (double[] s in sections)
                maxRadius = Math.Max(maxRadius, PoleRadius(s[3], s[4]));
            // A pole of radius r decays as r^n = exp(-n / tau), tau = -1 / ln r samples.
            if (maxRadius > 0)
                LengthOfTransientZone = (int)Math.Ceiling(-timeConstants / Math.Log(maxRadius));
        }

        // Largest root modulus of z^2 + a1 z + a2.
        private static double PoleRadius(double a1, double a2)
        {
            double d = a1 * a1 - 4 * a2;
            if (d < 0)
                return Math.Sqrt(a2);
            double r = Math.Sqrt(d);
            return Math.Max(Math.Abs(-a1 + r), Math.Abs(-a1 - r)) / 2;
        }

        public override int DoFilter(float[] sourceData, float[] destinationData, int sourceIndex, int destinationIndex, int count)
        {
            if (count == 0)
                return 0;
            int zone = count > 1 ? LengthOfTransientZone : 0;

            // The reflection is repeated on the block extended so far until the zone is filled,
            // so blocks shorter than the zone get their full extension too.
            float[] extended = new float[count + 2 * zone];
            Array.Copy(sourceData, sourceIndex, extended, zone, count);
            for (int filled = 0; filled < zone; )
            {
                int n = Math.Min(zone - filled, count + filled - 1);
                var left = new LeftExtrapolator_AntisymmetricReflection_Float(n + 1);
                left.SetSequence(extended, zone - filled, n + 1);
                left.ReadExtension(-n, extended, zone - filled - n, n);
                filled += n;
            }
            for (int filled = 0; filled < zone; )
            {
                int
                n = Math.Min(zone - filled, count + filled - 1),
                end = zone + count + filled;
                var right = new RightExtrapolator_AntisymmetricReflection_Float(n + 1);
                right.SetSequence(extended, end - (n + 1), n + 1);
                right.ReadExtension(0, extended, end, n);
                filled += n;
            }

            double[] work = new double[extended.Length];
            for (int i = 0; i < work.Length; i++)
                work[i] = extended[i];
            Pass(work, false);
            Pass(work, true);

            for (int i = 0; i < count; i++)
                destinationData[destinationIndex + i] = (float)work[zone + i];
            return count;
        }

        // In-place cascade, forward or backward, started as if its first sample had always been
        // there.
        private void Pass(double[] data, bool backward)
        {
            int
            n = data.Length,
            first = backward ? n - 1 : 0,
            step = backward ? -1 : 1;
            var state1 = new double[sections.Length];
            var state2 = new double[sections.Length];
            double u = data[first];
            for (int s = 0; s < sections.Length; s++)
            {
                double[] c = sections[s];
                double y = u * (c[0] + c[1] + c[2]) / (1 + c[3] + c[4]);
                state1[s] = y - c[0] * u;
                state2[s] = c[2] * u - c[4] * y;
                u = y;
            }

            for (int i = 0, k = first; i < n; i++, k += step)
                data[k] = OnlineIIRFilter_Float.Step(sections, state1, state2, data[k]);
        }
    }
}
