using System.Collections.Generic;
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    /// <summary>
    /// Flags second or third degree AV block: a dropped beat is an RR interval of at least 1.0 s
    /// holding two or more P waves, so at least one P wave was not conducted. The episode holds
    /// while one of the last four beats was dropped.
    /// </summary>
    public class AVBlockAnalyzer : IAnalyzer
    {
        #region Fields

        IReadOnlyList<QRSEventArgs> qrsList;
        int qrsIndex = 0;

        bool avBlockFlag = false;

        #endregion

        private double rrThreshold = 1.0;
        private int holdLength = 4;

        public AVBlockAnalyzer(IReadOnlyList<QRSEventArgs> qrsList)
        {
            this.qrsList = qrsList;
        }

        #region Private

        bool IsDropped(int index)
        {
            if (index < 1) return false;
            QRSEventArgs qrs = qrsList[index];
            if (qrs.First || qrs.PBounds.Count < 2) return false;
            return qrs.Time - qrsList[index - 1].Time >= rrThreshold;
        }

        Interval<double> AnalyzeNextRR()
        {
            int index = qrsIndex++;

            if (avBlockFlag)
            {
                // A gap in the record closes the episode.
                for (int i = 0; i < holdLength && !qrsList[index].First; i++)
                {
                    if (IsDropped(index - i))
                    {
                        LastEnd = qrsList[index].Time;
                        return new Interval<double>(qrsList[index - 1].Time, qrsList[index].Time);
                    }
                }
                avBlockFlag = false;
                return null;
            }

            if (!IsDropped(index)) return null;
            avBlockFlag = true;
            LastEnd = qrsList[index].Time;
            return new Interval<double>(qrsList[index - 1].Time, qrsList[index].Time);
        }

        #endregion Private

        #region IAnalyzer

        public double Time => (qrsIndex == 0) ? 0.0 : qrsList[qrsIndex - 1].Time;

        public double? LastEnd { get; private set; }

        public bool IsOpen => avBlockFlag;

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
