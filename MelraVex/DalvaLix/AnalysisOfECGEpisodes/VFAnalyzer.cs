using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    /// <summary>
    /// Runs the one-channel fibrillation detector on every lead and reports the union of what
    /// they find, in seconds.
    /// </summary>
    public class VFAnalyzer : IAnalyzer
    {
        private double samplingRate;
        private List<VFAnalyzer_OneChannel> channelAnalyzers;

        public VFAnalyzer(List<CyclicBuffer<float>> signals, double samplingRate)
        {
            this.samplingRate = samplingRate;
            channelAnalyzers = signals
                .Select(x => new VFAnalyzer_OneChannel(x, (Rational)samplingRate))
                .ToList();
        }

        #region IAnalyzer

        public double Time => channelAnalyzers.Min(x => x.Time);

        public double? LastEnd { get; private set; }

        /// <summary>
        /// Detected waves are padded by 3 s on each side, so while fibrillation goes on the last
        /// end lies at or ahead of the current time.
        /// </summary>
        public bool IsOpen => LastEnd.HasValue && LastEnd.Value >= Time;

        public List<Interval<double>> Analyze()
        {
            var found = new List<Interval<double>>();
            foreach (var a in channelAnalyzers)
                foreach (var x in a.Analyze())
                    found.Add(new Interval<double>(x.Begin / samplingRate, x.End / samplingRate));
            found.Sort((x, y) => x.Begin.CompareTo(y.Begin));

            // Overlapping intervals are joined, and whatever was already reported is cut off, so
            // the result only moves forward.
            var result = new List<Interval<double>>();
            foreach (var x in found)
            {
                double begin = x.Begin;
                if (LastEnd.HasValue)
                {
                    if (x.End <= LastEnd.Value) continue;
                    begin = Math.Max(begin, LastEnd.Value);
                }

                int last = result.Count - 1;
                if (last >= 0 && begin <= result[last].End)
                    result[last] = new Interval<double>(result[last].Begin, x.End);
                else
                    result.Add(new Interval<double>(begin, x.End));
                LastEnd = x.End;
            }
            return result;
        }

        #endregion IAnalyzer
    }
}
