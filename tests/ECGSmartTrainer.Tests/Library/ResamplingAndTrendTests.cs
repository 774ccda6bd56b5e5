using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.FuncApproximation;
using MelraVex.MathLib.Resampling;
using Xunit;

namespace ECGSmartTrainer.Tests.Library
{
    public class ResamplingAndTrendTests
    {
        [Fact]
        public void ResamplesASineTo50Hz()
        {
            // 250 Hz to 50 Hz in blocks of 20, as the app's StepAnalyzer feeds the accelerometer.
            var resampler = new OnLineStepwiseSignalResampler(250, 50);
            var output = new List<float>();
            for (int block = 0; block < 50; block++)
            {
                var input = Enumerable.Range(block * 20, 20)
                    .Select(i => (float)Math.Sin(2 * Math.PI * i / 250.0)).ToArray();
                output.AddRange(resampler.Resample(input, input.Length));
            }

            Assert.InRange(output.Count, 199, 200);
            // Each output sample is the mean over its 5 inputs, centred 2 inputs later.
            for (int k = 0; k < output.Count; k++)
                Assert.Equal(Math.Sin(2 * Math.PI * (5 * k + 2) / 250.0), output[k], 0.01);
        }

        [Fact]
        public void TrendFilterRemovesAKnownBaseline()
        {
            // A 5 Hz wave on a slow baseline drift, through the ECG view's trend filter.
            const int fs = 250;
            var filter = new TrendFilter(3, fs);
            var input = Enumerable.Range(0, 20 * fs)
                .Select(i => (float)(0.2 * Math.Sin(2 * Math.PI * 5 * i / fs) + 2 * Math.Sin(2 * Math.PI * 0.05 * i / fs) + 1))
                .ToArray();
            var output = new float[input.Length];
            for (int i = 0; i < input.Length; i += fs)
                filter.DoFilter(input, output, i, i, fs);

            // The output lags by one segment of 2 * fs samples.
            for (int i = 6 * fs; i < input.Length; i++)
                Assert.Equal(0.2 * Math.Sin(2 * Math.PI * 5 * (i - 2 * fs) / fs), output[i], 0.04);
        }
    }
}
