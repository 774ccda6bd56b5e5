using System;
using System.Collections.Generic;
using System.Numerics;

namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Digital Butterworth filters designed by the bilinear transform with pre-warped edges.
    /// <para>Result layout: second-order sections, one row per section,
    /// { b0, b1, b2, a0, a1, a2 } with a0 = 1, for
    /// H(z) = (b0 + b1 z^-1 + b2 z^-2) / (a0 + a1 z^-1 + a2 z^-2); the filter is the cascade of
    /// the rows. A first-order section has b2 = a2 = 0.</para>
    /// <para>order is the order of the low-pass prototype, so band-pass and band-reject filters
    /// have 2 * order poles. passCount is how many times the signal goes through the filter
    /// (2 for forward-backward filtering): the edges are placed so that the whole cascade of
    /// passCount passes has gain edgeGain at the edge frequencies. Frequencies are in Hz.</para>
    /// </summary>
    public static class ButterworthIIRF_Designing
    {
        /// <summary>
        /// Edges at the usual -3 dB point (gain sqrt(0.5)). For a band filter the band is
        /// [frequency, samplingRate / 2 - frequency].
        /// </summary>
        public static double[][] GetCoefficients_1_Standard(
            FilterType type, int order, int passCount, double samplingRate, double frequency)
        {
            return GetCoefficients_1(type, order, passCount, samplingRate, frequency, Math.Sqrt(0.5));
        }

        /// <summary>
        /// One edge frequency: the cut-off of a low- or high-pass filter. For a band filter the
        /// band is [frequency, samplingRate / 2 - frequency].
        /// </summary>
        public static double[][] GetCoefficients_1(
            FilterType type, int order, int passCount, double samplingRate,
            double frequency, double edgeGain)
        {
            return GetCoefficients_1(type, order, passCount, samplingRate,
                frequency, samplingRate / 2 - frequency, edgeGain);
        }

        /// <summary>
        /// Band given by its edges lowFrequency and highFrequency; a low- or high-pass filter
        /// uses lowFrequency as its cut-off.
        /// </summary>
        public static double[][] GetCoefficients_1(
            FilterType type, int order, int passCount, double samplingRate,
            double lowFrequency, double highFrequency, double edgeGain)
        {
            double
            w1 = Warp(lowFrequency, samplingRate),
            w2 = Warp(highFrequency, samplingRate);
            return Design(type, order, EdgeFactor(order, passCount, edgeGain), w1, Math.Sqrt(w1 * w2), w2 - w1);
        }

        /// <summary>
        /// Band given by its centre and width: the centre (e.g. the notch of a band-reject
        /// filter) is exact, the edges centre -+ bandwidth / 2 are met approximately.
        /// </summary>
        public static double[][] GetCoefficients_2(
            FilterType type, int order, int passCount, double samplingRate,
            double centreFrequency, double bandwidth, double edgeGain)
        {
            double
            w0 = Warp(centreFrequency, samplingRate),
            w1 = Warp(centreFrequency - bandwidth / 2, samplingRate),
            w2 = Warp(centreFrequency + bandwidth / 2, samplingRate);
            return Design(type, order, EdgeFactor(order, passCount, edgeGain), w0, w0, w2 - w1);
        }

        // Analog frequency of the bilinear transform s = (z - 1) / (z + 1).
        private static double Warp(double frequency, double samplingRate)
        {
            return Math.Tan(Math.PI * frequency / samplingRate);
        }

        // Prototype frequency at which one pass has gain edgeGain^(1/passCount):
        // 1 / (1 + k^(2N)) = edgeGain^(2/passCount). For sqrt(0.5) and one pass k = 1.
        private static double EdgeFactor(int order, int passCount, double edgeGain)
        {
            return Math.Pow(Math.Pow(edgeGain, -2.0 / passCount) - 1, 1.0 / (2 * order));
        }

        // cutoff: warped edge of a low/high-pass; centre, width: warped band of a band filter.
        private static double[][] Design(FilterType type, int order, double k,
            double cutoff, double centre, double width)
        {
            // Analog poles of the prototype with unit cut-off, all in the left half-plane.
            var analogPoles = new List<Complex>();
            for (int i = 0; i < order; i++)
            {
                Complex p = Complex.FromPolarCoordinates(1, Math.PI * (2 * i + order + 1) / (2 * order));
                switch (type)
                {
                    case FilterType.LowPassFilter:
                        analogPoles.Add(p * (cutoff / k));
                        break;
                    case FilterType.HighPassFilter:
                        analogPoles.Add(cutoff * k / p);
                        break;
                    case FilterType.BandPassFilter:
                        // s^2 - p*B*s + W0^2 = 0
                        AddQuadraticRoots(analogPoles, p * (width / k), centre * centre);
                        break;
                    default:
                        // band-reject: s^2 - (B/p)*s + W0^2 = 0
                        AddQuadraticRoots(analogPoles, width * k / p, centre * centre);
                        break;
                }
            }

            // Bilinear transform, then conjugate pairs and pairs of real poles become sections.
            var complexPoles = new List<Complex>();
            var realPoles = new List<double>();
            foreach (Complex s in analogPoles)
            {
                Complex z = (1 + s) / (1 - s);
                if (Math.Abs(z.Imaginary) < 1e-12)
                    realPoles.Add(z.Real);
                else if (z.Imaginary > 0)
                    complexPoles.Add(z);
            }
            realPoles.Sort();

            var denominators = new List<double[]>();
            foreach (Complex z in complexPoles)
                denominators.Add(new double[] { 1, -2 * z.Real, z.Magnitude * z.Magnitude });
            for (int i = 0; i + 1 < realPoles.Count; i += 2)
                denominators.Add(new double[] { 1, -(realPoles[i] + realPoles[i + 1]), realPoles[i] * realPoles[i + 1] });
            if (realPoles.Count % 2 == 1)
                denominators.Add(new double[] { 1, -realPoles[realPoles.Count - 1], 0 });

            // Zeros: low-pass at z = -1, high-pass at z = 1, band-pass one at each,
            // band-reject on the unit circle at the centre. Each section gets unit gain at the
            // frequency the filter passes unchanged.
            double referenceFrequency = 0;
            if (type == FilterType.HighPassFilter)
                referenceFrequency = Math.PI;
            else if (type == FilterType.BandPassFilter)
                referenceFrequency = 2 * Math.Atan(centre);
            double notch = -2 * Math.Cos(2 * Math.Atan(centre));

            var sections = new double[denominators.Count][];
            Complex total = 1;
            for (int i = 0; i < sections.Length; i++)
            {
                double[] a = denominators[i];
                bool firstOrder = realPoles.Count % 2 == 1 && i == sections.Length - 1;
                double[] b;
                switch (type)
                {
                    case FilterType.LowPassFilter:
                        b = firstOrder ? new double[] { 1, 1, 0 } : new double[] { 1, 2, 1 };
                        break;
                    case FilterType.HighPassFilter:
                        b = firstOrder ? new double[] { 1, -1, 0 } : new double[] { 1, -2, 1 };
                        break;
                    case FilterType.BandPassFilter:
                        b = new double[] { 1, 0, -1 };
                        break;
                    default:
                        b = new double[] { 1, notch, 1 };
                        break;
                }
                Complex h = Response(b, a, referenceFrequency);
                double scale = 1 / h.Magnitude;
                total *= h * scale;
                sections[i] = new double[] { b[0] * scale, b[1] * scale, b[2] * scale, a[0], a[1], a[2] };
            }

            // The gain constant of the whole filter is positive at the reference frequency.
            if (total.Real < 0)
                for (int j = 0; j < 3; j++)
                    sections[0][j] = -sections[0][j];

            return sections;
        }

        private static void AddQuadraticRoots(List<Complex> roots, Complex sum, double product)
        {
            Complex d = Complex.Sqrt(sum * sum - 4 * product);
            roots.Add((sum + d) / 2);
            roots.Add((sum - d) / 2);
        }

        private static Complex Response(double[] b, double[] a, double omega)
        {
            Complex
            z1 = Complex.FromPolarCoordinates(1, -omega),
            z2 = z1 * z1;
            return (b[0] + b[1] * z1 + b[2] * z2) / (a[0] + a[1] * z1 + a[2] * z2);
        }
    }
}
