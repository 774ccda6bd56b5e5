/*
 * Finds runs of short RR intervals in a growing QRS list, resuming at qrsIndex on each Analyze
 * call. An episode opens when three RR intervals in a row are at most 0.43 s, their ending beats
 * have no P waves and are not ventricular, and the three RR intervals before them are not all
 * under 0.5 s. While open, each further RR of at most 0.5 s ending on a non-ventricular beat
 * yields a one-beat interval; any other beat closes it.
 */
using MelraVex.MathLib.Common;
using System.Collections.Generic;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class SVTAnalyzer : IAnalyzer
    {
        public double Time => qrsIndex == 0 ? 0 : qrsList[qrsIndex - 1].Time;

        public double? LastEnd { get; private set; }

        public bool IsOpen => svtFlag;

        double rrThreshold_Before = 0.5;
        double rrThreshold_Begin = 0.43;
        double rrThreshold_End = 0.5;

        int qrsIndex = 0;
        List<double> rrList = new List<double>();
        IReadOnlyList<QRSEventArgs> qrsList;
        public SVTAnalyzer(IReadOnlyList<QRSEventArgs> qrsList)
        {
            this.qrsList = qrsList;
        }

        bool svtFlag = false;

        public List<Interval<double>> Analyze()
        {
            var episodes = new List<Interval<double>>();
            int count = qrsList.Count;
            while (qrsIndex < count)
            {
                var interval = AnalyzeNextRR();
                if (!(interval is null)) episodes.Add(interval);
            }

            return episodes;
        }

        private Interval<double> AnalyzeNextRR()
        {
            int i = qrsIndex;
            int j = i - 1;
            qrsIndex++;
            var qrsItem = qrsList[i];
            // rrList[k] is the RR interval ending at beat k + 1, so rrList[j] ends at beat i.
            if (i > 0) rrList.Add(qrsItem.Time - qrsList[i - 1].Time);
            // Six RR intervals must exist before a start is tested, because rrList[j - 5] is read
            // below.
            if (j < 5) return null;
            if (svtFlag)
            {
                if (rrList[j] <= rrThreshold_End && !qrsItem.Ventricular)
                {
                    LastEnd = qrsList[i].Time;
                    return new Interval<double>(qrsList[i - 1].Time, qrsList[i].Time);
                }
                svtFlag = false;
                return null;
            }
            if (rrList[j] > rrThreshold_Begin) return null;
            // нет признаков начала?
            if (qrsList[i].PBounds.Count > 0 || qrsList[i].Ventricular) return null;

            if (rrList[j - 1] > rrThreshold_Begin) return null;
            // нет признаков начала?
            if (qrsList[i - 1].PBounds.Count > 0 || qrsList[i - 1].Ventricular) return null;

            if (rrList[j - 2] > rrThreshold_Begin) return null;
            // нет признаков начала?
            if (qrsList[i - 2].PBounds.Count > 0 || qrsList[i - 2].Ventricular) return null;

            // An opening is accepted only if the rhythm was not already fast over the three
            // preceding intervals.
            bool introducing = !((rrList[j - 3] < rrThreshold_Before) && (rrList[j - 4] < rrThreshold_Before) && (rrList[j - 5] < rrThreshold_Before));
            if (!introducing) return null;

            // обнаружено начало эпизода
            svtFlag = true;
            LastEnd = qrsList[i].Time;
            // Spans the three short RR intervals, from beat i - 3 to beat i.
            return new Interval<double>(qrsList[i - 3].Time, qrsList[i].Time);
        }
    }
}
