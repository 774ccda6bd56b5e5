using System;
using System.Collections.Generic;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;

namespace MelraVex.MathLib.Common
{
    /// <summary>
    /// Turns the intervals of one analyzer into Begin and End events of one episode type.
    /// Intervals whose gap is at most tolerance join into one episode; an episode ends once the
    /// analyzer is closed or its last end lags more than endDelay seconds behind its time.
    /// </summary>
    public class SimpleAnalyzerWrapper
    {
        private ECGEpisodeTypeEnum type;
        private IAnalyzer analyzer;
        private double endDelay;
        private double tolerance;

        private bool opened = false;
        private double prevEnd;

        public SimpleAnalyzerWrapper(ECGEpisodeTypeEnum type, IAnalyzer analyzer, double endDelay, double tolerance)
        {
            this.type = type;
            this.analyzer = analyzer;
            this.endDelay = endDelay;
            this.tolerance = tolerance;
        }

        public event EventHandler<ECGEpisodeEventArgs> ECGEpisode;
        private void OnECGEpisode(double time, ECGEpisodePointTypeEnum pointType)
        {
            ECGEpisode?.Invoke(this, new ECGEpisodeEventArgs(time, pointType, type));
        }

        public void Analyze()
        {
            foreach (var interval in analyzer.Analyze())
            {
                if (!opened || prevEnd + tolerance < interval.Begin)
                {
                    if (opened) OnECGEpisode(prevEnd, ECGEpisodePointTypeEnum.End);
                    OnECGEpisode(interval.Begin, ECGEpisodePointTypeEnum.Begin);
                    opened = true;
                    prevEnd = interval.End;
                }
                else if (interval.End > prevEnd)
                {
                    prevEnd = interval.End;
                }
            }

            if (opened && !(analyzer.IsOpen && prevEnd + endDelay >= analyzer.Time))
            {
                OnECGEpisode(prevEnd, ECGEpisodePointTypeEnum.End);
                opened = false;
            }
        }
    }
}
