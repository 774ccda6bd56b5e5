/*
 * Sets up a QRSAnalyzer and makes per-channel ECG boundaries agree across channels. The
 * constructor derives a working frequency and a capped filtering frequency from the sampling rate
 * and correction factors, sizes the per-channel arrays from the activity flags, and builds the
 * band-pass, band-reject and high-pass filters the instance keeps. SynchronizeQRSBE and
 * SynchronizeTE are static and touch only the QRSParams array passed in, rewriting its QRSB/QRSE
 * or TE/TVertex values so that channels share one value. Each picks that value by clustering or by
 * trimming outliers from a sorted list, and calcQRSDistance supplies the distance the QRS
 * clustering compares against its tolerance.
 */
using MelraVex.MathLib;
using MelraVex.MathLib.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.Common;

namespace MelraVex.ECG
{
    /// <summary>
    /// Ананлизатор ЭКГ.
    /// </summary>
    public partial class QRSAnalyzer
    {
#region Attributes
        /// <summary>
        /// Коэффициент изменения гидрографа.
        /// </summary>
        private readonly float timeCoeff = 1;  //отличен от 1 при работе с ХолтерЭКГ

        /// <summary>
        /// Коэффициент смены мастшатба: mcv->uV.
        /// </summary>
        private readonly float ampCoeff = 1;

