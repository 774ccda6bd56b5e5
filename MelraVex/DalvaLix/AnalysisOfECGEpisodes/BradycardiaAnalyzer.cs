using System.Collections.Generic;
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    /// <summary>
    /// Flags bradycardia when the mean of the last four RR intervals reaches 1.5 s (40 per minute
    /// or less) and ends it when that mean drops below 1.33 s (45 per minute).
    /// </summary>
    public class BradycardiaAnalyzer : IAnalyzer
    {
        #region Fields

        IReadOnlyList<QRSEventArgs> qrsList;
        int qrsIndex = 0;

        bool bradFlag = false;

        #endregion

        private int windowLength = 4;
        private double rrThreshold_Begin = 1.5;
        private double rrThreshold_End = 1.33;

        public BradycardiaAnalyzer(IReadOnlyList<QRSEventArgs> qrsList)
        {
            this.qrsList = qrsList;
        }

        #region Private

        /// <summary>
        /// Mean RR of the window ending at beat index, or null when the window crosses a First
        /// beat.
        /// </summary>
        double? GetMeanRR(int index)
        {
            for (int k = index - windowLength + 1; k <= index; k++)
                if (qrsList[k].First) return null;
            return (qrsList[index].Time - qrsList[index - windowLength].Time) / windowLength;
        }

        Interval<double> AnalyzeNextRR()
        {
            int index = qrsIndex++;
            if (index < windowLength) return null;

            double? meanRR = GetMeanRR(index);
            // A gap in the record neither starts nor ends the episode.
            if (meanRR == null) return null;

            if (bradFlag)
            {
                if (meanRR >= rrThreshold_End)
                {
                    LastEnd = qrsList[index].Time;
                    return new Interval<double>(qrsList[index - 1].Time, qrsList[index].Time);
                }
                bradFlag = false;
                return null;
            }

            if (meanRR < rrThreshold_Begin) return null;
            bradFlag = true;
            LastEnd = qrsList[index].Time;
            return new Interval<double>(qrsList[index - windowLength].Time, qrsList[index].Time);
        }

        #endregion Private

        #region IAnalyzer

        public double Time => (qrsIndex == 0) ? 0.0 : qrsList[qrsIndex - 1].Time;

        public double? LastEnd { get; private set; }

        public bool IsOpen => bradFlag;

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
