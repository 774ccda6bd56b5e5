using System;
using System.Collections.Generic;
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    /// <summary>
    /// Flags atrial fibrillation: over the last eight RR intervals the mean successive RR
    /// difference is at least 15% of the mean RR, and at most two of the nine beats show a
    /// single P wave. The episode holds while the difference stays at or above 10%.
    /// </summary>
    public class AFAnalyzer : IAnalyzer
    {
        #region Fields

        IReadOnlyList<QRSEventArgs> qrsList;
        int qrsIndex = 0;

        bool afFlag = false;

        #endregion

        private int windowLength = 8;
        private double irregularity_Begin = 0.15;
        private double irregularity_End = 0.10;
        private int maxBeatsWithP = 2;

        public AFAnalyzer(IReadOnlyList<QRSEventArgs> qrsList)
        {
            this.qrsList = qrsList;
        }

        #region Private

        /// <summary>
        /// Mean absolute difference of successive RR intervals divided by the mean RR, over the
        /// window ending at beat index; -1 when the window crosses a First beat or a ventricular
        /// beat.
        /// </summary>
        double GetIrregularity(int index)
        {
            double sumRR = 0, sumDiff = 0, prevRR = 0;
            for (int k = index - windowLength + 1; k <= index; k++)
            {
                if (qrsList[k].First) return -1;
                if (qrsList[k].Ventricular || qrsList[k - 1].Ventricular) return -1;
                double rr = qrsList[k].Time - qrsList[k - 1].Time;
                if (k > index - windowLength + 1) sumDiff += Math.Abs(rr - prevRR);
                sumRR += rr;
                prevRR = rr;
            }
            return (sumDiff / (windowLength - 1)) / (sumRR / windowLength);
        }

        int GetCountOfBeatsWithP(int index)
        {
            int n = 0;
            for (int k = index - windowLength; k <= index; k++)
                if (qrsList[k].PBounds.Count == 1) n++;
            return n;
        }

        Interval<double> AnalyzeNextRR()
        {
            int index = qrsIndex++;
            if (index < windowLength) return null;

            double irregularity = GetIrregularity(index);

            if (afFlag)
            {
                if (irregularity >= irregularity_End)
                {
                    LastEnd = qrsList[index].Time;
                    return new Interval<double>(qrsList[index - 1].Time, qrsList[index].Time);
                }
                afFlag = false;
                return null;
            }

            if (irregularity < irregularity_Begin) return null;
            if (GetCountOfBeatsWithP(index) > maxBeatsWithP) return null;

            // The opening interval covers the whole window.
            afFlag = true;
            LastEnd = qrsList[index].Time;
            return new Interval<double>(qrsList[index - windowLength].Time, qrsList[index].Time);
        }

        #endregion Private

        #region IAnalyzer

        public double Time => (qrsIndex == 0) ? 0.0 : qrsList[qrsIndex - 1].Time;

        public double? LastEnd { get; private set; }

        public bool IsOpen => afFlag;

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