        /// <summary>
        /// Первый активный канал.
        /// </summary>
        private int firstAnalyzedChannelIndex = -1;
#endregion

#region Constructors
        /// <summary>
        /// Конструктор - создает экземпляр класса QRSAnalyzer.
        /// </summary>
        /// <param name="freq">Частота дискретизации обрабатываемых данных.</param>
        /// <param name="channelsActivity">Флаги, ативны ли каналы.</param>
        /// <param name="filteringFreq">Частота для фильтрации исходных данных.</param>
        /// <param name="hrCorrection">Коэффициент изменения гидрографа: 0,2; 0,5; 1,25; 2; 5; 25; 250.</param>
        /// <param name="ampCorrection">Коэффициент изменения масштаба сигнала: 0,5; 2; 10.</param>
        /// <param name="lowAmpChannel">Признак низко-амплитудных каналов.</param>
        /// <param name="mainsFrequency">Частота питающей сети.</param>
        public QRSAnalyzer(float freq, bool[] channelsActivity, float filteringFreq, float hrCorrection = 1, float ampCorrection = 1, bool[] lowAmpChannel = null, float mainsFrequency = 50)
        {
            // The working frequency is the source frequency divided by the time correction, for
            // example 1000 Hz / 2 = 500 Hz.
            sourceFrequency = freq;
            frequency = freq / hrCorrection;
            timeCoeff = hrCorrection;
            // The amplitude factor is stored as the reciprocal of the correction, so ampCorrection
            // 2 gives ampCoeff 0.5 and ampCorrection 0.5 gives 2.
            ampCoeff = 1 / ampCorrection;
            // The filtering frequency is never allowed above the working frequency.
            if (filteringFreq <= frequency)
                filteringFrequency = filteringFreq;
            else filteringFrequency = frequency;

            // Every per-channel array is sized from channelsActivity.Length, so index i means the
            // same channel in all of them; a null channelsActivity throws here.
            channels = new bool[channelsActivity.Length];
            lowAmplitudeChannel = new bool[channelsActivity.Length];
            // Only the slots are allocated here; the complex entries and the qrsData rows stay
            // null after construction.
            currentComplexes = new QRSComplexInternalParameters[channels.Length];
            previousComplexes = new QRSComplexInternalParameters[channels.Length];
            qrsData = new float[channels.Length][];

            // One filter object per channel, filled in the loop below, so no filter instance is
            // shared between channels.
            filters = new DoublePassIIRFilter_Float[channels.Length];
            // The detection filters are designed for the filtering frequency, but the per-channel
            // filters below use the working frequency.
            noiseFilter_1 = new DoublePassIIRFilter_Float(MelraVex.MathLib.Filters.ButterworthIIRF_Designing.GetCoefficients_1(FilterType.BandPassFilter, 4, 1, filteringFrequency, 0.05, 25, Math.Sqrt(0.5)), 3);
            // Together with noiseFilter_1 this splits the band at 25 Hz: 0.05–25 Hz and 25–50 Hz,
            // both designed at the filtering frequency.
            noiseFilter_2 = new DoublePassIIRFilter_Float(MelraVex.MathLib.Filters.ButterworthIIRF_Designing.GetCoefficients_1(FilterType.BandPassFilter, 4, 1, filteringFrequency, 25, 50, Math.Sqrt(0.5)), 3);
            // The notch is centred on the mains frequency with a width of a third of it, for
            // example 50 Hz with a width of about 16.7 Hz.
            rejector = new DoublePassIIRFilter_Float(MelraVex.MathLib.Filters.ButterworthIIRF_Designing.GetCoefficients_2(FilterType.BandRejectFilter, 2, 2, filteringFrequency, mainsFrequency, mainsFrequency / 3, Math.Sqrt(0.5)), 3);
            ((DoublePassFilter<float>)rejector).LengthOfTransientZone = (int)(5 * freq + 0.5);
            // The P-interval pair splits the spectrum at 30 Hz: a 0.05–30 Hz band pass and a 30 Hz
            // high pass, both at the filtering frequency.
            pIntervalUsefulDataFilter = new DoublePassIIRFilter_Float(MelraVex.MathLib.Filters.ButterworthIIRF_Designing.GetCoefficients_1(FilterType.BandPassFilter, 4, 1, filteringFrequency, 0.05f, 30.0f, Math.Sqrt(0.5)), 3);
            pIntervalNoiseDataFilter = new DoublePassIIRFilter_Float(MelraVex.MathLib.Filters.ButterworthIIRF_Designing.GetCoefficients_1(FilterType.HighPassFilter, 4, 1, filteringFrequency, 30, Math.Sqrt(0.5)), 3);

            // The loop covers inactive channels too, so every channel gets a filter and a
            // low-amplitude flag whatever its activity flag.
            for (int i = 0; i < channelsActivity.Length; i++)
            {
                // Each channel filter passes 0.05–40 Hz and is designed at the working frequency,
                // e.g. 500 Hz when a 1000 Hz source has hrCorrection 2.
                filters[i] = new DoublePassIIRFilter_Float(MelraVex.MathLib.Filters.ButterworthIIRF_Designing.GetCoefficients_1(FilterType.BandPassFilter, 4, 2, frequency, 0.05, 40, Math.Sqrt(0.5)), 3);
                channels[i] = channelsActivity[i];
                // Records the lowest index of an active channel, e.g. flags {false, true, true}
                // give 1; with no active channel it stays -1.
                if (channels[i] && firstAnalyzedChannelIndex == -1)
                    firstAnalyzedChannelIndex = i;
                // With no low-amplitude flags every channel counts as normal. A shorter flag array
                // throws.
                lowAmplitudeChannel[i] = lowAmpChannel != null ? lowAmpChannel[i] : false;
            }
            firstDetection = true;
            isGeneratedSignal = false;
        }
#endregion

#region Methods
        /// <summary>
        /// Синхронизация границ комплексов согласно результатам анализа ЭКГ.
        /// </summary>
        /// <param name="resultQRSParams">Параметры ЭКГ.</param>
        /// <param name="hrCorrection">Множитель для расчета смещения по времени P волны.</param>
        public static void SynchronizeQRSBE(QRSParams[] resultQRSParams, float hrCorrection = 1)
        {
            // A null array returns with nothing changed.
            if (resultQRSParams != null)
            {
                // Only channels with a positive QRS duration take part in clustering.
                List<int> qrsResult = new List<int>(resultQRSParams.Length);
                // result flags detected channels by their original index, and qrsResult lists
                // those indices in ascending order; e.g. flags {false, true, true, false, true}
                // give qrsResult {1, 2, 4}.
                bool[] result = new bool[resultQRSParams.Length];
                for (int k = 0; k < resultQRSParams.Length; k++)
                {
                    // A null entry or one with QRSDuration ≤ 0 is left out of clustering and of
                    // the pair and single cases, but the fallback branch further down still reads
                    // and writes such non-null entries.
                    if (resultQRSParams[k] != null && resultQRSParams[k].QRSDuration > 0)
                    {
                        qrsResult.Add(k);
                        result[k] = true;
                    }
                    else result[k] = false;
                }

                // The branch depends on how many channels were detected: three or more go to
                // clustering, two to an overlap test, one is copied to all, and none marks all
                // with -1.
                if (qrsResult.Count > 2)
                {
                    //обнаружение максимального кластера 
                    double T1 = 0.025 / hrCorrection;

                    // These count only detected channels, so the rows and columns of the distance
                    // matrix are compact positions; with T1 = 0.025 / hrCorrection the tolerance
                    // is 25 ms at hrCorrection 1 and 12.5 ms at 2.
                    int globalAnalisedChannels = 0, localAnalisedChannels = 0; //счетчик обработанных каналов
                    // Maps a compact row back to its original channel index; the span reads and
                    // the final widening use it.
                    int[] crhanelsGlobalIndices = new int[qrsResult.Count];
                    double[][] distances = new double[qrsResult.Count][];
                    // joins[p] counts the channels within T1 of row p, itself included, because a
                    // channel's distance to itself is 0; every row therefore has at least 1.
                    int[] joins = new int[qrsResult.Count];
                    // Stays -1 when no row has a neighbour besides itself, and the cluster branch
                    // is then skipped.
                    int indexOfMax = -1;
                    // A cluster must join at least half of the detected channels.
                    double numMax = (0.5 * qrsResult.Count); //условие от выбора самого худшего канала

                    // The outer loop can stop once every detected channel has its row.
                    for (int k = 0; k < resultQRSParams.Length && globalAnalisedChannels < qrsResult.Count; k++)
                    {
                        if (result[k]) //при условии анализа канала
                        {
                            crhanelsGlobalIndices[globalAnalisedChannels] = k;
                            distances[globalAnalisedChannels] = new double[qrsResult.Count];
                            localAnalisedChannels = 0;

                            for (int j = 0; j < resultQRSParams.Length && localAnalisedChannels < qrsResult.Count; j++)
                            {
                                if (result[j]) //при условии анализа канала
                                {

                                    // Example at hrCorrection 1: 0.100–0.200 s against 0.105–0.210
                                    // s gives 0.005 + 0.010 = 0.015, which is within T1 = 0.025,
                                    // so the pair counts as joined.
                                    distances[globalAnalisedChannels][localAnalisedChannels] = QRSAnalyzer.calcQRSDistance(resultQRSParams[k].QRSB, resultQRSParams[k].QRSE, resultQRSParams[j].QRSB, resultQRSParams[j].QRSE);
                                    // The test is inclusive, so a distance of exactly T1 still
                                    // joins.
                                    if (distances[globalAnalisedChannels][localAnalisedChannels] <= T1)
                                        joins[globalAnalisedChannels]++;
                                    localAnalisedChannels++;
                                }
                            }
                            // A row needs at least one neighbour besides itself to be a candidate,
                            // and the strict comparison keeps the earliest row on ties.
                            if (joins[globalAnalisedChannels] > 1) //хотя бы 2 сосед / вес кластера- непрерывная или переменная
                            {
                                if (indexOfMax == -1)
                                    indexOfMax = globalAnalisedChannels;
                                else if (joins[globalAnalisedChannels] > joins[indexOfMax])
                                    indexOfMax = globalAnalisedChannels;
                            }
                            globalAnalisedChannels++;
                        }
                    }


                    // The best row must join at least half of the detected channels; with 5
                    // detected, numMax is 2.5, so joins must be 3 or more.
                    if (indexOfMax != -1 && joins[indexOfMax] >= numMax)
                    {
                        List<int> res = new List<int>();
                        // res holds every row tied with the largest join count, indexOfMax
                        // included, so a count of 1 means the maximum is unique.
                        for (int k = 0; k < joins.Length; k++) //наличие одного и более одинаковых
                            if (joins[k] == joins[indexOfMax])
                                res.Add(k);

                        if (res.Count > 1) //если кластеров несколько.
                        {
                            // For tied rows, diamsRate is the mean distance to the row's
                            // neighbours: distances below T1 are summed and divided by joins, and
                            // the row's own zero distance counts in the divisor.
                            double[] diamsRate = new double[res.Count];
                            int coef2 = 0;
                            for (int k = 0; k < res.Count; k++)
                            {
                                diamsRate[k] = 0;
                                for (int j = 0; j < qrsResult.Count; j++)
                                {
                                    if (distances[res[k]][j] < T1)
                                        diamsRate[k] += distances[res[k]][j];
                                }
                                diamsRate[k] /= joins[res[k]];
                                // At k = 0 the row is compared with itself; the strict test then
                                // keeps the earliest of equal diameters.
                                if (diamsRate[k] < diamsRate[coef2]) //выбор кластера с минимальным диаметром
                                    coef2 = k;
                            }
                            // The tightest of the equally large clusters becomes the centre.
                            indexOfMax = res[coef2];
                        }
                        else //если выбранный и есть единственный, то объединение n ближних k-1 других кластеров- TimingError - вероятность существующей ошибки 25-75%
                        {
                            // res1 takes every row that alone would pass the half-of-channels
                            // test, so the unique maximum is among them.
                            List<int> res1 = new List<int>();  //кластеры, у которых есть сосед
                            for (int k = 0; k < joins.Length; k++)
                                if (joins[k] >= numMax)
                                    res1.Add(k);
                            if (res1.Count > 1)  //если вариантов присоединения несколько
                            {
                                double[] diamsRate = new double[res1.Count]; //подобор k-1 кластера к данному
                                int coef2 = 0;
                                // TE is a penalty per neighbour fewer than the maximum. With 4
                                // detected channels, numMax is 2 and TE = 0.025 / 2 = 0.0125 at
                                // hrCorrection 1.
                                double TE = T1 / (qrsResult.Count - numMax);
                                for (int k = 0; k < res1.Count; k++)
                                {
                                    diamsRate[k] = 0;
                                    for (int j = 0; j < qrsResult.Count; j++) //выбор диаметра
                                    {
                                        if (distances[res1[k]][j] < T1)
                                            diamsRate[k] += distances[res1[k]][j];
                                    }
                                    diamsRate[k] /= joins[res1[k]];
                                    // Score = mean diameter + TE × (max joins − own joins); a row
                                    // with one neighbour fewer than the maximum wins only if its
                                    // mean diameter is more than TE smaller.
                                    if (diamsRate[k] + TE * (joins[indexOfMax] - joins[res1[k]]) < diamsRate[coef2] + TE * (joins[indexOfMax] - joins[res1[coef2]]))
                                    {
                                        coef2 = k;
                                    }
                                }
                                // The centre may move to a row with fewer neighbours than the
                                // original maximum.
                                indexOfMax = res1[coef2];
                            }
                        }

                        // The shared span starts as the centre's span and widens to the union of
                        // every row within T1 of it; e.g. centre 0.100–0.200 with a neighbour
                        // 0.095–0.205 gives 0.095–0.205.
                        double bQRS = resultQRSParams[crhanelsGlobalIndices[indexOfMax]].QRSB;
                        double eQRS = resultQRSParams[crhanelsGlobalIndices[indexOfMax]].QRSE;
                        // distances[indexOfMax] is indexed by compact position, so k is mapped
                        // through crhanelsGlobalIndices before reading spans.
                        for (int k = 0; k < qrsResult.Count; k++)
                            if (distances[indexOfMax][k] <= T1)
                            {
                                if (resultQRSParams[crhanelsGlobalIndices[k]].QRSB < bQRS)
                                    bQRS = resultQRSParams[crhanelsGlobalIndices[k]].QRSB;
                                if (resultQRSParams[crhanelsGlobalIndices[k]].QRSE > eQRS)
                                    eQRS = resultQRSParams[crhanelsGlobalIndices[k]].QRSE;
                            }

                        // Every detected channel gets the cluster's span, including channels that
                        // were already inside it.
                        for (int k = 0; k < resultQRSParams.Length; k++)
                            if (result[k])
                            {
                                // In this branch only detected channels are rewritten; null and
                                // undetected entries keep their own values.
                                resultQRSParams[k].QRSB = bQRS;
                                resultQRSParams[k].QRSE = eQRS;
                            }

                    }
                    else if (resultQRSParams.Length > 2) //если сильно зашумленные канала
                    {
                        //деление на начало QRS и конец QRS, слияние
                        double T2 = 0.013 / hrCorrection;
                        // rate is the fraction of sorted values that may be trimmed from both ends
                        // together, and T2 is 13 ms scaled by hrCorrection (26 ms at 0.5).
                        double rate = 0.5;
                        //если не удалась синхронизация, то поиск ближайших
                        List<double> Qlist = new List<double>(), Slist = new List<double>();
                        //1)нарежем
                        for (int k = 0; k < resultQRSParams.Length; k++)
                            if (resultQRSParams[k] != null && (resultQRSParams[k].QRSB >= 0 || resultQRSParams[k].QRSE > 0))
                            {
                                // Only positive starts and ends are collected, so a start of 0 is
                                // skipped even though the entry qualifies; these values may come
                                // from channels left out of clustering.
                                if (resultQRSParams[k].QRSB > 0)
                                    Qlist.Add(resultQRSParams[k].QRSB);
                                if (resultQRSParams[k].QRSE > 0)
                                    Slist.Add(resultQRSParams[k].QRSE);
                            }
                        //2) повыбираем
                        if (Qlist.Count > 1)
                        {
                            // After the ascending sort, index 0 is the earliest start and the last
                            // index the latest, so their difference is the full spread.
                            Qlist.Sort();
                            //если начала в пределах норм.
                            if ((Qlist[Qlist.Count - 1] - Qlist[0]) <= T2)
                            {
                                // When all starts fit within T2, every non-null channel gets the
                                // earliest one; e.g. 0.100, 0.105, 0.110 spread 0.010 ≤ 0.013,
                                // giving 0.100.
                                for (int k = 0; k < resultQRSParams.Length; k++)
                                {
                                    if (resultQRSParams[k] != null)
                                        resultQRSParams[k].QRSB = Qlist[0];
                                }
                            }
                            else
                            {
                                // With four or more starts, the search looks for the range that
                                // fits T2 after trimming the fewest values.
                                if (Qlist.Count > 3)
                                {
                                    //нахождение диаметра с заданным количеством ошибок, подбор минимального j-k
                                    int lengthStats = (int)Math.Floor(Qlist.Count * rate);
                                    //+1 левый центр, -1 правый центр
                                    int num1 = lengthStats % 2 == 0 ? lengthStats / 2 : lengthStats / 2 + 1;
                                    int num2 = lengthStats - num1;
                                    // pbs holds one score per pair (i, j) with i + j ≤
                                    // lengthStats, which is (L + 1)(L + 2) / 2 pairs; L = 2 gives
                                    // 6.
                                    double[] pbs = new double[((lengthStats + 2) * (lengthStats + 1)) / 2];
                                    // -1 marks no score yet; real scores are never negative
                                    // because, with at most half trimmed, the kept range always
                                    // has at least two sorted values.
                                    double minPb = -1;
                                    int minStart = 0;
                                    int minEnd = 0;
                                    double df = 0;
                                    double e = Math.Exp(Math.Exp(1));
                                    int count = 0;
                                    List<double[]> intervals = new List<double[]>();
                                    List<int> minIntervals = new List<int>();
                                    // i values are trimmed from the bottom and j from the top.
                                    // Example, starts 0.080, 0.100, 0.105, 0.110 with T2 0.013:
                                    // (1,0) spans 0.010 and is the first fit with i + j = 1; (1,1)
                                    // and (2,0) also fit but trim two. Three fits exist and one
                                    // has the fewest trims, so Qlist[1] = 0.100 is used.
                                    for (int temp = lengthStats, i = 0; i <= lengthStats; i++)
                                    {
                                        for (int j = 0; j <= lengthStats - i; j++)
                                        {
                                            // df is the spread of the values left after trimming,
                                            // from Qlist[i] up to Qlist[Count − 1 − j].
                                            df = Qlist[Qlist.Count - 1 - j] - Qlist[i];
                                            // The score divides the spread by exp((m/n)²), where m
                                            // is how many values remain; e.g. m = 3, n = 4 divides
                                            // by about 1.755, and keeping every value divides by
                                            // e.
                                            pbs[count] = df / Math.Exp(((double)((Qlist.Count - i - j) * (Qlist.Count - i - j)) / (Qlist.Count * Qlist.Count)));
                                            // The lowest score overall is kept as a fallback; the
                                            // strict test keeps the first pair on ties.
                                            if (minPb == -1 || pbs[count] < minPb)
                                            {
                                                minPb = pbs[count];
                                                minStart = i;
                                                minEnd = j;
                                            }
                                            // Each fitting range is stored as {i, j, spread,
                                            // score}; minIntervals keeps only the fits with the
                                            // smallest i + j, and is reset when a fit with fewer
                                            // trims appears.
                                            if (df <= T2)
                                            {
                                                intervals.Add(new double[] { i, j, df, pbs[count] });
                                                if (intervals.Count == 1)
                                                {
                                                    minIntervals.Add(intervals.Count - 1);
                                                    temp = i + j;
                                                }
                                                else
                                                {
                                                    if ((i + j) == temp)
                                                        minIntervals.Add(intervals.Count - 1);
                                                    else if ((i + j) < temp)
                                                    {
                                                        temp = i + j;
                                                        minIntervals.Clear();
                                                        minIntervals.Add(intervals.Count - 1);
                                                    }
                                                }
                                            }
                                            count++;
                                        }
                                    }
                                    // Two or more fits use the fewest-trims selection; with zero
                                    // or one fit the lowest score overall decides instead.
                                    if (intervals.Count > 1)
                                    {
                                        if (minIntervals.Count == 1)
                                        {
                                            // The lowest start left in the chosen range, Qlist[i],
                                            // goes to every non-null channel.
                                            for (int k = 0; k < resultQRSParams.Length; k++)
                                                if (resultQRSParams[k] != null)
                                                    resultQRSParams[k].QRSB = Qlist[(int)intervals[minIntervals[0]][0]];
                                        }
                                        else
                                        {
                                            // Ties in trim count are broken by the lowest score,
                                            // and the earliest entry wins equal scores.
                                            int localMin = 0;
                                            for (int k = 1; k < minIntervals.Count; k++)
                                                if (intervals[minIntervals[k]][3] < intervals[minIntervals[localMin]][3])
                                                    localMin = k;
                                            for (int k = 0; k < resultQRSParams.Length; k++)
                                                if (resultQRSParams[k] != null)
                                                    resultQRSParams[k].QRSB = Qlist[(int)intervals[minIntervals[localMin]][0]];
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < resultQRSParams.Length; k++)
                                        {
                                            // Falls back to the bottom of the lowest-scoring
                                            // trimmed range.
                                            if (resultQRSParams[k] != null) resultQRSParams[k].QRSB = Qlist[minStart];
                                        }
                                    }
                                }
                                else if (Qlist.Count == 3)
                                {
                                    // With three starts, a lone early outlier is dropped and the
                                    // middle value is used; otherwise the earliest.
                                    if ((Qlist[1] - Qlist[0]) > T2)
                                    {
                                        for (int k = 0; k < resultQRSParams.Length; k++)
                                        {
                                            if (resultQRSParams[k] != null) resultQRSParams[k].QRSB = Qlist[1];
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < resultQRSParams.Length; k++)
                                            if (resultQRSParams[k] != null) resultQRSParams[k].QRSB = Qlist[0];
                                    }
                                }
                                else
                                {
                                    // Two starts that do not fit within tolerance: the earliest is
                                    // used.
                                    for (int k = 0; k < resultQRSParams.Length; k++)
                                        if (resultQRSParams[k] != null) resultQRSParams[k].QRSB = Qlist[0];
                                }
                            }
                        }
                        else if (Qlist.Count == 1)
                        {
                            // With one positive start, the first non-null channel whose start is
                            // positive is exactly that value, and it is copied to all non-null
                            // channels; with no positive start, starts are left as they are.
                            for (int k = 0; k < resultQRSParams.Length; k++)
                            {
                                if (resultQRSParams[k] != null && resultQRSParams[k].QRSB > 0)
                                {
                                    for (int j = 0; j < resultQRSParams.Length; j++)
                                    {
                                        if (resultQRSParams[j] != null) resultQRSParams[j].QRSB = resultQRSParams[k].QRSB;
                                    }
                                    break;
                                }
                            }
                        }
                        ////////////
                        //концы
                        ////////////
                        if (Slist.Count > 1)
                        {
                            // Ends are handled as a mirror of starts: within T2 the latest end
                            // wins, and trimming keeps the top of the kept range.
                            Slist.Sort();
                            // Example: ends 0.200, 0.205, 0.210 spread 0.010 ≤ 0.013, so every
                            // non-null channel gets 0.210.
                            if ((Slist[Slist.Count - 1] - Slist[0]) <= T2)
                            {
                                for (int k = 0; k < resultQRSParams.Length; k++)
                                {
                                    if (resultQRSParams[k] != null)
                                        resultQRSParams[k].QRSE = Slist[Slist.Count - 1];
                                }
                            }
                            else
                            {
                                if (Slist.Count > 3)
                                {
                                    // The same trimming search as for starts, with the same 50%
                                    // limit.
                                    int lengthStats = (int)Math.Floor(Slist.Count * rate);
                                    double[] pbs = new double[((lengthStats + 2) * (lengthStats + 1)) / 2];
                                    double minPb = -1;
                                    int minStart = 0;
                                    int minEnd = 0;
                                    double df = 0;
                                    double e = Math.Exp(Math.Exp(1));
                                    int count = 0;
                                    List<double[]> intervals = new List<double[]>();
                                    List<int> minIntervals = new List<int>();
                                    for (int temp = lengthStats, i = 0; i <= lengthStats; i++)
                                    {
                                        for (int j = 0; j <= lengthStats - i; j++)
                                        {
                                            // j trims from the top, so Slist[Count − 1 − j] is the
                                            // latest end still kept.
                                            df = Slist[Slist.Count - 1 - j] - Slist[i];
                                            pbs[count] = df / Math.Exp(((double)((Slist.Count - i - j) * (Slist.Count - i - j)) / (Slist.Count * Slist.Count)));
                                            if (minPb == -1 || pbs[count] < minPb)
                                            {
                                                minPb = pbs[count];
                                                minStart = i;
                                                minEnd = j;
                                            }
                                            if (df <= T2)
                                            {
                                                intervals.Add(new double[] { i, j, df, pbs[count] });
                                                if (intervals.Count == 1)
                                                {
                                                    minIntervals.Add(intervals.Count - 1);
                                                    temp = i + j;
                                                }
                                                else
                                                {
                                                    if ((i + j) == temp) minIntervals.Add(intervals.Count - 1);
                                                    else if ((i + j) < temp)
                                                    {
                                                        temp = i + j;
                                                        minIntervals.Clear();
                                                        minIntervals.Add(intervals.Count - 1);
                                                    }
                                                }
                                            }
                                            count++;
                                        }
                                    }
                                    // Two or more fits use the fewest-trims range; zero or one fit
                                    // falls back to the lowest score overall.
                                    if (intervals.Count > 1)
                                    {
                                        if (minIntervals.Count == 1)
                                        {
                                            for (int k = 0; k < resultQRSParams.Length; k++)
                                                if (resultQRSParams[k] != null)
                                                    resultQRSParams[k].QRSE = Slist[Slist.Count - 1 - (int)intervals[minIntervals[0]][1]];
                                        }
                                        else
                                        {
                                            // Equal trim counts are settled by the lowest score,
                                            // earliest first.
                                            int localMin = 0;
                                            for (int k = 1; k < minIntervals.Count; k++)
                                                if (intervals[minIntervals[k]][3] < intervals[minIntervals[localMin]][3])
                                                    localMin = k;
                                            for (int k = 0; k < resultQRSParams.Length; k++)
                                                if (resultQRSParams[k] != null)
                                                    resultQRSParams[k].QRSE = Slist[Slist.Count - 1 - (int)intervals[minIntervals[localMin]][1]];
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < resultQRSParams.Length; k++)
                                        {
                                            if (resultQRSParams[k] != null)
                                                resultQRSParams[k].QRSE = Slist[Slist.Count - 1 - minEnd];
                                        }
                                    }
                                }
                                else if (Slist.Count == 3)
                                {
                                    // With three ends, a lone late outlier is dropped and the
                                    // middle value is used; otherwise the latest.
                                    if ((Slist[2] - Slist[1]) > T2)
                                    {
                                        for (int k = 0; k < resultQRSParams.Length; k++)
                                        {
                                            if (resultQRSParams[k] != null) resultQRSParams[k].QRSE = Slist[1];
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < resultQRSParams.Length; k++)
                                            if (resultQRSParams[k] != null) resultQRSParams[k].QRSE = Slist[2];
                                    }
                                }
                                else
                                {
                                    // Two ends that do not fit within tolerance: the later one is
                                    // used (Slist[1]).
                                    for (int k = 0; k < resultQRSParams.Length; k++)
                                        if (resultQRSParams[k] != null) resultQRSParams[k].QRSE = Slist[1];
                                }
                            }
                        }
                        else if (Slist.Count == 1)
                        {
                            // With one positive end it is copied to all non-null channels; with
                            // none, ends stay as they are.
                            for (int k = 0; k < resultQRSParams.Length; k++)
                            {
                                if (resultQRSParams[k] != null && resultQRSParams[k].QRSE > 0)
                                {
                                    for (int j = 0; j < resultQRSParams.Length; j++)
                                    {
                                        if (resultQRSParams[j] != null) resultQRSParams[j].QRSE = resultQRSParams[k].QRSE;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (qrsResult.Count == 2)
                {
                    // With two channels: if their QRS spans overlap, everyone gets their union; if
                    // not, everyone gets the span of the longer complex.
                    if (Math.Max(resultQRSParams[qrsResult[0]].QRSB, resultQRSParams[qrsResult[1]].QRSB) < Math.Min(resultQRSParams[qrsResult[0]].QRSE, resultQRSParams[qrsResult[1]].QRSE))  //условие погрешности -- должны быть хоть какие-нибуль пересечения
                    {
                        // Example: 0.100–0.200 and 0.150–0.250 overlap, so every non-null channel
                        // gets 0.100–0.250; spans that only touch, one ending where the other
                        // starts, do not overlap.
                        double newB = Math.Min(resultQRSParams[qrsResult[0]].QRSB, resultQRSParams[qrsResult[1]].QRSB);
                        double newE = Math.Max(resultQRSParams[qrsResult[0]].QRSE, resultQRSParams[qrsResult[1]].QRSE);
                        for (int k = 0; k < resultQRSParams.Length; k++) //раздвигаем
                            if (resultQRSParams[k] != null)
                            {
                                resultQRSParams[k].QRSB = newB;
                                resultQRSParams[k].QRSE = newE;
                            }
                    }
                    else//если пересечений нет, то проверить какое получше и выбрать его за инструмент проставления всех границ  
                    {
                        // With equal durations the second detected channel's span is used, because
                        // the comparison is strict.
                        double newB = resultQRSParams[qrsResult[0]].QRSDuration > resultQRSParams[qrsResult[1]].QRSDuration ? resultQRSParams[qrsResult[0]].QRSB : resultQRSParams[qrsResult[1]].QRSB;
                        double newE = resultQRSParams[qrsResult[0]].QRSDuration > resultQRSParams[qrsResult[1]].QRSDuration ? resultQRSParams[qrsResult[0]].QRSE : resultQRSParams[qrsResult[1]].QRSE;
                        // Unlike the cluster branch, both two-channel cases write to every
                        // non-null entry, detected or not.
                        for (int k = 0; k < resultQRSParams.Length; k++) //раздвигаем
                            if (resultQRSParams[k] != null)
                            {
                                resultQRSParams[k].QRSB = newB;
                                resultQRSParams[k].QRSE = newE;
                            }

                    }
                }
                else if (qrsResult.Count == 1)//только один канал
                {
                    // The one detected channel's span is copied to every non-null entry, its own
                    // included.
                    for (int k = 0; k < resultQRSParams.Length; k++)
                        if (resultQRSParams[k] != null)
                        {
                            resultQRSParams[k].QRSB = resultQRSParams[qrsResult[0]].QRSB;
                            resultQRSParams[k].QRSE = resultQRSParams[qrsResult[0]].QRSE;
                        }
                }
                else
                {
                    // With no detected complex, every channel is marked -1 for both start and end.
                    for (int k = 0; k < resultQRSParams.Length; k++)
                        if (resultQRSParams[k] != null)
                        {
                            resultQRSParams[k].QRSB = -1;
                            resultQRSParams[k].QRSE = -1;
                        }
                }
            }
        }
        /// <summary>
        /// Синхронизация концов зубцов T.
        /// </summary>
        /// <param name="resultQRSParams">Результаты анализа сигнала ЭКГ.</param>
        /// <param name="hrCorrection">Коэффициент изменения гидрографа (только уменьшение: 0,2; 0,5; 1).</param>
        public static void SynchronizeTE(QRSParams[] resultQRSParams, float hrCorrection = 1)
        {
            // Arrays of fewer than three entries are left untouched, as is a null array.
            if (resultQRSParams != null && resultQRSParams.Length > 2)
            {
                List<double> Elist = new List<double>(resultQRSParams.Length); //если есть повтор в концах T           
                // When every neighbouring pair has the same QRS end, a T end counts only if it
                // lies after that QRS end.
                bool isCollapsed = true;
                // Pairs with a null on either side are skipped, so an array with no two
                // neighbouring non-null entries counts as collapsed.
                for (int i = 0; i < resultQRSParams.Length - 1; i++)
                {
                    if (resultQRSParams[i] != null && resultQRSParams[i + 1] != null && resultQRSParams[i].QRSE != resultQRSParams[i + 1].QRSE)
                    {
                        isCollapsed = false;
                        break;
                    }
                }
                bool[] result = new bool[resultQRSParams.Length];
                for (int k = 0; k < resultQRSParams.Length; k++)
                {
                    // Example with collapsed QRS ends at 0.400: a T end of 0.350 is excluded,
                    // 0.450 is kept; with no collapse any positive T end counts.
                    if (resultQRSParams[k] != null && resultQRSParams[k].TE > 0 && (!isCollapsed || resultQRSParams[k].TE > resultQRSParams[k].QRSE))  //отличие от плоского ответа
                    {
                        Elist.Add(resultQRSParams[k].TE);
                        result[k] = true;
                    }
                    else result[k] = false;
                }

                // Two or more ends go to merging; TT is 15 ms scaled by hrCorrection, e.g. 30 ms
                // at hrCorrection 0.5.
                if (Elist.Count > 1)
                {
                    //слияние
                    double TT = 0.015 / hrCorrection;
                    double rate = 0.4;
                    double tempo;
                    int temp1 = 0;
                    // An in-place ascending sort, so Elist[0] is the earliest end and the last
                    // entry the latest.
                    for (; temp1 < Elist.Count - 1; temp1++)  //сортировка пузырьком
                    {
                        for (int i = 0; i < Elist.Count - 1 - temp1; i++)
                            if (Elist[i] > Elist[i + 1])
                            {
                                tempo = Elist[i];
                                Elist[i] = Elist[i + 1];
                                Elist[i + 1] = tempo;
                            }
                    }
                    // Three or more ends go through the spread test; exactly two use the simpler
                    // rule further down.
                    if (Elist.Count > 2)
                    {
                        // If the ends spread wider than TT, outliers are trimmed; otherwise
                        // channels missing an end get the latest end and the average vertex.
                        if ((Elist[Elist.Count - 1] - Elist[0]) > TT)// если не уложились
                        {
                            if (Elist.Count == 3)
                            {
                                // With three ends, a lone outlier on either side leaves the middle
                                // end, which is then given to every channel.
                                if ((Elist[2] - Elist[1]) > TT) //одна попала в норму - отдаем ей всех
                                {
                                    // The vertex is looked up before any end is overwritten, since
                                    // afterwards every channel would match the chosen end.
                                    double nVert = 0;
                                    for (int k = 0; k < resultQRSParams.Length; k++)
                                        if (resultQRSParams[k] != null && resultQRSParams[k].TE == Elist[1])
                                        {
                                            nVert = resultQRSParams[k].TVertex;
                                            break;
                                        }
                                    for (int k = 0; k < resultQRSParams.Length; k++)
                                        if (resultQRSParams[k] != null)
                                        {
                                            // Every non-null channel's end is replaced, including
                                            // channels whose end was excluded from Elist.
                                            resultQRSParams[k].TE = Elist[1];
                                            // Vertices are only filled in where missing. They come
                                            // from the first channel whose end equals the chosen
                                            // value, and are 0 if that channel has none.
                                            if (resultQRSParams[k].TVertex <= 0)
                                                resultQRSParams[k].TVertex = nVert;
                                        }
                                }
                                else if ((Elist[1] - Elist[0]) > TT)
                                {
                                    // Here the early outlier Elist[0] is dropped and the middle
                                    // end wins, the same value the late-outlier case gives.
                                    double nVert = 0;
                                    for (int k = 0; k < resultQRSParams.Length; k++)
                                        if (resultQRSParams[k] != null && resultQRSParams[k].TE == Elist[1])
                                        {
                                            nVert = resultQRSParams[k].TVertex;
                                            break;
                                        }
                                    for (int k = 0; k < resultQRSParams.Length; k++)
                                        if (resultQRSParams[k] != null)
                                        {
                                            resultQRSParams[k].TE = Elist[1];
                                            if (resultQRSParams[k].TVertex <= 0)
                                                resultQRSParams[k].TVertex = nVert;
                                        }
                                }
                                else //если остальные в норме
                                {
                                    // Neither gap exceeds TT but the total spread does, e.g.
                                    // 0.300, 0.310, 0.320 with TT 0.015; existing ends are kept
                                    // and only missing ones get the latest, 0.320.
                                    double nVert = 0;
                                    for (int k = 0; k < resultQRSParams.Length; k++)
                                        if (resultQRSParams[k] != null && resultQRSParams[k].TE == Elist[2])
                                        {
                                            nVert = resultQRSParams[k].TVertex;
                                            break;
                                        }
                                    for (int k = 0; k < resultQRSParams.Length; k++)
                                        if (resultQRSParams[k] != null)
                                        {
                                            // Channels that already have a positive end keep it in
                                            // this case.
                                            if (resultQRSParams[k].TE <= 0)
                                                resultQRSParams[k].TE = Elist[2];
                                            if (resultQRSParams[k].TVertex <= 0)
                                                resultQRSParams[k].TVertex = nVert;
                                        }
                                }
                            }
                            else
                            {
                                // The trim limit here is 40% of the values instead of 50%.
                                int lengthStats = (int)Math.Floor(Elist.Count * rate);
                                // With 40%, five ends give lengthStats 2 and six score slots,
                                // while ten ends give 4 and fifteen.
                                double[] pbs = new double[((lengthStats + 2) * (lengthStats + 1)) / 2];
                                double minPb = -1;
                                int minStart = 0;
                                int minEnd = 0;
                                double df = 0;
                                double e = Math.Exp(Math.Exp(1));
                                int count = 0;
                                List<double[]> intervals = new List<double[]>();
                                List<int> minIntervals = new List<int>();
                                for (int temp = lengthStats, i = 0; i <= lengthStats; i++)
                                {
                                    for (int j = 0; j <= lengthStats - i; j++)
                                    {
                                        // The spread of the ends left after trimming i from the
                                        // bottom and j from the top.
                                        df = Elist[Elist.Count - 1 - j] - Elist[i];
                                        // The same score as for QRS bounds: the spread divided by
                                        // exp((remaining / total)²), so ranges that keep more ends
                                        // are favoured.
                                        pbs[count] = df / Math.Exp(((double)((Elist.Count - i - j) * (Elist.Count - i - j)) / (Elist.Count * Elist.Count)));
                                        if (minPb == -1 || pbs[count] < minPb)
                                        {
                                            minPb = pbs[count];
                                            minStart = i;
                                            minEnd = j;
                                        }
                                        // The test against TT is inclusive.
                                        if (df <= TT)
                                        {
                                            intervals.Add(new double[] { i, j, df, pbs[count] });
                                            if (intervals.Count == 1)
                                            {
                                                minIntervals.Add(intervals.Count - 1);
                                                temp = i + j;
                                            }
                                            else
                                            {
                                                if ((i + j) == temp) minIntervals.Add(intervals.Count - 1);
                                                else if ((i + j) < temp)
                                                {
                                                    temp = i + j;
                                                    minIntervals.Clear();
                                                    minIntervals.Add(intervals.Count - 1);
                                                }
                                            }
                                        }
                                        count++;
                                    }
                                }
                                // Two or more fitting ranges use the fewest-trims selection;
                                // otherwise the lowest score overall decides.
                                if (intervals.Count > 1)
                                {
                                    if (minIntervals.Count == 1)
                                    {
                                        double nVert = 0;
                                        for (int k = 0; k < resultQRSParams.Length; k++)
                                            if (resultQRSParams[k] != null && resultQRSParams[k].TE == Elist[Elist.Count - 1 - (int)intervals[minIntervals[0]][1]])
                                            {
                                                nVert = resultQRSParams[k].TVertex;
                                                break;
                                            }
                                        for (int k = 0; k < resultQRSParams.Length; k++)
                                            if (resultQRSParams[k] != null)
                                            {
                                                // The chosen end is the latest one kept after
                                                // trimming j values from the top.
                                                resultQRSParams[k].TE = Elist[Elist.Count - 1 - (int)intervals[minIntervals[0]][1]];
                                                if (resultQRSParams[k].TVertex <= 0)
                                                    resultQRSParams[k].TVertex = nVert;
                                            }
                                    }
                                    else
                                    {
                                        // Ties in trim count are broken by the lowest score,
                                        // earliest first.
                                        int localMin = 0;
                                        for (int k = 1; k < minIntervals.Count; k++)
                                            if (intervals[minIntervals[k]][3] < intervals[minIntervals[localMin]][3])
                                                localMin = k;
                                        double nVert = 0;
                                        for (int k = 0; k < resultQRSParams.Length; k++)
                                            if (resultQRSParams[k] != null && resultQRSParams[k].TE == Elist[Elist.Count - 1 - (int)intervals[minIntervals[localMin]][1]])
                                            {
                                                nVert = resultQRSParams[k].TVertex;
                                                break;
                                            }
                                        for (int k = 0; k < resultQRSParams.Length; k++)
                                        {
                                            if (resultQRSParams[k] != null)
                                            {
                                                resultQRSParams[k].TE = Elist[Elist.Count - 1 - (int)intervals[minIntervals[localMin]][1]];
                                                if (resultQRSParams[k].TVertex <= 0)
                                                    resultQRSParams[k].TVertex = nVert;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Fallback: the top of the lowest-scoring trimmed range, with
                                    // its vertex looked up first.
                                    double nVert = 0;
                                    for (int k = 0; k < resultQRSParams.Length; k++)
                                        if (resultQRSParams[k] != null && resultQRSParams[k].TE == Elist[Elist.Count - 1 - minEnd])
                                        {
                                            nVert = resultQRSParams[k].TVertex;
                                            break;
                                        }
                                    for (int k = 0; k < resultQRSParams.Length; k++)
                                        if (resultQRSParams[k] != null)
                                        {
                                            resultQRSParams[k].TE = Elist[Elist.Count - 1 - minEnd];
                                            if (resultQRSParams[k].TVertex <= 0)
                                                resultQRSParams[k].TVertex = nVert;
                                        }
                                }
                            }
                        }
                        else //если умещается, то положить средние
                        {
                            // When the ends fit within TT, the average of the positive vertices is
                            // used; e.g. vertices 0.30 and 0.34 average to 0.32.
                            double tVert = 0;
                            int n = 0;
                            for (int k = 0; k < resultQRSParams.Length; k++)
                                if (resultQRSParams[k] != null && resultQRSParams[k].TVertex > 0)
                                {
                                    tVert += resultQRSParams[k].TVertex;
                                    n++;
                                }
                            // If no channel has a vertex, tVert stays 0.
                            if (n > 0)
                                tVert /= n;
                            // Only channels without an end are filled; they get the latest end,
                            // and their vertex is replaced by the average even if it was positive.
                            for (int k = 0; k < resultQRSParams.Length; k++)
                                if (resultQRSParams[k] != null && resultQRSParams[k].TE <= 0)
                                {
                                    resultQRSParams[k].TE = Elist[Elist.Count - 1];
                                    resultQRSParams[k].TVertex = tVert;
                                }
                        }
                    }
                    else
                    {
                        // With two ends too far apart the earlier one wins for everyone. Close
                        // ends only fill channels that have no end, using the later one.
                        if (Elist[1] - Elist[0] > TT)
                        {
                            // The earlier end's vertex is looked up before the ends are
                            // overwritten.
                            double nVert = 0;
                            for (int k = 0; k < resultQRSParams.Length; k++)
                                if (resultQRSParams[k] != null && resultQRSParams[k].TE == Elist[0])
                                {
                                    nVert = resultQRSParams[k].TVertex;
                                    break;
                                }
                            for (int k = 0; k < resultQRSParams.Length; k++)
                                if (resultQRSParams[k] != null)
                                {
                                    resultQRSParams[k].TE = Elist[0];
                                    if (resultQRSParams[k].TVertex <= 0)
                                        resultQRSParams[k].TVertex = nVert;
                                }
                        }
                        else
                        {
                            // Only missing ends are filled with the later end, while any channel
                            // with a vertex ≤ 0 takes the vertex of the channel holding that end.
                            double nVert = 0;
                            for (int k = 0; k < resultQRSParams.Length; k++)
                                if (resultQRSParams[k] != null && resultQRSParams[k].TE == Elist[1])
                                {
                                    nVert = resultQRSParams[k].TVertex;
                                    break;
                                }
                            for (int k = 0; k < resultQRSParams.Length; k++)
                                if (resultQRSParams[k] != null)
                                {
                                    if (resultQRSParams[k].TE <= 0)
                                        resultQRSParams[k].TE = Elist[1];
                                    if (resultQRSParams[k].TVertex <= 0)
                                        resultQRSParams[k].TVertex = nVert;
                                }
                        }
                    }
                }
                else if (Elist.Count == 1)
                {
                    // The single channel that qualified gives both its end and its vertex to every
                    // non-null channel, overwriting their vertices unconditionally.
                    for (int k = 0; k < resultQRSParams.Length; k++)
                        if (result[k])
                        {
                            for (int j = 0; j < resultQRSParams.Length; j++)
                                if (resultQRSParams[j] != null)
                                {
                                    resultQRSParams[j].TE = resultQRSParams[k].TE;
                                    resultQRSParams[j].TVertex = resultQRSParams[k].TVertex;
                                }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The distance is the sum of the absolute differences of starts and ends, in seconds. For
        /// example, 0.100..0.200 against 0.105..0.190 gives 0.005 + 0.010 = 0.015.
        /// </summary>
        internal static Double calcPWaveDistance(double pb1, Double pe1, double pb2, double pe2)
        {
            return (Math.Abs(pe2 - pe1) + Math.Abs(pb2 - pb1));
        }
        /// <summary>
        /// Same metric as calcPWaveDistance, applied to QRS start and end; SynchronizeQRSBE
        /// compares it with T1, so 0.100–0.200 against 0.110–0.205 gives 0.015.
        /// </summary>
        internal static Double calcQRSDistance(double qrsb1, Double qrse1, double qrsb2, double qrse2)
        {
            return (Math.Abs(qrse2 - qrse1) + Math.Abs(qrsb2 - qrsb1));
        }
#endregion
    }
}
