/*
 * Base for detectors that scan a multichannel signal in chunks of limited size. Start stores the
 * channel count and rate, calls Init, asks the subclass for its chunk limit and allocates one
 * reusable buffer per channel. Analyze copies consecutive chunks of every channel into those
 * buffers, hands each chunk to AnalyzeSmallPortion and joins the returned marks in order. Start
 * must run before Analyze, and calling it again resets the detector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.Common;
using MelraVex.MathLib.Common;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public abstract class Detector<TSrc, TDst>
    {
        int maxSmallPortionLength;
        private int countOfChannels;
        private double samplingRate;
        /// <summary>
        /// One array per channel, sized by GetMaxSmallPortionLength and reused for every chunk; on
        /// each AnalyzeSmallPortion call only the first count entries belong to the current chunk.
        /// </summary>
        TSrc[][] smallPortion;

        // Эта функция должна производить необходимые действия для инициализации детектора
        protected abstract void Init();

        // Эта функция должна возвращать максимально возможную длину для обрабатываемых порций
        protected abstract int GetMaxSmallPortionLength();

        // Эта функция должна обрабатывать порцию сигнала, и возвращать список найденных меток
        protected abstract List<TDst> AnalyzeSmallPortion(TSrc[][] data, int count);

        public int CountOfChannels => countOfChannels;

        public double SamplingRate => samplingRate;

        // Функция должна быть вызвана при старте детектора.
        // Вызов этой функции эквивалентен сбросу конечного автомата в начальное состояние
        public void Start(int countOfChannels, double samplingRate)
        {
            this.countOfChannels = countOfChannels;
            this.samplingRate = samplingRate;

            Init();

            maxSmallPortionLength = GetMaxSmallPortionLength();

            smallPortion = new TSrc[countOfChannels][];
            for (int i = 0; i < countOfChannels; i++)
                smallPortion[i] = new TSrc[maxSmallPortionLength];
        }

        public List<TDst> Analyze(IReadOnlyList<IDTSignal<TSrc>> data, int index, int count)
        {
            if (data == null)
                throw new ArgumentNullException();
            if ((index < 0) || (count < 0) || (data.Count < countOfChannels))
                throw new ArgumentException();

            List<TDst> r = new List<TDst>();
            int i = index;
            int n = count;
            while (n > 0)
            {
                // Chunks take the full limit until the remainder is shorter: with a limit of 250
                // and count 600 the subclass sees 250, 250 and 100 samples.
                int c = (n < maxSmallPortionLength) ? n : maxSmallPortionLength;
                for (int j = 0; j < countOfChannels; j++)
                    if (data[j].Read(i, smallPortion[j], 0, c) != c)
                        throw new ArgumentException();
                r.AddRange(AnalyzeSmallPortion(smallPortion, c));
                i += c;
                n -= c;
            }
            return r;
        }

        public List<TDst> Analyze(IReadOnlyList<TSrc[]> data, int index, int count)
        {
            if (count == 0)
                return new List<TDst>();
            // Each array is viewed from index for count samples, so the inner call starts at 0; a
            // zero count returns before any wrapping.
            IReadOnlyList<IDTSignal<TSrc>> wrapper =
                data.Select(x => new ArrayBasedDTSignal<TSrc>(x, index, count, false)).ToList();
            return Analyze(wrapper, 0, count);
        }
    }
}
