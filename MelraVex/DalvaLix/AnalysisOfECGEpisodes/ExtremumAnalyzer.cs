/*
 * Scans a ring buffer of float samples for local maxima and minima and writes each one as an
 * Extremum into a second ring buffer. Analyze resumes where the previous call stopped and tests
 * each candidate radius samples behind the scanned index, so every neighbour it compares against
 * has already been written. Skip moves the start to the current end without scanning.
 */
using System;
using System.Collections.Generic;
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class Extremum<TTime, TValue>
    {
        protected TTime time;
        protected TValue value;
        protected ExtremumTypeEnum type;

        public TTime Time => time;
        public TValue Value => value;
        public ExtremumTypeEnum Type => type;

        public Extremum(TTime time, TValue value, ExtremumTypeEnum type)
        {
            this.time = time;
            this.value = value;
            this.type = type;
        }
    }

    public class ExtremumAnalyzer_Float
    {
        protected int radius;
        protected CyclicBuffer<float> signal;
        protected CyclicBuffer<Extremum<long, float>> extremums;

        /// <summary>
        /// Next signal index to scan up to; the tested candidate lags it by radius.
        /// </summary>
        protected long signalIndex = 0;
        protected long extremumIndex = 0;


        public ExtremumAnalyzer_Float(CyclicBuffer<float> signal, CyclicBuffer<Extremum<long, float>> extremums, int radius = 1)
        {
            this.signal = signal;
            this.extremums = extremums;
            this.radius = radius;
        }

        public List<Extremum<long, float>> Analyze()
        {
            List<Extremum<long, float>> r = new List<Extremum<long, float>>();

            long signalPosition = signal.Position;
            long extremumPosition = extremums.Position;
            long i = signalIndex;
            while (i < signalPosition)
            {
                long t = i - radius;
                float currValue = signal[t];
                // A maximum must be ≥ every left neighbour and strictly > every right neighbour
                // within radius, so only the rightmost sample of a flat top is reported: for 1, 3,
                // 3, 2 with radius 1 the second 3 is kept.
                if ((signal[t - 1] <= currValue) && (signal[t + 1] < currValue))
                {
                    int k = 2;
                    while ((k <= radius) && (signal[t - k] <= currValue) && (signal[t + k] < currValue))
                        k++;
                    if (k > radius)
                    {
                        extremums[extremumPosition] = new Extremum<long, float>(t, currValue, ExtremumTypeEnum.Max);
                        extremumPosition++;
                    }
                }
                else if ((signal[t - 1] >= currValue) && (signal[t + 1] > currValue))
                {
                    int k = 2;
                    while ((k <= radius) && (signal[t - k] >= currValue) && (signal[t + k] > currValue))
                        k++;
                    if (k > radius)
                    {
                        extremums[extremumPosition] = new Extremum<long, float>(t, currValue, ExtremumTypeEnum.Min);
                        extremumPosition++;
                    }
                }
                i++;
            }
            signalIndex = signalPosition;
            // Extremums are written at their ring's own position, which is stored back once at the
            // end.
            extremums.Position = extremumPosition;
            return r;
        }

        public void Skip()
        {
            signalIndex = signal.Position;
        }
    }
}
