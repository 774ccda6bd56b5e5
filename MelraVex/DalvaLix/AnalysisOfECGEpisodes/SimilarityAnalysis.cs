/*
 * Shape-matching helpers for signal segments. They cover centering with unit scaling, a score that
 * multiplies correlation by a factor for how close two amplitudes are, and a raw dot product for
 * pre-normalized vectors. A sliding search returns one best position per run of high scores.
 */
using System;
using System.Collections.Generic;
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public static class SimilarityAnalysis
    {
        /// <summary>
        /// Amplitude factor u(k) for norm ratio k in (0, 1]: k0 * k up to 0.7, then b1 + k1 * k;
        /// both pieces give 0.95 at k = 0.7, and the second reaches 1 at k = 1.
        /// </summary>
        private static double k0 = 1.3571428571428572;
        private static double k1 = 0.1666666666666668;
        private static double b1 = 0.95 - k1 * 0.7;

        /// <summary>
        /// Subtracts the mean and divides by the norm in place, returning the norm before scaling;
        /// a constant vector has norm 0, so every element becomes NaN.
        /// </summary>
        public static double Normalize(float[] vector)
        {
            int length = vector.Length;
            float m = 0;
            for (int i = 0; i < length; i++) m += vector[i];
            m /= length;
            for (int i = 0; i < length; i++) vector[i] -= m;
            double norm = 0;
            for (int i = 0; i < length; i++)
            {
                double x = vector[i];
                norm += x * x;
            }
            norm = Math.Sqrt(norm);
            float k = (float)(1 / norm);
            for (int i = 0; i < length; i++) vector[i] *= k;

            return norm;
        }

        /// <summary>
        /// Centers the caller's array in place but leaves its scale unchanged.
        /// </summary>
        public static double GetNorm(float[] vector)
        {
            int length = vector.Length;
            float m = 0;
            for (int i = 0; i < length; i++) m += vector[i];
            m /= length;
            for (int i = 0; i < length; i++) vector[i] -= m;
            double norm = 0;
            for (int i = 0; i < length; i++)
            {
                double x = vector[i];
                norm += x * x;
            }
            norm = Math.Sqrt(norm);

            return norm;
        }

        /// <summary>
        /// Dividing the dot product with the unit template by this window's norm gives their
        /// correlation, which u(k) then scales; windows under 1/100 of the template's norm score 0.
        /// For example, normT 2 and norm 1 give k 0.5 and u 0.679, so correlation 0.9 scores about
        /// 0.61.
        /// </summary>
        public static double GetSimilarity(float[] vectorT, double normT, float[] vector)
        {
            double norm = GetNorm(vector);

            if (norm * 100 < normT) return 0;

            double result = 0;
            int length = vectorT.Length;
            for (int i = 0; i < length; i++) result += vectorT[i] * vector[i];
            result /= norm;

            double k = norm < normT ? norm / normT : normT / norm;

            double u = k <= 0.7 ? k0 * k : b1 + k1 * k;

            double newRate = u * result;

            return newRate;
        }

        /// <summary>
        /// Applies the same 1/100 gate and u(k) factor as the three-argument overload, with the
        /// second norm passed in.
        /// </summary>
        public static double GetSimilarity(float[] vectorT, double normT, float[] vector, double norm)
        {
            if (norm * 100 < normT) return 0;

            double result = 0;
            int length = vectorT.Length;
            for (int i = 0; i < length; i++) result += vectorT[i] * vectorT[i];

            double k = norm < normT ? norm / normT : normT / norm;

            double u = k <= 0.7 ? k0 * k : b1 + k1 * k;

            double newRate = u * result;

            return newRate;
        }

        /// <summary>
        /// Plain dot product; it is a correlation only when both inputs came from Normalize, and
        /// vector2 must be at least as long as vector1.
        /// </summary>
        public static double GetCorrelationOfNormalizedVectors(float[] vector1, float[] vector2)
        {
            double result = 0;

            int length = vector1.Length;
            for (int i = 0; i < length; i++) result += vector1[i] * vector2[i];

            return result;
        }

        /// <summary>
        /// Slides the template one sample at a time from interval.Begin and, for each run of
        /// consecutive windows at or above the threshold, records the best-scoring window. A run
        /// still open after the loop is added at the end. Scores 0.90, 0.96, 0.97, 0.94 with
        /// threshold 0.95 yield one peak at the 0.97 window.
        /// </summary>
        public static List<Tuple<int, double>> GetSimilarityPeaks(float[] template, float[] data, IInterval<int> interval, double similarityThreshold = 0.95)
        {
            var vector = (float[])template.Clone();
            double norm = Normalize(vector);
            int length = template.Length;
            int first = interval.Begin;
            int last = interval.End - length;
            var v = new float[length];

            var peaks = new List<Tuple<int, double>>();
            double previousSimilarity = -1, maxSimilarity = -1;
            int maxIndex = -1;
            for (int index = first; index < last; index++)
            {
                Array.Copy(data, index, v, 0, length);
                double similarity = GetSimilarity(vector, norm, v);

                if (similarity >= similarityThreshold)
                {
                    if (similarity > maxSimilarity)
                    {
                        maxSimilarity = similarity;
                        maxIndex = index;
                    }
                }
                else if (previousSimilarity >= similarityThreshold)
                {
                    peaks.Add(new Tuple<int, double>(maxIndex, maxSimilarity));
                    maxSimilarity = -1;
                    maxIndex = -1;
                }
                previousSimilarity = similarity;
            }
            if (maxSimilarity >= similarityThreshold) peaks.Add(new Tuple<int, double>(maxIndex, maxSimilarity));

            return peaks;
        }
    }
}
