/*
 * Tracks low heart rate over a shared, growing QRS list, resuming at qrsIndex on each Analyze
 * call. rrList holds one RR interval per beat after the first, so rrList[k] ends at beat k + 1. An
 * episode opens after three consecutive RR intervals of at least 1.0 s, and the opening beat
 * itself yields no interval. The episode is then extended one interval per beat while RR stays at
 * or above 0.9 s.
 */
using System.Collections.Generic;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class LowHRAnalyzer : IAnalyzer
    {
        #region Fields

        IReadOnlyList<QRSEventArgs> qrsList;
        int qrsIndex = 0;

        List<double> rrList = new List<double>();

        #endregion

        private double rrThreshold_Begin = 1.0;
        private double rrThreshold_End = 0.9;
        private double rrThresholdBrad_Begin = 1.5;
        private double rrThresholdBrad_End = 1.2;

        private bool lowHRFlag = false;
        private bool bradFlag = false;

        public LowHRAnalyzer(IReadOnlyList<QRSEventArgs> qrsList)
        {
            this.qrsList = qrsList;
        }

        #region Private

        Interval<double> AnalyzeNextRR()
        {
            int index = qrsIndex;
            int rrIndex = index - 1;
            qrsIndex++;
            QRSEventArgs qrs = qrsList[index];
            // The RR is stored before the early returns, so rrList stays aligned with beat
            // indices.
            if (index > 0) rrList.Add(qrs.Time - qrsList[index - 1].Time);
            if (rrIndex < 5) return null;

            // A First beat among the latest four returns without touching either flag, so it
            // neither extends nor closes an open episode.
            if (qrsList[index].First || qrsList[index - 1].First || qrsList[index - 2].First || qrsList[index - 3].First) return null;

            if (lowHRFlag)
            {
                // Once three RR intervals reach 1.5 s, beats are excluded while RR stays at least
                // 1.2 s. For example, RRs 1.6, 1.6, 1.6 and then 1.3 yield nothing. A following
                // 1.0 clears bradFlag and is reported, and a later 0.85 closes the episode.
                if (bradFlag)
                {
                    if (rrList[rrIndex] >= rrThresholdBrad_End) return null;
                    bradFlag = false;
                }
                
                if (rrList[rrIndex] >= rrThreshold_End)
                {
                    LastEnd = qrsList[index].Time;
                    return new Interval<double>(qrsList[index - 1].Time, qrsList[index].Time);
                }

                lowHRFlag = false;
                return null;
            }

            if (rrList[rrIndex] < rrThreshold_Begin) return null;
            if (rrList[rrIndex - 1] < rrThreshold_Begin) return null;
            if (rrList[rrIndex - 2] < rrThreshold_Begin) return null;
            lowHRFlag = true;

            if (rrList[rrIndex] < rrThresholdBrad_Begin) return null;
            if (rrList[rrIndex - 1] < rrThresholdBrad_Begin) return null;
            if (rrList[rrIndex - 2] < rrThresholdBrad_Begin) return null;
            bradFlag = true;
            return null;
        }

        #endregion Private

        #region IAnalyzer

        public double Time => (qrsIndex == 0) ? 0.0 : qrsList[qrsIndex - 1].Time;

        public double? LastEnd { get; private set; }

        public bool IsOpen => lowHRFlag;

        public List<Interval<double>> Analyze()
        {
            var result = new List<Interval<double>>();

            int qrsCount = qrsList.Count;
            while (qrsIndex < qrsCount)
            {
                Interval<double> interval = AnalyzeNextRR();
                if (interval != null) result.Add(interval);
            }
            return result;
        }

        #endregion IAnalyzer
    }
}
