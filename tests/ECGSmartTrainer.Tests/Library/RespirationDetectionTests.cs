/*
 * Feeds 120 s of a 3 s-period chest sine, with zeroed motion channels, to the mobile respiration
 * detector one second at a time. It collects the exhale events and checks their spacing and the
 * last reported rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.DalvaLix.PneumoDetector;
using MelraVex.DalvaLix.PneumoDetector.Mobile;
using Xunit;

namespace ECGSmartTrainer.Tests.Library
{
    public class RespirationDetectionTests
    {
        [Fact]
        public void DetectsBreathsAtTheRateOfTheChestSignal()
        {
            // 20 breaths a minute on the chest channel, no motion channel, fed a second at a
            // time as the app's BreathAnalyzer does.
            const int fs = 250;
            var detector = new AdaptiveRespDetectorOnlineMobile(fs, 1, RespirationDetectorType.XYZModulo_Correlation);
            var exhales = new List<AdaptiveRDEventArgs>();
            detector.OnRespDetectEvent += (s, e) =>
            {
                if (e.EventType == RDEventType.outbreath)
                    exhales.Add(e);
            };
            for (int second = 0; second < 120; second++)
            {
                var chest = Enumerable.Range(second * fs, fs)
                    .Select(i => (float)Math.Sin(2 * Math.PI * i / (3.0 * fs))).ToArray();
                var zeroes = new float[fs + 1];
                // The same zero array is passed for all three motion channels.
                detector.AppendPackage(chest, zeroes, zeroes, zeroes);
            }
            // Stops the detector after the last package.
            detector.Stop();

            // 120 s at one breath per 3 s gives about 40 exhales; the first three intervals are
            // skipped.
            var intervals = exhales.Zip(exhales.Skip(1), (a, b) => b.Time - a.Time).Skip(3).ToList();
            Assert.True(intervals.Count >= 30, $"{exhales.Count} exhales");
            Assert.All(intervals, x => Assert.InRange(x, 2.8, 3.2));
            Assert.InRange(exhales.Last().BreathRate, 19, 21);
        }
    }
}
