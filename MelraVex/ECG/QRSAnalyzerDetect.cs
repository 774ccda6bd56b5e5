using MelraVex.MathLib.Filters;
using MelraVex.MathLib.Resampling;
using System;
using System.Collections.Generic;

namespace MelraVex.ECG
{
    /// <summary>
    /// Анализатор ЭКГ.
    /// </summary>
    public partial class QRSAnalyzer
    {
#region PublicMethods
        /// <summary>
        /// Определение границ зубца P, комплекса QRS и конца зубца T одного кардиоцикла.
        /// </summary>
        /// <param name="signals">Сигналы каналов (В) с исходной частотой дискретизации.</param>
        /// <param name="syncType">Какие маркеры синхронизировать между каналами.</param>
        /// <param name="filtering">Фильтровать каналы полосовым фильтром 0,05-40 Гц.</param>
        /// <param name="mainsRejection">Подавлять сетевую помеху.</param>
        /// <param name="searchPWave">Искать зубец P.</param>
        /// <param name="searchTWave">Искать зубец T.</param>
        /// <param name="fixedPB">Заданное начало P (индекс отсчета в signals) или -1.</param>
        /// <param name="fixedPE">Заданный конец P или -1.</param>
        /// <param name="fixedQRSB">Заданное начало QRS или -1.</param>
        /// <param name="fixedQRSE">Заданный конец QRS или -1.</param>
        /// <param name="fixedTE">Заданный конец T или -1.</param>
        /// <param name="rPeakTime">Время R-пика от начала сигналов (сек).</param>
        /// <param name="previousTEnd">Конец зубца T предыдущего кардиоцикла от начала сигналов (сек); зубец P ищется не раньше.</param>
        /// <returns>Параметры по каналам (null для неактивных), время в секундах от начала сигналов.</returns>
        public QRSParams[] Detect(float[][] signals, QRSMarkersSyncType syncType, bool filtering, bool mainsRejection, bool searchPWave, bool searchTWave, int fixedPB, int fixedPE, int fixedQRSB, int fixedQRSE, int fixedTE, double rPeakTime, double previousTEnd)
        {
            QRSParams[] result = new QRSParams[channels.Length];
            decimatedQRS = new float[channels.Length][];
            filteredQRS = new float[channels.Length][];
            firstDerivative = new float[channels.Length][];
            // Bends are measured against runs of about 24 ms at the filtering frequency.
            stableInterval = (int)(0.024 * filteringFrequency + 0.5);

            // Working data is scaled and filtered at the working frequency, then decimated,
            // notch-filtered and smoothed at the filtering frequency, where the slopes are taken.
            for (int c = 0; c < channels.Length; c++)
            {
                if (!channels[c])
                    continue;
                qrsData[c] = (float[])signals[c].Clone();
                MathMethods.MulConst(qrsData[c], ampCoeff);
                if (filtering)
                    qrsData[c] = doFilter(filters[c], qrsData[c]);
                if (filteringFrequency < frequency)
                    decimatedQRS[c] = new OnLineStepwiseSignalResampler(frequency, filteringFrequency).Resample(qrsData[c], qrsData[c].Length);
                else decimatedQRS[c] = (float[])qrsData[c].Clone();
                if (mainsRejection)
                    decimatedQRS[c] = doFilter(rejector, decimatedQRS[c]);
                filteredQRS[c] = doFilter(noiseFilter_1, decimatedQRS[c]);
                firstDerivative[c] = calcDerivative(filteredQRS[c]);
                currentComplexes[c] = QRSComplexInternalParameters.Empty();
                result[c] = new QRSParams();
            }
            isGeneratedSignal = isGeneratedECG();

            // QRS: around the steepest slope near the R peak, the complex is bounded by quiet runs
            // of 10 ms whose slope stays under 5% of the steepest one; the first bend after the
            // left run is the start and the last bend before the right run is the end, each
            // reaching a slope under 10% of the steepest one.
            int run = (int)(0.01 * filteringFrequency + 0.5);
            for (int c = 0; c < channels.Length; c++)
            {
                if (!channels[c])
                    continue;
                float[] d = firstDerivative[c];
                int r = Math.Min(d.Length - 2, Math.Max(1, (int)(rPeakTime * sourceFrequency / frequency * filteringFrequency + 0.5)));
                int nbhood = (int)(0.08 * filteringFrequency + 0.5);
                int steep = r;
                for (int i = Math.Max(1, r - nbhood); i <= Math.Min(d.Length - 2, r + nbhood); i++)
                    if (Math.Abs(d[i]) > Math.Abs(d[steep]))
                        steep = i;
                double quietLevel = 0.05 * Math.Abs(d[steep]);
                int b = steep;
                for (int k = 0; k < run && b > 0; b--)
                    k = Math.Abs(d[b - 1]) < quietLevel ? k + 1 : 0;
                int e = steep;
                for (int k = 0; k < run && e < d.Length - 1; e++)
                    k = Math.Abs(d[e + 1]) < quietLevel ? k + 1 : 0;
                result[c].QRSB = fixedQRSB >= 0 ? fixedQRSB / frequency : findQRSBound(c, b, steep, Math.Min(b + run - 1, steep), 2 * quietLevel, true);
                result[c].QRSE = fixedQRSE >= 0 ? fixedQRSE / frequency : findQRSBound(c, steep, e, Math.Max(e - run + 1, steep), 2 * quietLevel, false);
            }
            if ((syncType & QRSMarkersSyncType.SyncQRSBE) != 0)
                SynchronizeQRSBE(result);

            // P: the largest deviation from the PR level 40 to 300 ms before QRS onset, but not
            // before the previous beat's T end, kept if it is at least 50 uV and three times the
            // noise above 30 Hz there.
            for (int c = 0; c < channels.Length; c++)
            {
                if (!channels[c])
                    continue;
                QRSParams par = result[c];
                int qrsB = (int)(par.QRSB * filteringFrequency + 0.5);
                int tEnd = (int)(previousTEnd * sourceFrequency / frequency * filteringFrequency + 0.5);
                int w0 = Math.Max(Math.Max(0, tEnd), qrsB - (int)(0.3 * filteringFrequency + 0.5));
                int w1 = qrsB - (int)(0.04 * filteringFrequency + 0.5);
                if (searchPWave && par.QRSB > 0 && w1 > w0)
                {
                    float[] pData = doFilter(pIntervalUsefulDataFilter, decimatedQRS[c]);
                    float[] pNoise = doFilter(pIntervalNoiseDataFilter, decimatedQRS[c]);
                    double level = pData[qrsB - (int)(0.01 * filteringFrequency + 0.5)];
                    int top = findExtreme(pData, w0, w1, true), bottom = findExtreme(pData, w0, w1, false);
                    int v = pData[top] - level >= level - pData[bottom] ? top : bottom;
                    double noise = 0;
                    for (int i = w0; i < w1; i++)
                        noise += pNoise[i] * pNoise[i];
                    noise = Math.Sqrt(noise / (w1 - w0));
                    double amplitude = pData[v] - level;
                    if (Math.Abs(amplitude) >= 5e-5 && Math.Abs(amplitude) >= 3 * noise)
                    {
                        int sign = Math.Sign(amplitude);
                        par.PB = findKnee(pData, Math.Max(0, v - (int)(0.12 * filteringFrequency + 0.5)), v, sign) / filteringFrequency;
                        par.PE = findKnee(pData, v, qrsB, sign) / filteringFrequency;
                        par.PVertex = v / filteringFrequency;
                        par.PAmplitude = amplitude;
                    }
                }
                if (fixedPB >= 0)
                    par.PB = fixedPB / frequency;
                if (fixedPE >= 0)
                    par.PE = fixedPE / frequency;
            }
            if ((syncType & QRSMarkersSyncType.SyncPWave) != 0)
                SynchronizePWave(result);

            // T: the largest deviation from the isoline 60 to 400 ms after QRS end, kept if it is
            // at least 50 uV; its end is the knee within 250 ms after the vertex.
            for (int c = 0; c < channels.Length; c++)
            {
                if (!channels[c])
                    continue;
                QRSParams par = result[c];
                if (par.QRSB > 0)
                    par.Isoline = calcIsoline(c, par.QRSB, par.PE);
                float[] t = filteredQRS[c];
                int qrsE = (int)(par.QRSE * filteringFrequency + 0.5);
                int w0 = qrsE + (int)(0.06 * filteringFrequency + 0.5);
                int w1 = Math.Min(t.Length - 1, qrsE + (int)(0.4 * filteringFrequency + 0.5));
                if (searchTWave && par.QRSE > 0 && w1 > w0)
                {
                    int top = findExtreme(t, w0, w1, true), bottom = findExtreme(t, w0, w1, false);
                    int v = t[top] - par.Isoline >= par.Isoline - t[bottom] ? top : bottom;
                    double amplitude = t[v] - par.Isoline;
                    if (Math.Abs(amplitude) >= 5e-5)
                    {
                        par.TE = findKnee(t, v, Math.Min(t.Length - 1, v + (int)(0.25 * filteringFrequency + 0.5)), Math.Sign(amplitude)) / filteringFrequency;
                        par.TVertex = v / filteringFrequency;
                        par.TAmplitude = amplitude;
                    }
                }
                if (fixedTE >= 0)
                    par.TE = fixedTE / frequency;
            }
            if ((syncType & QRSMarkersSyncType.SyncTE) != 0)
                SynchronizeTE(result);

            // Times so far are at the working frequency; they go back to the time of the signals.
            for (int c = 0; c < channels.Length; c++)
                if (result[c] != null)
                    result[c].MulParams(1 / timeCoeff, 1);
            return result;
        }
#endregion

