/*
 * Flags first-degree AV block beat by beat over a shared, growing QRS list. Each Analyze call
 * resumes at qrsIndex, so it examines only beats appended since the previous call. avBlockIFlag
 * and LastEnd carry an open episode across calls. An episode opens when five consecutive beats
 * qualify and stays open while at least three of the last five do. Every beat of an open episode
 * yields one interval, and the caller joins touching intervals into episodes.
 */
using System.Collections.Generic;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class AVBlockIAnalyzer : IAnalyzer
    {
        #region Fields

        IReadOnlyList<QRSEventArgs> qrsList;
        int qrsIndex = 0;

        bool avBlockIFlag = false;

        #endregion

        #region Private

        /// <summary>
        /// A beat qualifies only if it is not marked First, has exactly one P bound, and its P
        /// onset comes more than 0.2 s before the QRS onset. For example, P at 10.00 s with QRS at
        /// 10.25 s qualifies, but P at 10.00 s with QRS at 10.20 s does not.
        /// </summary>
        bool CheckQRS(QRSEventArgs qrs)
        {
            if (qrs.First) return false;
            if (qrs.PBounds.Count != 1) return false;
            if (qrs.QRSBounds.Begin - qrs.PBounds[0].Begin <= 0.2) return false;
            return true;
        }

        /// <summary>
        /// Beats before the start of the list are skipped, not counted, so near the start fewer
        /// than count beats are examined.
        /// </summary>
        int GetCountOfLongPQ(int index, int count)
        {
            int n = 0;
            for (int i = 0; i < count; i++)
                if ((index - i >= 0) && CheckQRS(qrsList[index - i])) n++;
            return n;
        }

        /// <summary>
        /// Any position before the start of the list fails the check, so the first four beats can
        /// never open an episode.
        /// </summary>
        bool IsBlockBegin(int index, int count)
        {
            for (int i = 0; i < count; i++)
                if ((index - i < 0) || !CheckQRS(qrsList[index - i])) return false;
            return true;
        }

        Interval<double> AnalyzeNextRR()
        {
            int index = qrsIndex++;

            // While open, each beat extends the episode from the previous beat to itself. When
            // fewer than three of the last five beats qualify, the flag clears and LastEnd stays
            // at the last extension.
            if (avBlockIFlag)
            {
                if (GetCountOfLongPQ(index, 5) >= 3)
                {
                    LastEnd = qrsList[index].Time;
                    return new Interval<double>(qrsList[index - 1].Time, qrsList[index].Time);
                }
                avBlockIFlag = false;
                return null;
            }

            if (!IsBlockBegin(index, 5)) return null;
            avBlockIFlag = true;
            LastEnd = qrsList[index].Time;
            // The opening interval reaches back five beats from the current one, covering the run
            // that triggered it.
            return new Interval<double>(qrsList[index - 5].Time, qrsList[index].Time);
        }

        #endregion Private

        public AVBlockIAnalyzer(IReadOnlyList<QRSEventArgs> qrsList)
        {
            this.qrsList = qrsList;
        }

        #region IAnalyzer

        public double Time => (qrsIndex == 0) ? 0.0 : qrsList[qrsIndex - 1].Time;

        public double? LastEnd { get; private set; }

        public bool IsOpen => avBlockIFlag;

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
