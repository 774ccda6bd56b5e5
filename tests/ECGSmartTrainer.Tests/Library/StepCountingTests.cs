using System;
using System.Collections.Generic;
using MelraVex.DalvaLix.StepCountAnalysis;
using Xunit;

namespace ECGSmartTrainer.Tests.Library
{
    public class StepCountingTests
    {
        [Fact]
        public void CountsStepsAndRhythmOfAWalk()
        {
            // 60 s of walking at 100 steps a minute, upright, at 50 Hz as the app feeds it.
            const int fs = 50;
            var settings = DalnodexInertialAnalyzerSettings.GetDefault(SamplingFrequency._50Hz);
            var analyzer = new DalnodexInertialAnalyzer(settings);
            int steps = 0;
            analyzer.OnStepDetected += (s, e) => steps++;
            for (int i = 0; i < 60 * fs; i++)
            {
                double t = (double)i / fs;
                analyzer.AppendPackage(0, 0, (float)(1 + 0.3 * Math.Sin(2 * Math.PI * 100 / 60.0 * t)));
            }

            Assert.InRange(steps, 95, 101);
            Assert.InRange(analyzer.StepCounterAnalyzer.GetRhythm(), 95, 105);
        }

        [Fact]
        public void StepsAreTimedFromTheStartToTheEndOfAWalk()
        {
            // 60 s at 110 steps a minute: the first step is counted within two seconds, and the
            // steps keep the walk's spacing to the end.
            const int fs = 50;
            var analyzer = new DalnodexInertialAnalyzer(DalnodexInertialAnalyzerSettings.GetDefault(SamplingFrequency._50Hz));
            var times = new List<float>();
            analyzer.OnStepDetected += (s, e) => times.Add(e.Timestamp);
            for (int i = 0; i < 60 * fs; i++)
            {
                double t = (double)i / fs;
                analyzer.AppendPackage(0, 0, (float)(1 + 0.3 * Math.Sin(2 * Math.PI * 110 / 60.0 * t)));
            }

            Assert.True(times[0] < 2, $"first step at {times[0]} s");
            Assert.InRange((times[^1] - times[0]) / (times.Count - 1), 60 / 110.0 - 0.005, 60 / 110.0 + 0.005);
        }

        [Fact]
        public void OnlyAnUnbrokenTiltChangesThePose()
        {
            // Upright, then every other sample tilted for 8 s, then tilted for 8 s without a break.
            const int fs = 50;
            var analyzer = new DalnodexInertialAnalyzer(DalnodexInertialAnalyzerSettings.GetDefault(SamplingFrequency._50Hz));
            int changes = 0;
            analyzer.OnPoseChanged += (s, e) => changes++;
            for (int i = 0; i < 2 * fs; i++)
                analyzer.AppendPackage(0, 1, 0);
            for (int i = 0; i < 8 * fs; i++)
            {
                if (i % 2 == 0)
                    analyzer.AppendPackage(1, 0, 0);
                else
                    analyzer.AppendPackage(0, 1, 0);
            }
            Assert.Equal(0, changes);

            for (int i = 0; i < 8 * fs; i++)
                analyzer.AppendPackage(1, 0, 0);
            Assert.Equal(1, changes);
        }
    }
}