        /// <summary>
        /// Граница QRS по самому раннему (начало) или самому позднему (конец) значимому
        /// экстремальному интервалу в окне.
        /// </summary>
        /// <returns>Граница (сек) или fallbackIndex, если подходящих интервалов нет.</returns>
        private double findQRSBound(int channelNumber, int beginIndex, int endIndex, int fallbackIndex, double edgeLevel, bool isBegin)
        {
            // As in the vertex search, bends are looked for at 5 and then at 3 degrees (only at 3
            // for low-amplitude channels). Bends turning less than a quarter of the strongest turn
            // in the window are noise. The chosen bend must start (end) where the slope is under
            // edgeLevel, otherwise the real bound was too flat for this angle.
            for (double angle = lowAmplitudeChannel[channelNumber] ? 3 : 5; angle >= 3; angle -= 2)
            {
                List<int> begins = new List<int>(), lengths = new List<int>();
                List<double> turns = new List<double>();
                // Bends of both directions count: a start may turn up or down, and so may an end.
                for (int type = 0; type < 2; type++)
                {
                    List<int> typeBegins = new List<int>(), typeLengths = new List<int>();
                    List<double> typeTurns = new List<double>();
                    findExtremeIntervals(beginIndex, endIndex, channelNumber, type == 0, angle, typeBegins, typeTurns, typeLengths);
                    analyzeExtremeIntervals(typeBegins, typeTurns, typeLengths, channelNumber);
                    begins.AddRange(typeBegins);
                    lengths.AddRange(typeLengths);
                    turns.AddRange(typeTurns);
                }
                double maxTurn = 0;
                foreach (double turn in turns)
                    maxTurn = Math.Max(maxTurn, turn);
                int best = -1;
                for (int i = 0; i < begins.Count; i++)
                    if (turns[i] >= 0.25 * maxTurn && (best < 0 || (isBegin ? begins[i] < begins[best] : begins[i] + lengths[i] > begins[best] + lengths[best])))
                        best = i;
                if (best >= 0 && Math.Abs(firstDerivative[channelNumber][isBegin ? begins[best] : begins[best] + lengths[best] - 1]) < edgeLevel)
                {
                    double exactVertex;
                    findExtremeIntervalsVertex(begins[best], lengths[best], channelNumber, out exactVertex, true, isBegin);
                    return exactVertex;
                }
            }
            return fallbackIndex / filteringFrequency;
        }

