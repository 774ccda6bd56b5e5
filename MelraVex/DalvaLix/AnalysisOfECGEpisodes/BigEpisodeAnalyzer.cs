using System.Collections.Generic;
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    /// <summary>
    /// Passes on only the episodes of an inner analyzer that last at least minDuration seconds.
    /// Inner intervals separated by no more than maxGap seconds belong to one episode, and the
    /// gaps between them are filled in.
    /// </summary>
    public class BigEpisodeAnalyzer : IAnalyzer
    {
        private IAnalyzer analyzer;
        private double minDuration;
        private double maxGap;

        // The episode being collected, and whether it has already been long enough.
        private double? episodeBegin;
        private double episodeEnd;
        private bool confirmed = false;

        public BigEpisodeAnalyzer(IAnalyzer analyzer, double minDuration, double maxGap)
        {
            this.analyzer = analyzer;
            this.minDuration = minDuration;
            this.maxGap = maxGap;
        }

        /// <summary>
        /// The episode can still grow while the inner one is open or the gap allowance has not
        /// run out.
        /// </summary>
        bool CanGrow => analyzer.IsOpen || episodeEnd + maxGap >= analyzer.Time;

        #region IAnalyzer

        public double Time => analyzer.Time;

        public double? LastEnd { get; private set; }

        public bool IsOpen => confirmed && CanGrow;

        public List<Interval<double>> Analyze()
        {
            var result = new List<Interval<double>>();
            foreach (var interval in analyzer.Analyze())
            {
                if (episodeBegin != null && interval.Begin > episodeEnd + maxGap)
                {
                    episodeBegin = null;
                    confirmed = false;
                }

                if (episodeBegin == null)
                {
                    episodeBegin = interval.Begin;
                    episodeEnd = interval.End;
                }
                else if (interval.End > episodeEnd)
                {
                    episodeEnd = interval.End;
                }

                if (!confirmed)
                {
                    if (episodeEnd - episodeBegin.Value < minDuration) continue;
                    // Once long enough, the whole episode so far is reported at once.
                    confirmed = true;
                    result.Add(new Interval<double>(episodeBegin.Value, episodeEnd));
                    LastEnd = episodeEnd;
                }
                else if (episodeEnd > LastEnd)
                {
                    result.Add(new Interval<double>(LastEnd.Value, episodeEnd));
                    LastEnd = episodeEnd;
                }
            }

            // An episode that can no longer grow is forgotten; a short one is thus dropped.
            if (episodeBegin != null && !CanGrow)
            {
                episodeBegin = null;
                confirmed = false;
            }
            return result;
        }

        #endregion IAnalyzer
    }
}
