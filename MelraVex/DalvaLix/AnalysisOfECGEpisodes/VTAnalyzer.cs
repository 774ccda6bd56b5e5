using System.Collections.Generic;
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    /// <summary>
    /// Flags ventricular tachycardia: three ventricular beats in a row with RR intervals under
    /// 0.6 s (over 100 per minute). The episode extends while beats stay ventricular with RR
    /// under 0.65 s.
    /// </summary>
    public class VTAnalyzer : IAnalyzer
    {
        #region Fields

        IReadOnlyList<QRSEventArgs> qrsList;
        int qrsIndex = 0;

        bool vtFlag = false;

        #endregion

        private double rrThreshold_Begin = 0.6;
        private double rrThreshold_End = 0.65;

        public VTAnalyzer(IReadOnlyList<QRSEventArgs> qrsList)
        {
            this.qrsList = qrsList;
        }

        #region Private

        /// <summary>
        /// True when beat index is ventricular and its RR interval is shorter than threshold.
        /// </summary>
        bool IsFastVentricular(int index, double threshold)
        {
            QRSEventArgs qrs = qrsList[index];
            if (qrs.First || !qrs.Ventricular) return false;
            return qrs.Time - qrsList[index - 1].Time < threshold;
        }

        Interval<double> AnalyzeNextRR()
        {
            int index = qrsIndex++;
            if (index < 3) return null;

            if (vtFlag)
            {
                if (IsFastVentricular(index, rrThreshold_End))
                {
                    LastEnd = qrsList[index].Time;
                    return new Interval<double>(qrsList[index - 1].Time, qrsList[index].Time);
                }
                vtFlag = false;
                return null;
            }

            for (int i = 0; i < 3; i++)
                if (!IsFastVentricular(index - i, rrThreshold_Begin)) return null;

            // The run starts at the first of the three ventricular beats.
            vtFlag = true;
            LastEnd = qrsList[index].Time;
            return new Interval<double>(qrsList[index - 2].Time, qrsList[index].Time);
        }

        #endregion Private

        #region IAnalyzer

        public double Time => (qrsIndex == 0) ? 0.0 : qrsList[qrsIndex - 1].Time;

        public double? LastEnd { get; private set; }

        public bool IsOpen => vtFlag;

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
