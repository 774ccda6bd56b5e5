/*
 * Holds one segment from one channel: raw samples, a zero-mean unit-norm copy with its norm before
 * scaling, and a match count that SimilarPWaveAnalyzer_OneChannel raises.
 */
using System;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class PwInfo
    {
        private readonly int beginIndex;
        private readonly int endIndex;

        public int ChannelIndex { get; }

        public int Length { get; }

        public float[] Vector { get; }

        public float[] NormalizedVector { get; }

        public double Norm { get; }

        public int CountOfSimilar { get; set; }

        public PwInfo(int begin, float[] vector, int channelIndex)
        {
            beginIndex = begin;
            Length = vector.Length;
            endIndex = begin + Length;
            Vector = vector;
            // Cloned because Normalize works in place, so Vector keeps the raw samples.
            NormalizedVector = (float[])vector.Clone();
            Norm = SimilarityAnalysis.Normalize(NormalizedVector);
            CountOfSimilar = 0;
            ChannelIndex = channelIndex;
        }
    }
}
