using System;
using System.Collections.Generic;

namespace MelraVex.MathLib.Filters
{
    /// <summary>
    /// Basic statistics and peak search on float arrays, in plain managed code. Ranges are
    /// given as (start, count); returned indices are absolute indices into the array.
    /// </summary>
    public static class BasicWithoutIPP
    {
        /// <summary>
        /// Indices of the first minimum and the first maximum in the range (start if count is 0).
        /// </summary>
        public static void CalcMinMax(float[] data, int start, int count, out int minIndex, out int maxIndex)
        {
            minIndex = start;
            maxIndex = start;
            for (int i = start + 1; i < start + count; i++)
            {
                if (data[i] < data[minIndex])
                    minIndex = i;
                if (data[i] > data[maxIndex])
                    maxIndex = i;
            }
        }

        /// <summary>
        /// Maximum minus minimum over the range.
        /// </summary>
        public static float Amplitude(float[] data, int start, int count)
        {
            int minIndex, maxIndex;
            CalcMinMax(data, start, count, out minIndex, out maxIndex);
            return data[maxIndex] - data[minIndex];
        }

        public static float AverageValue(float[] data)
        {
            return AverageValue(data, 0, data.Length);
        }

        public static float AverageValue(float[] data, int start, int count)
        {
            double sum = 0;
            for (int i = start; i < start + count; i++)
                sum += data[i];
            return (float)(sum / count);
        }

        /// <summary>
        /// Mean and (population) standard deviation of the whole array.
        /// </summary>
        public static void StdDevAndMid(float[] data, out float mean, out float standardDeviation)
        {
            StdDevAndMid(data, 0, data.Length, out mean, out standardDeviation);
        }

        /// <summary>
        /// Mean and (population) standard deviation of the range.
        /// </summary>
        public static void StdDevAndMid(float[] data, int start, int count, out float mean, out float standardDeviation)
        {
            double sum = 0;
            for (int i = start; i < start + count; i++)
                sum += data[i];
            double m = sum / count;
            double squares = 0;
            for (int i = start; i < start + count; i++)
                squares += (data[i] - m) * (data[i] - m);
            mean = (float)m;
            standardDeviation = (float)Math.Sqrt(squares / count);
        }

        /// <summary>
        /// Mode by histogram: values in [low, high] are put into bins of width step from low, and
        /// the result is the mean of the values in the fullest bin. Returns false (and 0) when no
        /// value is in range or several bins are equally full.
        /// </summary>
        public static bool ModeValue(float[] data, float low, float high, float step, out float mode)
        {
            int binCount = (int)Math.Floor((high - low) / step) + 1;
            var counts = new int[binCount];
            var sums = new double[binCount];
            for (int i = 0; i < data.Length; i++)
            {
                float v = data[i];
                if (v < low || v > high)
                    continue;
                int bin = (int)((v - low) / step);
                counts[bin]++;
                sums[bin] += v;
            }

            int best = 0;
            bool unique = true;
            for (int b = 1; b < binCount; b++)
            {
                if (counts[b] > counts[best])
                {
                    best = b;
                    unique = true;
                }
                else if (counts[b] == counts[best])
                    unique = false;
            }

            mode = 0;
            if (counts[best] == 0 || !unique)
                return false;
            mode = (float)(sums[best] / counts[best]);
            return true;
        }

        /// <summary>
        /// Alternating minima and maxima of the range. A candidate maximum (minimum) is a sample
        /// not exceeded (not undercut) within the neighbourhood radius given by around;
        /// consecutive candidates of one kind keep the most extreme, and a candidate is kept only
        /// if it differs from the previous kept extremum by more than threshold. With
        /// boundedByMinima the sequence is trimmed to start and end with a minimum, so min[i] and
        /// min[i + 1] bracket max[i] and min has one more entry than max (or none without maxima).
        /// </summary>
        public static void FindPeaksOR(float[] data, int start, int count, float threshold,
            PeaksArroundType around, bool boundedByMinima, out List<int> max, out List<int> min)
        {
            int
            radius = (int)around,
            end = start + count;

            // Extrema in order, kinds alternating: index and whether it is a maximum.
            var indices = new List<int>();
            var isMax = new List<bool>();
            for (int i = start; i < end; i++)
            {
                int
                from = Math.Max(start, i - radius),
                to = Math.Min(end - 1, i + radius);
                bool candidateMax = true, candidateMin = true;
                for (int j = from; j <= to && (candidateMax || candidateMin); j++)
                {
                    // Ties go to the earliest sample of a plateau.
                    if (data[j] > data[i] || (j < i && data[j] == data[i]))
                        candidateMax = false;
                    if (data[j] < data[i] || (j < i && data[j] == data[i]))
                        candidateMin = false;
                }
                // A constant stretch is neither.
                if (candidateMax && candidateMin)
                    continue;
                if (!candidateMax && !candidateMin)
                    continue;

                int last = indices.Count - 1;
                if (last < 0)
                {
                    indices.Add(i);
                    isMax.Add(candidateMax);
                }
                else if (isMax[last] == candidateMax)
                {
                    if (candidateMax ? data[i] > data[indices[last]] : data[i] < data[indices[last]])
                        indices[last] = i;
                }
                else if (Math.Abs(data[i] - data[indices[last]]) > threshold)
                {
                    indices.Add(i);
                    isMax.Add(candidateMax);
                }
            }

            int
            first = 0,
            stop = indices.Count;
            if (boundedByMinima)
            {
                if (first < stop && isMax[first])
                    first++;
                if (stop > first && isMax[stop - 1])
                    stop--;
            }

            max = new List<int>();
            min = new List<int>();
            for (int k = first; k < stop; k++)
            {
                if (isMax[k])
                    max.Add(indices[k]);
                else
                    min.Add(indices[k]);
            }
        }
    }
}
