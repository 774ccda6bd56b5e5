/*
 * Feeds synthetic ECGs with chosen beat times to the episode analyzer, one second at a time, and
 * checks which episode events it raises. A last test runs the one-channel VF analyzer at 500 Hz on
 * a sawtooth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;
using MelraVex.MathLib.Common;
using Xunit;

namespace ECGSmartTrainer.Tests.Library
{
    public class EpisodeAnalysisTests
    {
        /// <summary>
        /// Builds 120 s of one lead at 250 Hz with the given beat times and P-wave size. The loop
        /// passes only whole one-second chunks, 120 here, and collects every `ECGEpisode` event
        /// raised along the way.
        /// </summary>
        private static List<ECGEpisodeEventArgs> Analyze(List<double> beats, double pWave)
        {
            const int fs = 250;
            var ecg = SyntheticEcg.Make(beats, fs, 120, pWave);
            var analyzer = new ECGEventAnalyzer(new decimal[] { 0 }, fs);
            var episodes = new List<ECGEpisodeEventArgs>();
            analyzer.ECGEpisode += (s, e) => episodes.Add(e);
            for (int i = 0; i + fs <= ecg.Length; i += fs)
                analyzer.Analyze(new[] { ecg.Skip(i).Take(fs).ToArray() }, fs);
            return episodes;
        }

        [Fact]
        public void RegularSinusRhythmRaisesNoEpisode()
        {
            // A beat every 0.8 s is a regular 75 beats a minute, with P waves present.
            Assert.Empty(Analyze(SyntheticEcg.Regular(0.5, 0.8, 120), 0.15));
        }

        [Fact]
        public void SlowRhythmRaisesBradycardia()
        {
            // A beat every 1.8 s is about 33 beats a minute.
            var episodes = Analyze(SyntheticEcg.Regular(0.5, 1.8, 120), 0.15);
            Assert.Contains(episodes, e => e.EpisodeType == ECGEpisodeTypeEnum.Brad && e.PointType == ECGEpisodePointTypeEnum.Begin);
            Assert.DoesNotContain(episodes, e => e.EpisodeType == ECGEpisodeTypeEnum.AF);
        }

        [Fact]
        public void IrregularRhythmWithoutPWavesRaisesAtrialFibrillation()
        {
            var random = new Random(2);
            var beats = new List<double>();
            // Gaps between beats vary from 0.45 to 0.95 s. Seed 2 makes the beats the same on
            // every run, and a P-wave size of 0 leaves the P waves out.
            for (double t = 0.5; t < 120; t += 0.45 + 0.5 * random.NextDouble())
                beats.Add(t);
            var episodes = Analyze(beats, 0);
            Assert.Contains(episodes, e => e.EpisodeType == ECGEpisodeTypeEnum.AF && e.PointType == ECGEpisodePointTypeEnum.Begin);
            Assert.DoesNotContain(episodes, e => e.EpisodeType == ECGEpisodeTypeEnum.Brad);
        }

        [Fact]
        public void VFAnalysisAt500HzTakesWavesOfOneSample()
        {
            // A 5 Hz sawtooth at 500 Hz falls in one sample, so each falling wave is 2 samples long.
            const int fs = 500;
            // Room for 60 s at 500 Hz; `FromLength` may round the length up, as 5 becomes 8 in the
            // buffer test.
            var buffer = CyclicBuffer<float>.FromLength(fs * 60);
            var vf = new VFAnalyzer_OneChannel(buffer, (Rational)fs);
            for (int s = 0; s < 10; s++)
            {
                // `i % 100` gives a sawtooth with a 100-sample period (5 Hz at 500 Hz) that climbs
                // to just under 0.001 and drops back to 0 in one sample. The test asserts nothing:
                // it passes as long as `Analyze` does not throw over the ten seconds.
                var second = Enumerable.Range(s * fs, fs).Select(i => (float)(0.001 * (i % 100) / 100.0)).ToArray();
                buffer.Append(second, 0, second.Length);
                vf.Analyze();
            }
        }
    }
}
