using System;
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
    }
}
