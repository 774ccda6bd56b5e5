/*
 * Reports long pauses between consecutive beats of a growing QRS list, resuming at qrsIndex on
 * each call. Beats marked First or with more than one P wave are skipped. Without a P wave the gap
 * between QRS onsets must reach 3 s; with one, the gap from the previous QRS onset to the P onset
 * must reach 2.8 s. Each episode is complete when reported, so IsOpen is always false.
 */
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class SinusArrestAnalyzer : IAnalyzer
    {
        public double Time => qrsIndex == 0 ? 0 : qrsList[qrsIndex - 1].Time;

        public double? LastEnd { get; private set; }

        public bool IsOpen => false;

        private int qrsIndex = 0;

        IReadOnlyList<QRSEventArgs> qrsList;

        public SinusArrestAnalyzer(IReadOnlyList<QRSEventArgs> qrsList)
        {
            this.qrsList = qrsList;
        }

        public List<Interval<double>> Analyze()
        {
            var episodes = new List<Interval<double>>();
            int count = qrsList.Count;
            while (qrsIndex < count)
            {
                var interval = AnalyzeNextRR();
                if (!(interval is null))
                {
                    episodes.Add(interval);
                    LastEnd = interval.End;
                }
            }

            return episodes;
        }


        private Interval<double> AnalyzeNextRR()
        {
            int i = qrsIndex;
            qrsIndex++;
            if (i < 1) return null;
            var cardiacCycle_2 = qrsList[i];
            if (cardiacCycle_2.First) return null;
            var cardiacCycle_1 = qrsList[i - 1];
            if (cardiacCycle_2.PBounds.Count > 1) return null;
            double begin = cardiacCycle_1.QRSBounds.Begin;
            double end = cardiacCycle_2.QRSBounds.Begin;
            if (cardiacCycle_2.PBounds.Count == 0) // No p wave
            {
                return end - begin >= 3 ? new Interval<double>(begin, end) : null;
            }

            // One p wave
            double p_begin = cardiacCycle_2.PBounds[0].Begin;
            // For example, a previous QRS onset at 10.0 s and P onset at 12.9 s give 2.9 s, so the
            // span from 10.0 s to the current QRS onset is reported.
            return p_begin - begin >= 2.8 ? new Interval<double>(begin, end) : null;
        }

    }
}
