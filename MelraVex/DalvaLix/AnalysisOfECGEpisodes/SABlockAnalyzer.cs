/*
 * Detects a sinoatrial block pause at each new beat of a shared QRS list, resuming at qrsIndex on
 * each Analyze call. A beat is reported under three conditions. The last five beats must not be
 * First and must each have exactly one P bound. The newest RR and P-onset differences must be at
 * least 1.5 s and at least 1.75 times the ones before, and the three earlier intervals must be
 * steady. IsOpen is always false, so each reported interval ends its episode at once, and LastEnd
 * follows the newest reported interval.
 */
using System.Collections.Generic;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class SABlockAnalyzer : IAnalyzer
    {
        #region Fields

        IReadOnlyList<QRSEventArgs> qrsList;
        int qrsIndex = 0;
        #endregion

        #region Private

        Interval<double> AnalyzeNextRR()
        {
            int index = qrsIndex++;
            if (index < 5) return null;

            if (qrsList[index].First || qrsList[index - 1].First || qrsList[index - 2].First || qrsList[index - 3].First || qrsList[index - 4].First) return null;

            QRSEventArgs qrs_1 = qrsList[index];

            if (qrs_1.PBounds.Count != 1) return null;
            double time_1 = qrs_1.Time;
            double pTime_1 = qrs_1.PBounds[0].Begin;

            QRSEventArgs qrs_2 = qrsList[index - 1];
            if (qrs_2.PBounds.Count != 1) return null;
            double time_2 = qrs_2.Time;
            double pTime_2 = qrs_2.PBounds[0].Begin;
            double rr_2 = time_1 - time_2;
            double pr_2 = pTime_1 - pTime_2;
            if (rr_2 < 1.5 || pr_2 < 1.5) return null;

            QRSEventArgs qrs_3 = qrsList[index - 2];
            if (qrs_3.PBounds.Count != 1) return null;
            double time_3 = qrs_3.Time;
            double pTime_3 = qrs_3.PBounds[0].Begin;
            double rr_3 = time_2 - time_3;
            double pr_3 = pTime_2 - pTime_3;
            if (rr_2 < 1.75 * rr_3 || pr_2 < 1.75 * pr_3) return null;

            QRSEventArgs qrs_4 = qrsList[index - 3];
            if (qrs_4.PBounds.Count != 1) return null;
            double time_4 = qrs_4.Time;
            double pTime_4 = qrs_4.PBounds[0].Begin;
            double rr_4 = time_3 - time_4;
            double pr_4 = pTime_3 - pTime_4;
            // Example with RR intervals, oldest to newest, of 0.9, 0.85, 0.8 and 1.6 s. 1.6 ≥ 1.5
            // and ≥ 1.75 × 0.8 = 1.4; 0.85 ≥ 0.95 × 0.8; 0.9 ≥ 0.95 × 0.85; and 0.9 ≥ 1.08 × 0.8 =
            // 0.864. The beat is therefore reported if the P-onset differences pass the same
            // tests.
            if (rr_3 * 0.95 > rr_4 || pr_3 * 0.95 > pr_4) return null;
            
            QRSEventArgs qrs_5 = qrsList[index - 4];
            if (qrs_5.PBounds.Count != 1) return null;
            double time_5 = qrs_5.Time;
            double pTime_5 = qrs_5.PBounds[0].Begin;
            double rr_5 = time_4 - time_5;
            double pr_5 = pTime_4 - pTime_5;
            if (rr_4 * 0.95 > rr_5 || pr_4 * 0.95 > pr_5) return null;
            if (rr_3 * 1.08 > rr_5 || pr_3 * 1.08 > pr_5) return null;
            // The interval spans the pause, from the previous beat to the current one.
            return new Interval<double>(time_2, time_1);
        }

        #endregion Private

        public SABlockAnalyzer(IReadOnlyList<QRSEventArgs> qrsList)
        {
            this.qrsList = qrsList;
        }

        #region IAnalyzer

        public double Time => (qrsIndex == 0) ? 0.0 : qrsList[qrsIndex - 1].Time;
         
        public double? LastEnd { get; private set; }

        public bool IsOpen => false;

        public List<Interval<double>> Analyze()
        {
            var result = new List<Interval<double>>();

            int qrsCount = qrsList.Count;
            while (qrsIndex < qrsCount)
            {
                Interval<double> interval = AnalyzeNextRR();
                if (interval != null)
                {
                    result.Add(interval);
                    LastEnd = interval.End;
                }
            }
            return result;
        }

        #endregion IAnalyzer
    }
}
