using System;

namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Streaming smoother over a sliding window of the last W samples (W = timeWeights.Length =
    /// rankWeights.Length): each sample is weighted by its place in time and by its rank among the
    /// window's values (0 = smallest), output = sum(w * x) / sum(w). Rank weights peaked at the
    /// middle make it a robust, median-like trend; time weights smooth it. Every input gives one
    /// output, for the window centre, so the output lags by (W - 1) / 2 samples. The window
    /// starts filled with zeros.
    /// </summary>
    public class RudimentaryTimeAndRankSmoothingFilter_Float
    {
        private readonly double[] timeWeights;
        private readonly double[] rankWeights;
        private readonly float[] window; // cyclic, oldest sample at position
        private int position;
        private readonly float[] sortedValues;
        private readonly double[] sortedTimeWeights;

        /// <param name="timeWeights">weight by age, index 0 = oldest sample of the window</param>
        /// <param name="rankWeights">weight by rank, index 0 = smallest value of the window</param>
        public RudimentaryTimeAndRankSmoothingFilter_Float(double[] timeWeights, double[] rankWeights)
        {
            this.timeWeights = (double[])timeWeights.Clone();
            this.rankWeights = (double[])rankWeights.Clone();
            window = new float[timeWeights.Length];
            sortedValues = new float[window.Length];
            sortedTimeWeights = new double[window.Length];
        }

        /// <summary>
        /// Feeds count samples and writes one output per sample.
        /// </summary>
        public void DoFilter(float[] sourceData, float[] destinationData, int sourceIndex, int destinationIndex, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Push(sourceData[sourceIndex + i]);
                destinationData[destinationIndex + i] = Smooth();
            }
        }

        /// <summary>
        /// Feeds count samples without output (to fill the window).
        /// </summary>
        public void DoMuteFilter(float[] sourceData, int sourceIndex, int count)
        {
            for (int i = 0; i < count; i++)
                Push(sourceData[sourceIndex + i]);
        }

        private void Push(float value)
        {
            window[position] = value;
            position = position + 1 == window.Length ? 0 : position + 1;
        }

        private float Smooth()
        {
            int length = window.Length;
            for (int k = 0, j = position; k < length; k++, j = j + 1 == length ? 0 : j + 1)
            {
                sortedValues[k] = window[j];
                sortedTimeWeights[k] = timeWeights[k];
            }
            Array.Sort(sortedValues, sortedTimeWeights);

            double sum = 0, weightSum = 0;
            for (int r = 0; r < length; r++)
            {
                double w = sortedTimeWeights[r] * rankWeights[r];
                sum += w * sortedValues[r];
                weightSum += w;
            }
            return (float)(sum / weightSum);
        }
    }
}
