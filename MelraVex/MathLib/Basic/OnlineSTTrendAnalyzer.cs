using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.Common;

namespace MelraVex.MathLib.Basic
{
    /// <summary>
    /// Measures the ST level of normal beats on every channel and reports one result per cell of
    /// cellStep seconds. The ST level of a beat is the mean at J+60..80 ms minus the mean of the
    /// PR segment (40..10 ms before QRS onset); a cell holds the median over its beats. The
    /// base level of a channel is the mean cell level over the first interval seconds, and
    /// levels are reported only once the base level is known.
    /// </summary>
    public class OnlineSTTrendAnalyzer
    {
        private int dimension;
        private double samplingRate;
        private int interval;
        private int cellStep;

        // Seconds a cell stays open after its end, so that late beats still reach it.
        private double cellDelay = 2.0;

        private CyclicBuffer<float>[] signal;
        private List<QRST> pending = new List<QRST>();
        private Dictionary<int, List<float>[]> cells = new Dictionary<int, List<float>[]>();
        private int cellIndex = 0;

        private double[] baseSum;
        private int[] baseCount;
        private float?[] baseLevel;

        public OnlineSTTrendAnalyzer(int dimension, double samplingRate, int interval, int cellStep)
        {
            this.dimension = dimension;
            this.samplingRate = samplingRate;
            this.interval = interval;
            this.cellStep = cellStep;

            signal = new CyclicBuffer<float>[dimension];
            for (int i = 0; i < dimension; i++)
                signal[i] = CyclicBuffer<float>.FromLength((int)(10.0 * samplingRate));

            baseSum = new double[dimension];
            baseCount = new int[dimension];
            baseLevel = new float?[dimension];
        }

        public IReadOnlyList<float?> ChannelSTBaseLevel => baseLevel;

        public event EventHandler<STLevelInfo> ResultReceived;

        long ToSample(double time) => (long)Math.Round(time * samplingRate);

        float GetMean(int channel, long begin, long end)
        {
            double sum = 0;
            for (long i = begin; i < end; i++) sum += signal[channel][i];
            return (float)(sum / (end - begin));
        }

        /// <summary>
        /// Returns false while the beat's ST segment has not arrived yet. Beats that are no longer
        /// in the buffer or belong to a finished cell are dropped.
        /// </summary>
        bool TryMeasure(QRST qrs, long position)
        {
            long isoBegin = ToSample(qrs.QRSBegin - 0.04);
            long isoEnd = ToSample(qrs.QRSBegin - 0.01);
            long stBegin = ToSample(qrs.QRSEnd + 0.06);
            long stEnd = ToSample(qrs.QRSEnd + 0.08);
            if (stEnd > position) return false;

            int cell = (int)Math.Floor(qrs.RefPoint / cellStep);
            if (isoBegin < 0 || isoBegin < position - signal[0].Length || cell < cellIndex) return true;

            List<float>[] levels;
            if (!cells.TryGetValue(cell, out levels))
            {
                levels = new List<float>[dimension];
                for (int i = 0; i < dimension; i++) levels[i] = new List<float>();
                cells.Add(cell, levels);
            }
            for (int i = 0; i < dimension; i++)
                levels[i].Add(GetMean(i, stBegin, stEnd) - GetMean(i, isoBegin, isoEnd));
            return true;
        }

        void FinishCell()
        {
            List<float>[] beats;
            cells.TryGetValue(cellIndex, out beats);
            cells.Remove(cellIndex);
            cellIndex++;

            var levels = new float?[dimension];
            for (int i = 0; i < dimension; i++)
            {
                if (beats == null || beats[i].Count == 0) continue;
                var sorted = beats[i].OrderBy(x => x).ToList();
                levels[i] = sorted[sorted.Count / 2];
                if (baseLevel[i] == null)
                {
                    baseSum[i] += levels[i].Value;
                    baseCount[i]++;
                }
            }

            for (int i = 0; i < dimension; i++)
            {
                // A channel with no data during the first interval learns from later cells.
                if (baseLevel[i] == null && cellIndex * cellStep >= interval && baseCount[i] > 0)
                    baseLevel[i] = (float)(baseSum[i] / baseCount[i]);
                if (baseLevel[i] == null) levels[i] = null;
            }

            ResultReceived?.Invoke(this, new STLevelInfo(levels));
        }

        /// <summary>
        /// data holds length new samples per channel starting at index; complexes are the beats
        /// found since the last call, with times in seconds from the first sample.
        /// </summary>
        public void Analyze(IReadOnlyList<float[]> data, int index, int length, IReadOnlyList<QRST> complexes)
        {
            for (int i = 0; i < dimension; i++)
                signal[i].Append(data[i], index, length);
            long position = signal[0].Position;

            pending.AddRange(complexes.Where(x => x.IsNormal));
            pending.RemoveAll(x => TryMeasure(x, position));

            // One result per cell, also for cells without beats, so the cell count tracks time.
            while (position >= ToSample((cellIndex + 1) * cellStep + cellDelay))
                FinishCell();
        }
    }
}
