/*
 * Checks library building blocks against worked values: the gains of Butterworth designs, absolute
 * indexing in the cyclic buffer, joining of interval gaps, and scaling of QRS parameters.
 */
using System;
using System.Linq;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;
using MelraVex.ECG;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;
using Xunit;

namespace ECGSmartTrainer.Tests.Library
{
    public class LibraryRulesTests
    {
        /// <summary>
        /// Filters 4 s of a unit sine and returns the peak of the second half, which skips the
        /// start-up transient. With a unit input, that peak is the gain at `frequency`.
        /// </summary>
        private static double Gain(double[][] coefficients, double fs, double frequency)
        {
            var filter = new OnlineIIRFilter_Float(coefficients);
            var input = Enumerable.Range(0, (int)(4 * fs))
                .Select(i => (float)Math.Sin(2 * Math.PI * frequency * i / fs)).ToArray();
            var output = new float[input.Length];
            filter.DoFilter(input, output);
            return output.Skip(input.Length / 2).Max(Math.Abs);
        }

        [Fact]
        public void ButterworthDesignsHaveTheirKnownResponse()
        {
            // The 2nd-order 35 Hz low-pass that the episode analyzer runs at 250 Hz.
            var lowPass = ButterworthIIRF_Designing.GetCoefficients_1_Standard(FilterType.LowPassFilter, 2, 1, 250f, 35);
            Assert.Equal(1, Gain(lowPass, 250, 1), 2);
            // A Butterworth filter has a gain of √0.5 (−3 dB) at its cutoff.
            Assert.Equal(Math.Sqrt(0.5), Gain(lowPass, 250, 35), 2);
            Assert.True(Gain(lowPass, 250, 100) < 0.1);

            var highPass = ButterworthIIRF_Designing.GetCoefficients_1_Standard(FilterType.HighPassFilter, 2, 1, 250f, 5);
            Assert.True(Gain(highPass, 250, 0.5) < 0.02);
            Assert.Equal(1, Gain(highPass, 250, 20), 2);
        }

        [Fact]
        public void CyclicBufferWrapsAroundByAbsoluteIndex()
        {
            var buffer = CyclicBuffer<float>.FromLength(5);
            // A requested length of 5 is rounded up to 8.
            Assert.Equal(8, buffer.Length);
            buffer.Position = -2;
            buffer.Append(Enumerable.Range(0, 11).Select(i => (float)i).ToArray(), 0, 11);
            // Starting at -2 and appending 11 samples leaves the position at 9.
            Assert.Equal(9, buffer.Position);

            var last = new float[8];
            // Sample k was written at absolute index k-2, so indices 1 to 8 hold 3 to 10. These
            // are the last 8 of the 11 samples, since the buffer keeps only 8.
            buffer.Read(1, last, 0, 8);
            Assert.Equal(new float[] { 3, 4, 5, 6, 7, 8, 9, 10 }, last);
            Assert.Equal(10, buffer[8]);
        }

        [Fact]
        public void SmallGapsBetweenIntervalsAreJoined()
        {
            var set = new HalfOpenIntervalSet<long>(new[] { new Interval<long>(0, 5), new Interval<long>(7, 10), new Interval<long>(20, 30) });
            // The gap from 5 to 7 is 2, less than 3, so it is joined; the gap from 10 to 20 is 10,
            // so it stays.
            var joined = IntervalOperations.RemoveSmallGaps(set, 3);
            Assert.Equal(new[] { (0L, 10L), (20L, 30L) }, joined.Select(x => (x.Begin, x.End)));
            Assert.Empty(IntervalOperations.RemoveSmallGaps(new HalfOpenIntervalSet<long>(), 3));
        }

        [Fact]
        public void ScalingQRSParamsKeepsMissingMarkersAndRejectsNonPositiveFactors()
        {
            var p = new QRSParams { R = 200, S = -1, QAmplitude = -0.3 };
            // R becomes 200 × 0.5 = 100, S stays at its -1 marker, and QAmplitude is scaled by the
            // second factor: -0.3 × 2 = -0.6.
            p.MulParams(0.5f, 2);
            Assert.Equal(100, p.R);
            Assert.Equal(-1, p.S);
            Assert.Equal(-0.6, p.QAmplitude, 6);
            // `Assert.Throws` needs exactly `Exception`, not a subclass.
            Assert.Throws<Exception>(() => p.MulParams(0, 1));
        }
    }
}
