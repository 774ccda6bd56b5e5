/*
 * Counts recurring P-wave shapes. Each channel analyzer cuts the given time interval from its
 * buffer, compares it with its last 50 stored waves, and raises the count of both waves for every
 * pair scoring at least 0.9. The multichannel wrapper runs every channel on each interval and
 * returns the wave with the highest count, keeping the lower channel index on ties.
 */
using MelraVex.MathLib.Common;
using System.Collections.Generic;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class SimilarPWaveAnalyzer_OneChannel
    {
        private CyclicBuffer<float> channel;
        private double samplingRate;
        private int channelIndex;

        /// <summary>
        /// Returns the first wave with the highest count, or null when none are stored.
        /// </summary>
        public PwInfo BestPWave
        {
            get
            {
                int maxCount = -1;
                PwInfo result = null;
                foreach (var pWave in pWaves)
                {
                    var n = pWave.CountOfSimilar;
                    if (n <= maxCount) continue;
                    maxCount = n;
                    result = pWave;
                }
                return result;
            }
        }

        public SimilarPWaveAnalyzer_OneChannel(CyclicBuffer<float> channel, double samplingRate, int channelIndex)
        {
            this.channel = channel;
            this.samplingRate = samplingRate;
            this.channelIndex = channelIndex;
        }

        private int maxCount = 50;
        private double similarityThreshold = 0.9;
        private List<PwInfo> pWaves = new List<PwInfo>();

        public PwInfo AddPWave(IInterval<double> pWaveInterval)
        {
            // Seconds are rounded to sample indices; at 500 Hz, 1.20 to 1.30 s starts at sample
            // 600 and is 50 samples long.
            int begin = (int)(pWaveInterval.Begin * samplingRate + 0.5);
            int j = (int)(pWaveInterval.End * samplingRate + 0.5) - begin;
            var vector = new float[j];
            channel.Read(begin, vector, 0, j);

            var pWaveInfo = new PwInfo(begin, vector, channelIndex);
            foreach (var pWave in pWaves)
            {
                // The new wave is not yet in pWaves, so it is never compared with itself.
                double newRate = SimilarityAnalysis.GetSimilarity(pWaveInfo.NormalizedVector, pWaveInfo.Norm, pWave.NormalizedVector, pWave.Norm);
                if (newRate < similarityThreshold) continue;
                pWave.CountOfSimilar++;
                pWaveInfo.CountOfSimilar++;
            }
            pWaves.Add(pWaveInfo);
            // Dropping the oldest wave does not lower the counts it added to waves that stay.
            if (pWaves.Count > maxCount) pWaves.RemoveAt(0);
            return pWaveInfo;
        }
    }

    public class SimilarPWaveAnalyzer
    {
        private List<SimilarPWaveAnalyzer_OneChannel> channelAnalyzers = new List<SimilarPWaveAnalyzer_OneChannel>();

        public SimilarPWaveAnalyzer(IReadOnlyList<CyclicBuffer<float>> channels, double samplingRate)
        {
            int channelIndex = 0;
            foreach (var channel in channels)
            {
                channelAnalyzers.Add(new SimilarPWaveAnalyzer_OneChannel(channel, samplingRate, channelIndex));
                channelIndex++;
            }
        }

        public PwInfo BestPWave
        {
            get
            {
                PwInfo bestPWave = null;
                foreach(var channelAnalyzer in channelAnalyzers)
                {
                    var pWave = channelAnalyzer.BestPWave;
                    // A null from the first channel is replaced by any later channel's wave; later
                    // channels otherwise win only with a strictly higher count.
                    if (bestPWave is null || (!(pWave is null) && pWave.CountOfSimilar > bestPWave.CountOfSimilar)) bestPWave = pWave;
                }
                return bestPWave;
            }
        }

        public PwInfo AddPWave(IInterval<double> pWaveInterval)
        {
            PwInfo bestPWaveInfo = null;
            foreach (var channelAnalyzer in channelAnalyzers)
            {
                var pWaveInfo = channelAnalyzer.AddPWave(pWaveInterval);
                if (bestPWaveInfo is null || pWaveInfo.CountOfSimilar > bestPWaveInfo.CountOfSimilar) bestPWaveInfo = pWaveInfo;
            }
            return bestPWaveInfo;
        }
    }
}