        /// <summary>
        /// Точка между from и to, наиболее удаленная от хорды (в сторону, противоположную зубцу).
        /// </summary>
        private static int findKnee(float[] data, int from, int to, int sign)
        {
            int knee = from;
            double maxDistance = 0;
            for (int i = from + 1; i < to; i++)
            {
                double distance = sign * (data[from] + (data[to] - data[from]) * (i - from) / (double)(to - from) - data[i]);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    knee = i;
                }
            }
            return knee;
        }

        /// <summary>
        /// Производная в тех же единицах, что и при уточнении вершин: (рад)/1000 (сек) * 0.2.
        /// </summary>
        private float[] calcDerivative(float[] data)
        {
            float[] derivative = new float[data.Length];
            float scale = 1000 * filteringFrequency * 0.2f;
            derivative[0] = (data[1] - data[0]) * scale;
            derivative[data.Length - 1] = (data[data.Length - 1] - data[data.Length - 2]) * scale;
            for (int i = 1; i < data.Length - 1; i++)
                derivative[i] = (data[i + 1] - data[i - 1]) * 0.5f * scale;
            return derivative;
        }

        private static float[] doFilter(DoublePassIIRFilter_Float filter, float[] data)
        {
            float[] filtered = new float[data.Length];
            filter.DoFilter(data, filtered, 0, 0, data.Length);
            return filtered;
        }
    }
}
