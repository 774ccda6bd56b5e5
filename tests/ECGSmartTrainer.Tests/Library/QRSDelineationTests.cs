/*
 * Runs synthetic ECGs through the episode analyzer, collects its QRS events, and checks each
 * beat's QRS, T-end and P-wave bounds against where the synthetic waves were placed. A last test
 * calls `SynchronizeTE` directly on hand-made parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;
using MelraVex.ECG;
using Xunit;

namespace ECGSmartTrainer.Tests.Library
{
    public class QRSDelineationTests
    {
        [Fact]
        public void BoundariesOfEachBeatComeOutWhereTheyWerePut()
        {
            // The episode analyzer hands every beat to QRSAnalyzer.Detect through PWaveAnalyzer.
            const int fs = 500;
            // A beat every 0.9 s over 30 s.
            var beatTimes = SyntheticEcg.Regular(0.5, 0.9, 30);
            var beats = Delineate(SyntheticEcg.Make(beatTimes, fs, 30), fs);

            Assert.True(beats.Count > 20, $"{beats.Count} beats");
            // The first three beats are left out of the bound checks.
            foreach (var beat in beats.Skip(3))
            {
                double r = beatTimes.OrderBy(t => Math.Abs(t - beat.Time)).First();
                // Each beat is matched to the nearest true beat time. The synthetic Q and S lie 25
                // ms before and after R, with an 8 ms width.
                Assert.InRange(beat.QRSBounds.Begin - r, -0.06, -0.02);
                Assert.InRange(beat.QRSBounds.End - r, 0.02, 0.06);
                // The T peak is 0.28 s after R with a 0.04 s width, so its end is expected 0.33 to
                // 0.45 s after R.
                Assert.InRange(beat.TEnd - r, 0.33, 0.45);
                // P is centred 0.16 s before R with a 0.025 s width.
                Assert.InRange(beat.PBounds_Raw.Begin - r, -0.26, -0.18);
                Assert.InRange(beat.PBounds_Raw.End - r, -0.14, -0.07);
            }
        }

        [Fact]
        public void PWaveAt120BpmIsNotTakenFromThePreviousTWave()
        {
            // At 120 bpm the previous T wave lies within 300 ms before QRS onset; the true P wave
            // is 175 to 65 ms before R.
            const int fs = 250;
            var beatTimes = SyntheticEcg.Regular(0.5, 0.5, 20);
            // The arguments put P 0.12 s before R and the T peak 0.17 s after R. With a 0.5 s RR,
            // the previous T peak falls 0.33 s before the next R.
            var beats = Delineate(SyntheticEcg.Make(beatTimes, fs, 20, 0.15, 0.12, 0.17), fs);

            Assert.True(beats.Count > 30, $"{beats.Count} beats");
            foreach (var beat in beats.Skip(3))
            {
                double r = beatTimes.OrderBy(t => Math.Abs(t - beat.Time)).First();
                // These bounds lie around P's centre, 0.12 s before R.
                Assert.InRange(beat.PBounds_Raw.Begin - r, -0.19, -0.16);
                Assert.InRange(beat.PBounds_Raw.End - r, -0.08, -0.05);
                // Exactly one P wave must be found per beat.
                Assert.Single(beat.PBounds);
            }
        }

        [Fact]
        public void TheOnlyAcceptedTEndIsGivenToEveryLead()
        {
            // Lead 0's T end lies before its QRS end and is rejected; lead 1's is the only one left.
            var leads = Enumerable.Range(0, 3).Select(_ => new QRSParams { QRSB = 0.05, QRSE = 0.10 }).ToArray();
            // This T end of 0.08 lies before the QRS end of 0.10.
            leads[0].TE = 0.08;
            leads[0].TVertex = 0.07;
            leads[1].TE = 0.40;
            leads[1].TVertex = 0.30;
            // Lead 2 has no T values of its own, yet it must also receive lead 1's.
            QRSAnalyzer.SynchronizeTE(leads);
            Assert.All(leads, p => Assert.Equal(0.40, p.TE, 6));
            Assert.All(leads, p => Assert.Equal(0.30, p.TVertex, 6));
        }

        private static List<QRSEventArgs> Delineate(float[] ecg, int fs)
        {
            var analyzer = new ECGEventAnalyzer(new decimal[] { 0 }, fs);
            var beats = new List<QRSEventArgs>();
            analyzer.QRSEvent += (s, e) => beats.Add(e);
            // Only whole one-second chunks are passed; a partial last second is dropped.
            for (int i = 0; i + fs <= ecg.Length; i += fs)
                analyzer.Analyze(new[] { ecg.Skip(i).Take(fs).ToArray() }, fs);
            return beats;
        }
    }
}
