/*
 * Runs a synthetic ECG through the 250 Hz noise filter and then the QRS detector, one second at a
 * time. It checks that the RR intervals match the 0.8 s beat spacing, and that `Reset` makes a
 * used filter give the same output as a new one.
 */
using System.Collections.Generic;
using System.Linq;
using MelraVex.DalvaLix.QRSDetector;
using Xunit;

namespace ECGSmartTrainer.Tests.Library
{
    public class QRSDetectionTests
    {
        [Fact]
        public void DetectsBeatsAtTheHeartRateOfTheSignal()
        {
            const int fs = 250;
            var ecg = SyntheticEcg.Make(SyntheticEcg.Regular(0.5, 0.8, 30), fs, 30);
            var noiseFilter = new OnlineECGNoiseFilter_250Hz();
            var detector = new QRSDetector();
            detector.Start(1, fs);
            var beats = new List<QRSDetector.QRSInfo>();
            // Twice a second's room, since the filter reports its own output count `n`, which need
            // not equal `fs`.
            var filtered = new float[2 * fs];
            for (int i = 0; i + fs <= ecg.Length; i += fs)
            {
                // Only the `n` samples the filter produced are passed to the detector.
                int n = noiseFilter.DoFilter(ecg, filtered, i, 0, fs);
                beats.AddRange(detector.Analyse(new[] { filtered }, n));
            }

            // The first seconds are the detector's learning time.
            var rr = beats.Zip(beats.Skip(1), (a, b) => b.RefPoint - a.RefPoint).Skip(8).ToList();
            // 30 s at 0.8 s gives about 37 beats; after the first 8 intervals are skipped, at
            // least 25 must remain.
            Assert.True(rr.Count >= 25, $"{beats.Count} beats");
            Assert.All(rr, x => Assert.InRange(x, 0.78, 0.82));
        }

        [Fact]
        public void NoiseFilterResetAfterAGapFiltersAsANewOne()
        {
            // A gap in the stream resets the filter; what follows is filtered as from a new filter.
            const int fs = 250;
            var ecg = SyntheticEcg.Make(SyntheticEcg.Regular(0.5, 0.8, 10), fs, 10);
            float[] Filter(OnlineECGNoiseFilter_250Hz noiseFilter)
            {
                var output = new List<float>();
                var filtered = new float[2 * fs];
                for (int i = 0; i + fs <= ecg.Length; i += fs)
                    output.AddRange(filtered.Take(noiseFilter.DoFilter(ecg, filtered, i, 0, fs)));
                return output.ToArray();
            }

            var reused = new OnlineECGNoiseFilter_250Hz();
            Filter(reused);
            // `reused` has already filtered the whole signal once; after the reset, its second
            // pass must match a new filter sample for sample.
            reused.Reset();
            Assert.Equal(Filter(new OnlineECGNoiseFilter_250Hz()), Filter(reused));
        }
    }
}
