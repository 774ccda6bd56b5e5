/*
 * Finds QRS landmarks in a multichannel ECG by tracking how sharply the first derivative turns.
 * findExtremeIntervals finds runs of strong slope turns in firstDerivative at filteringFrequency,
 * analyzeExtremeIntervals merges or prunes neighbouring runs, and findExtremeIntervalsVertex
 * refines each run's vertex first on decimatedQRS and then on full-rate qrsData at frequency,
 * calling findExtremeIntervals again to split long runs. The fields firstDerivative, filteredQRS,
 * decimatedQRS, qrsData, currentComplexes, stableInterval and both frequencies must be filled
 * before these helpers run, and stableInterval is compared with sample counts. Other helpers align
 * P wave bounds across channels, estimate the isoline before a QRS onset, test whether the signal
 * is generated using a convex hull of two decimated channels, and check whether a sample is a
 * peak.
 */
using MelraVex.MathLib;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;
using System;
using System.Collections.Generic;

namespace MelraVex.ECG
{
    /// <summary>
    /// Анализатор ЭКГ.
    /// </summary>
    public partial class QRSAnalyzer
    {
#region Attributes
        /// <summary>
        /// Исходная частота дискретизации записи ЭКГ.
        /// </summary>
        private readonly float sourceFrequency;

        /// <summary>
        /// Частота дискретизации обрабатываемых данных.
        /// </summary>
        private float frequency;

        /// <summary>
        /// Частота для фильтрации исходных данных.
        /// </summary>
        private float filteringFrequency;

        /// <summary>
        /// Флаги, что канал задействован.
        /// </summary>
        private bool[] channels;

        /// <summary>
        /// Обрабатываемые данные.
        /// </summary>
        private float[][] qrsData;

        /// <summary>
        /// Данные, децимированные с частотой для фильтрации.
        /// </summary>
        private float[][] decimatedQRS;

        /// <summary>
        /// Данные, отфильтрованные с частотой для фильтрации.
        /// </summary>
        private float[][] filteredQRS;
        
        /// <summary>
        /// Первая производная данных.
        /// </summary>
        private float[][] firstDerivative;

        /// <summary>
        /// Стабильный интервал (ms).
        /// </summary>
        private int stableInterval;

        /// <summary>
        /// Параметры текущего комплекса.
        /// </summary>
        private QRSComplexInternalParameters[] currentComplexes;

        /// <summary>
        /// Параметры предыдущего комплекса.
        /// </summary>
        private QRSComplexInternalParameters[] previousComplexes;

        /// <summary>
        /// Флаги низкоамплитудных каналов.
        /// </summary>
        private readonly bool[] lowAmplitudeChannel;

        /// <summary>
        /// Признак первого обнаружения QRS.
        /// </summary>
        private bool firstDetection;

        /// <summary>
        /// Признак, что сигнал ЭКГ был сгенерирован по известному электрофизиологическому сигналу.
        /// </summary>
        private bool isGeneratedSignal;

        /// <summary>
        /// Фильтры.
        /// </summary>
        private readonly DoublePassIIRFilter_Float[] filters;
        
        /// <summary>
        /// Фильтр для подавления шума (для определения QRS).
        /// </summary>
        private DoublePassIIRFilter_Float noiseFilter_1;
        
        /// <summary>
        /// _Фильтр для подавления шума (для определения QRS).
        /// </summary>
        private DoublePassIIRFilter_Float noiseFilter_2;

        /// <summary>
        /// Фильтр для определения Р.
        /// </summary>
        private DoublePassIIRFilter_Float pIntervalUsefulDataFilter;

        /// <summary>
        /// Фильтр для определения Р.
        /// </summary>
        private DoublePassIIRFilter_Float pIntervalNoiseDataFilter;

        /// <summary>
        /// Режекторный фильтр.
        /// </summary>
        private DoublePassIIRFilter_Float rejector;

        /// <summary>
        /// Вспомогательный метод для нахождения экстремальных интервалов.
        /// </summary>
        /// <param name="beginIndex">Индекс начала интервала поиска.</param>
        /// <param name="endIndex">Индекс конца интервала поиска.</param>
        /// <param name="channelNumber">Номер канала.</param>
        /// <param name="type">Ищем Q(True)/S(False).</param>
        /// <param name="angle">Угол.</param>
        /// <param name="extremePointsListDeg">Индексы экстремальных точек.</param>
        /// <param name="extremePointsListDegAngle">Углы, под которыми наблюдаються экстремумы.</param>
        /// <param name="extremePointsListDegLength">Длительности экстремальных интервалов.</param>
        private void findExtremeIntervals(int beginIndex, int endIndex, int channelNumber, bool type, double angle, List<int> extremePointsListDeg, List<double> extremePointsListDegAngle, List<int> extremePointsListDegLength)
        {
            // An empty or inverted range returns before the clear below, so the three output lists
            // keep whatever they held on entry.
            if (beginIndex >= endIndex)
                return;

            // The three lists are filled in parallel: entry n of each describes the same run
            // (start index, turn angle, length), and a rejected candidate is removed from all of
            // them together.
            extremePointsListDeg.Clear();
            extremePointsListDegAngle.Clear();
            extremePointsListDegLength.Clear();

            double diff;
            // Degrees are converted to radians so they can be compared with arctangent
            // differences; an angle of 5 gives about 0.0873.
            double angleInRadian = angle / 180 * Math.PI; //если diff(arctan(d(i)), arctan(d(i+1))) > angleInRadian, то определяется одиночный интервал экстремума
            // Neighbouring steps only need half the trigger threshold to extend a run, so a sharp
            // turn grows into the gentler slope around it.
            double angle2 = angleInRadian * 0.5;

            // arctans[m] holds the arctangent of firstDerivative at beginIndex + m, up to and
            // including endIndex; every access below subtracts beginIndex.
            float[] arctans = new float[endIndex - beginIndex + 1];
            MathMethods.ArctanOnArray(firstDerivative[channelNumber], beginIndex, arctans, 0, arctans.Length);

            // The first and last samples only take part as neighbours. A trigger needs a step from
            // i-1 to i whose arctangent jump exceeds the threshold.
            for (int i = beginIndex + 1; i < endIndex; i++)
            {
                diff = Math.Abs(arctans[i - 1 - beginIndex] - arctans[i - beginIndex]);
                // The step must also go the requested way: the derivative falls when type is true
                // and rises when it is false.
                if (diff > angleInRadian && (((firstDerivative[channelNumber][i - 1] - firstDerivative[channelNumber][i]) > 0 && type) || ((firstDerivative[channelNumber][i - 1] - firstDerivative[channelNumber][i]) < 0 && !type)))
                {
                    // k starts at 2 because the step from i-1 to i is already accepted. The
                    // backward walk tests the step from i-k to i-k+1 and stops at the first step
                    // in the wrong direction or with a jump not above half the angle. The run then
                    // starts at i-k+1, which stays above beginIndex.
                    int k = 2;
                    while (i - k > beginIndex)
                    {
                        if ((((firstDerivative[channelNumber][i - k] - firstDerivative[channelNumber][i - k + 1]) > 0 && type) || ((firstDerivative[channelNumber][i - k] - firstDerivative[channelNumber][i - k + 1]) < 0 && !type)) && Math.Abs(arctans[i - k - beginIndex] - arctans[i - k + 1 - beginIndex]) > angle2)
                        {
                            k++;
                        }
                        else break;
                    }
                    extremePointsListDeg.Add(i - k + 1);
                    k = 0;
                    // The forward walk starts at the step from i to i+1 with k = 0, so the run
                    // ends at i+k and never passes endIndex.
                    while (i + k + 1 <= endIndex)
                    {
                        if ((((firstDerivative[channelNumber][i + k] - firstDerivative[channelNumber][i + k + 1]) > 0 && type) || ((firstDerivative[channelNumber][i + k] - firstDerivative[channelNumber][i + k + 1]) < 0 && !type)) && Math.Abs(arctans[i + k - beginIndex] - arctans[i + k + 1 - beginIndex]) > angle2)
                        {
                            k++;
                        }
                        else break;
                    }
                    // Length counts both ends: a run from 12 to 17 has length 6.
                    extremePointsListDegLength.Add(i + k - extremePointsListDeg[extremePointsListDeg.Count - 1] + 1);
                    // First gate. At fs = 250, a window of at least round(0.024·fs) = 6 samples
                    // needs a run of round(0.012·fs) = 3 samples. A shorter window instead needs
                    // the run to cover at least 60% of it, for example 3 of 5 samples.
                    if (((extremePointsListDegLength[extremePointsListDegLength.Count - 1] >= (int)(0.012 * filteringFrequency + 0.5) && (endIndex - beginIndex + 1) >= (int)(0.024 * filteringFrequency + 0.5)) || (extremePointsListDegLength[extremePointsListDegLength.Count - 1] >= (int)(0.6 * (endIndex - beginIndex + 1) + 0.5) && (endIndex - beginIndex + 1) < (int)(0.024 * filteringFrequency + 0.5))))
                    {
                        // сохранение интервала экстремума и соответствующего угла
                        double d1 = 0, d2 = 0;
                        // End slopes are averaged over 1 sample for short runs, over
                        // round(0.004·fs) samples for runs of at least round(0.012·fs), and over
                        // round(0.006·fs) samples for runs of at least round(0.02·fs). At fs = 250
                        // these are 1, 1 and 2 samples.
                        int averagingLengthValue = 1;
                        if (extremePointsListDegLength[extremePointsListDegLength.Count - 1] >= (int)(0.012 * filteringFrequency + 0.5))
                        {
                            if (extremePointsListDegLength[extremePointsListDegLength.Count - 1] >= (int)(0.02 * filteringFrequency + 0.5))
                                averagingLengthValue = (int)(0.006 * filteringFrequency + 0.5);
                            else averagingLengthValue = (int)(0.004 * filteringFrequency + 0.5);
                        }
                        // d1 averages forward from the run start and d2 backward from the run end.
                        // Both stay inside the run, because each averaging width is smaller than
                        // the run length that selects it.
                        for (int j = 0; j < averagingLengthValue; j++)
                        {
                            d1 += firstDerivative[channelNumber][extremePointsListDeg[extremePointsListDeg.Count - 1] + j];
                            d2 += firstDerivative[channelNumber][i + k - j];
                        }
                        d1 /= averagingLengthValue;
                        d2 /= averagingLengthValue;
                        // diff is the total turn of the tangent across the run. It is measured
                        // between the averaged end slopes, not from the single-step jump that
                        // triggered the run.
                        diff = Math.Abs(Math.Atan(d2) - Math.Atan(d1));
                        // Second gate, on the unrounded scale. It keeps runs of at least 0.016·fs
                        // samples (4 at fs = 250), runs of at least 0.012·fs (3) whose turn
                        // reaches twice the threshold, and runs in short windows covering more
                        // than 60% of the window. This short-window test is strict, unlike the >=
                        // in the first gate.
                        if ((extremePointsListDegLength[extremePointsListDegLength.Count - 1] >= (filteringFrequency * 0.016) || (extremePointsListDegLength[extremePointsListDegLength.Count - 1] >= (filteringFrequency * 0.012) && diff >= 2 * angleInRadian)) ||
                            ((endIndex - beginIndex + 1 < (int)(0.024 * filteringFrequency + 0.5)) && extremePointsListDegLength[extremePointsListDegLength.Count - 1] > (int)(0.6 * (endIndex - beginIndex + 1) + 0.5)))
                        {
                            // Appending the angle only on acceptance keeps the angle list the same
                            // length as the other two.
                            extremePointsListDegAngle.Add(diff);
                        }
                        else
                        {
                            // Rejected by the slope check: the start and length appended above are
                            // withdrawn.
                            extremePointsListDeg.RemoveAt(extremePointsListDeg.Count - 1);
                            extremePointsListDegLength.RemoveAt(extremePointsListDegLength.Count - 1);
                        }
                    }
                    else
                    {
                        // Rejected by length: the provisional start and length are withdrawn, so
                        // only accepted runs remain.
                        extremePointsListDeg.RemoveAt(extremePointsListDeg.Count - 1);
                        extremePointsListDegLength.RemoveAt(extremePointsListDegLength.Count - 1);
                    }
                    // Jumping to the run end, plus the loop's own increment, resumes the scan
                    // after the run, so runs never overlap. This also happens for rejected runs.
                    i += k;
                }
            }
        }
        /// <summary>
        /// Вспомогательный метод для анализа экстремальных интервалов (поиск QRS).
        /// </summary>
        /// <param name="extremePointsListDeg">Индексы экстремальных точек.</param>
        /// <param name="extremePointsListDegAngle">Углы первой производной к абциссе.</param>
        /// <param name="extremePointsListDegLength">Длины интервалов.</param>
        /// <param name="channelNumber">Номер канала.</param>
        private void analyzeExtremeIntervals(List<int> extremePointsListDeg, List<double> extremePointsListDegAngle, List<int> extremePointsListDegLength, int channelNumber)
        {
            // With fewer than two runs there is no neighbouring pair to merge or prune.
            if (extremePointsListDeg.Count <= 1)
                return;
            bool differentSigns = false;
            // bAngle first takes the smallest turn angle among the runs. It is then replaced by
            // one of two fixed thresholds: the larger when every run turns by more than it, the
            // smaller otherwise. It is used only in the bend search below.
            double bAngle = extremePointsListDegAngle[0];
            for (int j = 1; j < extremePointsListDegAngle.Count; j++)
                if (extremePointsListDegAngle[j] < bAngle)
                    bAngle = extremePointsListDegAngle[j];
            bAngle = bAngle > 0.08726646 ? 0.08726646 : 0.05235988;
            for (int i = 0; i < extremePointsListDeg.Count - 1; i++)
            {
                if (i >= extremePointsListDeg.Count - 1)
                    return;
                // A pair is a candidate only when two things hold. The gap from the end of run i
                // to the start of run i+1 is shorter than half of stableInterval, and the filtered
                // signal changes by less than 0.00003 across that gap. Other pairs are left
                // untouched.
                if (extremePointsListDeg[i + 1] - (extremePointsListDeg[i] + extremePointsListDegLength[i]) < (0.5 * stableInterval) &&
                    Math.Abs(filteredQRS[channelNumber][extremePointsListDeg[i] + extremePointsListDegLength[i] - 1] - filteredQRS[channelNumber][extremePointsListDeg[i + 1]]) < 0.00003)
                {
                    // secondShouldBeNegative is true when the derivative falls across run i, so
                    // the gap is expected to keep falling. The scan starts at j = -1 and checks
                    // each step from the last sample of run i to the first sample of run i+1. It
                    // stops at the first step going the other way.
                    bool secondShouldBeNegative = firstDerivative[channelNumber][extremePointsListDeg[i]] >= firstDerivative[channelNumber][extremePointsListDeg[i] + extremePointsListDegLength[i] - 1];
                    differentSigns = false;
                    for (int j = -1; j < extremePointsListDeg[i + 1] - extremePointsListDeg[i] - extremePointsListDegLength[i]; j++)
                    {
                        if ((firstDerivative[channelNumber][extremePointsListDeg[i] + extremePointsListDegLength[i] + j] > firstDerivative[channelNumber][extremePointsListDeg[i] + extremePointsListDegLength[i] + j + 1] && !secondShouldBeNegative) ||
                            (firstDerivative[channelNumber][extremePointsListDeg[i] + extremePointsListDegLength[i] + j] < firstDerivative[channelNumber][extremePointsListDeg[i] + extremePointsListDegLength[i] + j + 1] && secondShouldBeNegative))
                        {
                            differentSigns = true;
                            break;
                        }
                    }

                    // A reversal alone is not enough; this block looks for a real bend in the gap.
                    // That is a step in the arctangent of the derivative, against the expected
                    // direction, of at least bAngle.
                    if (differentSigns)
                    {
                        differentSigns = false;
                        int bIndex = extremePointsListDeg[i] + extremePointsListDegLength[i] - 1;
                        int eIndex = extremePointsListDeg[i + 1];
                        // bValues[m] is the arctangent of the derivative at bIndex + m, from the
                        // last sample of run i to the first sample of run i+1 inclusive.
                        float[] bValues = new float[eIndex - bIndex + 1];
                        MathMethods.ArctanOnArray(firstDerivative[channelNumber], bIndex, bValues, 0, bValues.Length);
                        for (int j = extremePointsListDeg[i] + extremePointsListDegLength[i] - 1; j < extremePointsListDeg[i + 1]; j++)
                        {
                            if ((bValues[j - bIndex] - bValues[j + 1 - bIndex] >= bAngle && !secondShouldBeNegative) ||
                                (bValues[j + 1 - bIndex] - bValues[j - bIndex] >= bAngle && secondShouldBeNegative))
                            {
                                // j1 and j2 widen the bend backward and forward while steps keep
                                // the same direction and reach half of bAngle. They are bounded by
                                // the facing ends of the two runs.
                                int j1 = j;
                                int j2 = j;
                                while (j1 - 1 >= extremePointsListDeg[i] + extremePointsListDegLength[i] - 1)
                                {
                                    if ((bValues[j1 - 1 - bIndex] - bValues[j1 - bIndex] >= bAngle * 0.5 && !secondShouldBeNegative) ||
                                        (bValues[j1 - bIndex] - bValues[j1 - 1 - bIndex] >= bAngle * 0.5 && secondShouldBeNegative))
                                    {
                                        j1--;
                                    }
                                    else break;
                                }
                                while (j2 + 1 <= extremePointsListDeg[i + 1])
                                {
                                    if ((bValues[j2 - bIndex] - bValues[j2 + 1 - bIndex] >= bAngle * 0.5 && !secondShouldBeNegative) ||
                                        (bValues[j2 + 1 - bIndex] - bValues[j2 - bIndex] >= bAngle * 0.5 && secondShouldBeNegative))
                                    {
                                        j2++;
                                    }
                                    else break;
                                }
                                // Three samples of consistent bend, for example j1 = 30 and j2 =
                                // 32, confirm that the runs are separate.
                                if ((j2 - j1 + 1) >= 3)
                                {
                                    differentSigns = true;
                                    break;
                                }
                            }
                        }

                        // When no such bend is found the pair is left as it is. Otherwise each run
                        // is classified by the derivative at its two ends. It is a wave when both
                        // magnitudes are at least 0.8 with opposite signs. It is an angle when the
                        // start is at least 0.7, the end at most 0.5 and the signs differ. Any
                        // remaining case is other.
                        if (differentSigns)
                        {
                            extremeType extreme1 = extremeType.other, extreme2 = extremeType.other;
                            if (Math.Abs(firstDerivative[channelNumber][extremePointsListDeg[i]]) >= 0.8 && Math.Abs(firstDerivative[channelNumber][extremePointsListDeg[i] + extremePointsListDegLength[i] - 1]) >= 0.8 &&
                                (Math.Sign(firstDerivative[channelNumber][extremePointsListDeg[i]]) != Math.Sign(firstDerivative[channelNumber][extremePointsListDeg[i] + extremePointsListDegLength[i] - 1])))
                            {
                                extreme1 = extremeType.wave;
                            }
                            else if (Math.Abs(firstDerivative[channelNumber][extremePointsListDeg[i]]) >= 0.7 && Math.Abs(firstDerivative[channelNumber][extremePointsListDeg[i] + extremePointsListDegLength[i] - 1]) <= 0.5 &&
                                (Math.Sign(firstDerivative[channelNumber][extremePointsListDeg[i]]) != Math.Sign(firstDerivative[channelNumber][extremePointsListDeg[i] + extremePointsListDegLength[i] - 1])))
                            {
                                extreme1 = extremeType.angle;
                            }

                            if (Math.Abs(firstDerivative[channelNumber][extremePointsListDeg[i + 1]]) >= 0.8 && Math.Abs(firstDerivative[channelNumber][extremePointsListDeg[i + 1] + extremePointsListDegLength[i + 1] - 1]) >= 0.8 &&
                                (Math.Sign(firstDerivative[channelNumber][extremePointsListDeg[i + 1]]) != Math.Sign(firstDerivative[channelNumber][extremePointsListDeg[i + 1] + extremePointsListDegLength[i + 1] - 1])))
                            {
                                extreme2 = extremeType.wave;
                            }
                            else if (Math.Abs(firstDerivative[channelNumber][extremePointsListDeg[i + 1]]) >= 0.7 && Math.Abs(firstDerivative[channelNumber][extremePointsListDeg[i + 1] + extremePointsListDegLength[i + 1] - 1]) <= 0.5 &&
                                (Math.Sign(firstDerivative[channelNumber][extremePointsListDeg[i + 1]]) != Math.Sign(firstDerivative[channelNumber][extremePointsListDeg[i + 1] + extremePointsListDegLength[i + 1] - 1])))
                            {
                                extreme2 = extremeType.angle;
                            }

                            // A short wave followed by a short run of type other loses that second
                            // run. i-- makes the next pass compare run i with its new neighbour.
                            if (extreme1 == extremeType.wave)
                            {
                                if (extremePointsListDegLength[i] <= (int)(0.8 * stableInterval) && extreme2 == extremeType.other && extremePointsListDegLength[i + 1] <= (int)(0.8 * stableInterval))
                                {
                                    extremePointsListDeg.RemoveAt(i + 1);
                                    extremePointsListDegAngle.RemoveAt(i + 1);
                                    extremePointsListDegLength.RemoveAt(i + 1);
                                    i--;
                                }
                            }
                            else if (extreme1 == extremeType.angle)
                            {
                                // When two angle runs follow each other and the first is short,
                                // the first is dropped. i-- makes the next pass test the run that
                                // moved into slot i against the one after it. At i = 0 this sets i
                                // to -1, which the loop increment brings back to 0.
                                if (extremePointsListDegLength[i] <= (int)(0.8 * stableInterval) && extreme2 == extremeType.angle)
                                {
                                    extremePointsListDeg.RemoveAt(i);
                                    extremePointsListDegAngle.RemoveAt(i);
                                    extremePointsListDegLength.RemoveAt(i);
                                    i--;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No reversal was found, so the two runs are treated as one slope and
                        // merged into run i. The ends are averaged over 1 sample, or over
                        // round(0.005·fs) samples for runs longer than 0.02·fs: 1 sample at fs =
                        // 250 and 5 at fs = 1000.
                        double d1 = 0, d2 = 0;
                        int countSignificantInterval1 = 1, countSignificantInterval2 = 1;
                        if (extremePointsListDegLength[i] > 0.02 * filteringFrequency) countSignificantInterval1 = (int)(0.005 * filteringFrequency + 0.5);
                        if (extremePointsListDegLength[i + 1] > 0.02 * filteringFrequency) countSignificantInterval2 = (int)(0.005 * filteringFrequency + 0.5);
                        // d1 averages forward from the start of run i, and d2 backward from the
                        // end of run i+1.
                        for (int j = 0; j < countSignificantInterval1; j++) d1 += firstDerivative[channelNumber][extremePointsListDeg[i] + j];
                        d1 /= countSignificantInterval1;
                        for (int j = 0; j < countSignificantInterval2; j++) d2 += firstDerivative[channelNumber][extremePointsListDeg[i + 1] + extremePointsListDegLength[i + 1] - 1 - j];
                        d2 /= countSignificantInterval2;

                        // The merged angle is the turn between the averaged slope at the start of
                        // run i and the one at the end of run i+1.
                        double diff = Math.Abs(Math.Atan(d1) - Math.Atan(d2));

                        // The merged run spans from the start of run i to the last sample of run
                        // i+1. For starts 10 and 16 with lengths 4 and 5, the new length is 16 + 5
                        // - 1 - 10 + 1 = 11.
                        extremePointsListDegLength[i] = extremePointsListDeg[i + 1] + extremePointsListDegLength[i + 1] - 1 - extremePointsListDeg[i] + 1;
                        extremePointsListDegAngle[i] = diff;

                        // Run i+1 is removed from all three lists. i is not decremented, so the
                        // merged run is not compared with its new right neighbour in this call.
                        extremePointsListDeg.RemoveAt(i + 1);
                        extremePointsListDegAngle.RemoveAt(i + 1);
                        extremePointsListDegLength.RemoveAt(i + 1);
                    }
                }
            }
        }
        /// <summary>
        /// Вспомогательный метод для вычисления локальных экстремумов в зубцах R/S.
        /// </summary>
        /// <param name="extremeBegin">Индекс начала экстремального интервала.</param>
        /// <param name="extremeLength">Длина экстремального интервала.</param>
        /// <param name="channelNumber">Номер канала.</param>
        /// <param name="exactVertex">Точное положение вершины (в секундах).</param>
        /// <param name="atFirst">Выполняется рекурсивный вызов?</param>
        /// <param name="isBeginQRSExtreme">Это начало QRS?</param>
        /// <returns>Индекс вершины интервала.</returns>
        private int findExtremeIntervalsVertex(int extremeBegin, int extremeLength, int channelNumber, out double exactVertex, bool atFirst, bool isBeginQRSExtreme)
        {
            // Every search stage below counts a point as significant when its bend reaches 80% of
            // the strongest bend.
            double maxSignificance = 0.8;
            // With a shift of 1 the bend at a sample is measured forward (next minus current);
            // this is used for the end side of a QRS. With 0 it is measured backward, for the
            // begin side.
            int arctanIndexShift = isBeginQRSExtreme ? 0 : 1;
            bool searchMax = true;

            // Both flags compare the derivative between the first two and the last two samples of
            // the interval, so extremeLength must be at least 2.
            bool initedToNegative = firstDerivative[channelNumber][extremeBegin + 1] - firstDerivative[channelNumber][extremeBegin] < 0; //первоначальное предположение, что интервал начинается с производной отрицательной(к оси)
            bool lastIsNegative = firstDerivative[channelNumber][extremeBegin + extremeLength - 1] - firstDerivative[channelNumber][extremeBegin + extremeLength - 2] < 0; //первоначальное предположение, что интервал заканчивается с производной отрицательной(к оси)

            // Only intervals whose derivative changes in one direction at both ends and through
            // their outer parts go on to the detailed search. Any other shape returns the midpoint
            // sample.
            if (initedToNegative == lastIsNegative)
            {
                // Steps are checked inward from each end: half the length minus one for intervals
                // shorter than round(0.024·fs), otherwise half of stableInterval minus one. The
                // loop starts at 1 because step 0 was checked above.
                int countOfPointsInRecording = extremeLength < (int)(filteringFrequency * 0.024 + 0.5) ? (int)(0.5 * extremeLength + 0.5) - 1 : (int)(0.5 * stableInterval + 0.5) - 1;
                for (int i = 1; i < countOfPointsInRecording; i++)
                {
                    bool firstPointIsNegative = firstDerivative[channelNumber][extremeBegin + i + 1] - firstDerivative[channelNumber][extremeBegin + i] < 0;
                    bool lastPointIsNegative = firstDerivative[channelNumber][extremeBegin + extremeLength - 1 - i] - firstDerivative[channelNumber][extremeBegin + extremeLength - 2 - i] < 0;
                    if (firstPointIsNegative != initedToNegative || lastPointIsNegative != lastIsNegative)  // условия после рекурсим должны исчезнуть: firstDerivative[channelNumber][extremeBegin]: - + - (синус)
                    {
                        // Midpoint fallback: extremeBegin 40 and extremeLength 9 give sample 44,
                        // and exactVertex = 44 / 250 = 0.176 s at fs = 250. Integer division drops
                        // the odd half sample.
                        exactVertex = (extremeBegin + extremeLength / 2) / filteringFrequency;
                        return (extremeBegin + extremeLength / 2);
                    }
                }
                // если не оказалось того, что после рекурсии исчезает, то это несинусоидальный сигнал, в котором есть только резкие скачки
            }
            else
            {
                // The same midpoint fallback applies when the two ends of the interval change in
                // opposite directions.
                exactVertex = (extremeBegin + extremeLength / 2) / filteringFrequency;
                return (extremeBegin + extremeLength / 2); // необходимое условие для реализации поиска вершин по точкам перегиба...
            }
            // searchMax is true when the derivative falls, so the strongest bend is the most
            // negative angle; otherwise it is the most positive.
            searchMax = initedToNegative;

            // On the first call only, an interval at least stableInterval long is split again,
            // first with a 5 and then with a 3 degree trigger. The window is widened by one sample
            // on each side and clipped to the data. If more than one sub-run is found, the method
            // recurses with atFirst false, so splitting happens at most once. The begin side takes
            // the last sub-run and the end side the first.
            if (extremeLength >= stableInterval && atFirst == true)
            {
                List<int> extremePointsListDeg = new List<int>(), extremePointsListDegLength = new List<int>();
                List<double> extremePointsListDegAngle = new List<double>();
                findExtremeIntervals(Math.Max(extremeBegin - 1, 0), Math.Min(extremeBegin + extremeLength, filteredQRS[channelNumber].Length - 1), channelNumber, initedToNegative, 5, extremePointsListDeg, extremePointsListDegAngle, extremePointsListDegLength);
                if (extremePointsListDeg.Count > 1)
                {
                    if (isBeginQRSExtreme)
                    {
                        return findExtremeIntervalsVertex(extremePointsListDeg[extremePointsListDeg.Count - 1], extremePointsListDegLength[extremePointsListDegLength.Count - 1], channelNumber, out exactVertex, false, isBeginQRSExtreme);
                    }
                    else
                        return findExtremeIntervalsVertex(extremePointsListDeg[0], extremePointsListDegLength[0], channelNumber, out exactVertex, false, isBeginQRSExtreme);
                }

                // The same lists are reused; findExtremeIntervals clears them whenever its range
                // is not empty.
                findExtremeIntervals(Math.Max(extremeBegin - 1, 0), Math.Min(extremeBegin + extremeLength, filteredQRS[channelNumber].Length - 1), channelNumber, initedToNegative, 3, extremePointsListDeg, extremePointsListDegAngle, extremePointsListDegLength);
                if (extremePointsListDeg.Count > 1)
                {
                    if (isBeginQRSExtreme)
                    {
                        return findExtremeIntervalsVertex(extremePointsListDeg[extremePointsListDeg.Count - 1], extremePointsListDegLength[extremePointsListDegLength.Count - 1], channelNumber, out exactVertex, false, isBeginQRSExtreme);
                    }
                    else
                        return findExtremeIntervalsVertex(extremePointsListDeg[0], extremePointsListDegLength[0], channelNumber, out exactVertex, false, isBeginQRSExtreme);
                }
            }


            int mappedExtremeBegin = (int)((float)extremeLength / filteringFrequency * frequency + 0.5);
            int mappedMaxInterval = Math.Max(1, (int)((float)extremeBegin * frequency / filteringFrequency + 0.5));
            int newMaxInterval;

            newMaxInterval = mappedMaxInterval + mappedExtremeBegin - 1;//интествующий нас новый интервал ЭКГ

            // arctans[m] is the slope angle of firstDerivative at extremeBegin + m. angles[m] is
            // the change of that angle at the same sample, the local bend.
            float[] arctans = new float[extremeLength];
            MathMethods.ArctanOnArray(firstDerivative[channelNumber], extremeBegin, arctans, 0, arctans.Length);

            double[] angles = new double[extremeLength];
            // On the begin side, the bend at index 0 uses the derivative one sample before the
            // interval, or is 0 when the interval starts the array. The end side always uses the
            // forward difference arctans[1] - arctans[0].
            if (extremeBegin > 0)
                angles[0] = arctans[0 + arctanIndexShift] - (isBeginQRSExtreme ? Math.Atan(firstDerivative[channelNumber][extremeBegin - 1]) : arctans[0]);
            else if (!isBeginQRSExtreme)
                angles[0] = arctans[1] - arctans[0];
            else angles[0] = 0;

            // Interior bends use the shift chosen above. With shift 1, the last iteration reads
            // arctans[extremeLength - 1], which is still inside the array.
            for (int i = 1; i < extremeLength - 1; i++)
                angles[i] = arctans[i + arctanIndexShift] - arctans[i - 1 + arctanIndexShift];
            // On the end side, the last bend looks one sample past the interval, and is 0 when the
            // interval reaches the end of the derivative. The begin side uses the backward
            // difference.
            if (extremeBegin + extremeLength - 1 == firstDerivative[channelNumber].Length - 1 && !isBeginQRSExtreme)
                angles[extremeLength - 1] = 0;
            else if (!isBeginQRSExtreme)
                angles[extremeLength - 1] = Math.Atan(firstDerivative[channelNumber][extremeBegin + extremeLength]) - arctans[extremeLength - 1];
            else angles[extremeLength - 1] = arctans[extremeLength - 1] - arctans[extremeLength - 2];

            // The strongest bend is searched among indices 1 to extremeLength - 2, so the
            // outermost samples are never chosen here; ties keep the earlier sample.
            int maxSignificantPoint = extremeBegin + 1;
            int mappedMaxSignificantPoint = mappedMaxInterval + 1;
            for (int i = 2; i < extremeLength - 1; i++)
            {
                if ((searchMax && angles[i] < angles[maxSignificantPoint - extremeBegin]) ||
                    (!searchMax && angles[i] > angles[maxSignificantPoint - extremeBegin]))
                {
                    maxSignificantPoint = extremeBegin + i;
                }
            }
            // The threshold scales the strongest bend. With searchMax set, a strongest bend of
            // -0.5 gives a threshold of -0.4, and every sample at or below -0.4 qualifies.
            double searchThreshold = maxSignificance * angles[maxSignificantPoint - extremeBegin];

            // Consecutive qualifying samples form runs: intervalStart and intervalLength describe
            // each run, and points holds its strongest sample. After a run, the outer loop's
            // increment skips the sample that ended it, which had already failed the test.
            List<int> intervalStart = new List<int>();
            List<int> intervalLength = new List<int>();
            List<int> points = new List<int>();
            for (int i = 0; i < extremeLength; i++)
            {
                if ((!searchMax && angles[i] >= searchThreshold) || (searchMax && angles[i] <= searchThreshold))
                {
                    intervalStart.Add(extremeBegin + i);
                    intervalLength.Add(1);
                    points.Add(extremeBegin + i);
                    i++;
                    while (i < extremeLength && ((!searchMax && angles[i] >= searchThreshold) || (searchMax && angles[i] <= searchThreshold)))
                    {
                        if ((!searchMax && angles[i] > angles[points[points.Count - 1] - extremeBegin])
                            || (searchMax && angles[i] < angles[points[points.Count - 1] - extremeBegin]))
                        {
                            points[points.Count - 1] = i + extremeBegin;
                        }
                        intervalLength[intervalLength.Count - 1]++;
                        i++;
                    }
                }
            }
            // The vertex on the decimated scale is the last sample of the last run on the begin
            // side, and the first sample of the first run on the end side.
            if (isBeginQRSExtreme)
            {
                maxSignificantPoint = intervalStart[intervalStart.Count - 1] + intervalLength[intervalLength.Count - 1] - 1;
            }
            else
            {
                maxSignificantPoint = intervalStart[0]; //выбирается первая точка из найденного интервала, превышающего maxSignificance - от максимального
            }

            // significantPointFloor refines the vertex using a bend measured on decimatedQRS
            // itself, not on the filtered derivative.
            int significantPointFloor = -1;

            if (isBeginQRSExtreme)
            {
                // The begin-side refinement is skipped, keeping the vertex, when this channel's
                // current complex has an R wave index above 0 and is flagged as a little R wave.
                if (currentComplexes[channelNumber].rWaveIndex <= 0 || !currentComplexes[channelNumber].isLittleRWave)
                {
                    // The window starts one sample before the vertex and ends three samples past
                    // the last run, clipped to the interval end.
                    int mapBegin = maxSignificantPoint - 1;
                    int mapEnd = Math.Min(intervalStart[intervalStart.Count - 1] + intervalLength[intervalLength.Count - 1] + 3, extremeBegin + extremeLength - 1);
                    float[] nneVals = new float[mapEnd - mapBegin + 1];
                    float[] attansValsWithShift = new float[mapEnd - mapBegin + 1];

                    // nneVals is the slope of decimatedQRS: centered differences inside the data,
                    // and one-sided differences without the 0.5 factor at the array ends.
                    if (mapBegin > 0)
                        nneVals[0] = (decimatedQRS[channelNumber][mapBegin + 1] - decimatedQRS[channelNumber][mapBegin - 1]) * 1000 * 0.5f * filteringFrequency * 0.2f;
                    //(рад)/1000 (сек) * 0.5 (дискря_новая/дискря) * (дискря - при которой фильтр. канал) * 0.2 (для приведения в норму)
                    else nneVals[0] = (decimatedQRS[channelNumber][mapBegin + 1] - decimatedQRS[channelNumber][mapBegin]) * 1000 * filteringFrequency * 0.2f;

                    if (mapEnd < decimatedQRS[channelNumber].Length - 1)
                        nneVals[mapEnd - mapBegin] = (decimatedQRS[channelNumber][mapEnd + 1] - decimatedQRS[channelNumber][mapEnd - 1]) * 1000 * 0.5f * filteringFrequency * 0.2f;
                    else nneVals[mapEnd - mapBegin] = (decimatedQRS[channelNumber][mapEnd] - decimatedQRS[channelNumber][mapEnd - 1]) * 1000 * filteringFrequency * 0.2f;
                    for (int i = mapBegin + 1; i < mapEnd; i++)
                        nneVals[i - mapBegin] = (decimatedQRS[channelNumber][i + 1] - decimatedQRS[channelNumber][i - 1]) * 1000 * 0.5f * filteringFrequency * 0.2f;
                    // A fresh array of the same size receives the arctangents.
                    attansValsWithShift = new float[mapEnd - mapBegin + 1];
                    MathMethods.ArctanOnArray(nneVals, attansValsWithShift);

                    double[] nneAngles = new double[mapEnd - mapBegin + 1];
                    for (int i = 1; i < mapEnd - mapBegin; i++)
                        nneAngles[i] = attansValsWithShift[i + arctanIndexShift] - attansValsWithShift[i - 1 + arctanIndexShift];
                    // The first bend is 0 at the start of the data. Otherwise it compares with the
                    // one-sided slope just before the window. The window end always uses the
                    // backward difference.
                    if (mapBegin == 0)
                        nneAngles[0] = 0;
                    else
                    {
                        // That slope before the window uses only mapBegin and the sample before
                        // it.
                        double nne = (decimatedQRS[channelNumber][mapBegin] - decimatedQRS[channelNumber][mapBegin - 1]) * 1000 * filteringFrequency * 0.2f;
                        //(рад / 1000(сек)) * (Fs=1000/Fs нов=250) //=(рад * 250)/(с * 1000)
                        nneAngles[0] = attansValsWithShift[0] - Math.Atan(nne);
                    }
                    if (mapEnd == firstDerivative[channelNumber].Length - 1)
                        nneAngles[mapEnd - mapBegin] = attansValsWithShift[mapEnd - mapBegin] - attansValsWithShift[mapEnd - mapBegin - 1];
                    else
                        nneAngles[mapEnd - mapBegin] = attansValsWithShift[mapEnd - mapBegin] - attansValsWithShift[mapEnd - mapBegin - 1];

                    // The strongest bend is searched over indices 1 to the end of the window.
                    significantPointFloor = mapBegin + 1;
                    for (int i = 2; i <= mapEnd - mapBegin; i++)
                    {
                        if ((searchMax && nneAngles[i] < nneAngles[significantPointFloor - mapBegin]) ||
                            (!searchMax && nneAngles[i] > nneAngles[significantPointFloor - mapBegin]))
                        {
                            significantPointFloor = mapBegin + i;
                        }
                    }
                    double searchThresholdFloor = maxSignificance * nneAngles[significantPointFloor - mapBegin];
                    // Without a break the scan keeps the last qualifying sample, so the begin side
                    // moves to the latest significant bend in the window.
                    for (int i = 0; i <= mapEnd - mapBegin; i++)
                    {
                        if ((!searchMax && nneAngles[i] >= searchThresholdFloor) || (searchMax && nneAngles[i] <= searchThresholdFloor))
                        {
                            significantPointFloor = i + mapBegin;
                        }
                    }
                    // The refined point replaces the vertex only when it lies later. For generated
                    // signals the code walks back from it toward the vertex and takes the first
                    // sample whose slope magnitude is below 2. If none is found, the vertex stays
                    // as it was.
                    if (maxSignificantPoint < significantPointFloor)
                    {
                        if (!isGeneratedSignal)
                        {
                            maxSignificantPoint = significantPointFloor;
                        }
                        else
                        {
                            for (int i = significantPointFloor; i >= maxSignificantPoint; i--)
                            {
                                if (Math.Abs(nneVals[i - mapBegin]) < 2)
                                {
                                    significantPointFloor = i;
                                    maxSignificantPoint = i;
                                    break;
                                }
                            }
                        }
                    }
                }
                else significantPointFloor = maxSignificantPoint;
            }
            else
            {
                // The end-side window runs from three samples before the strongest point of the
                // first run, but not before the interval start, to one sample past the vertex.
                int mapBegin = Math.Max(points[0] - 3, extremeBegin);
                int mapEnd = maxSignificantPoint + 1;
                float[] nneVals = new float[mapEnd - mapBegin + 1];
                float[] attansValsWithShift = new float[mapEnd - mapBegin + 1];

                // Slopes are built as on the begin side; at index 0 of the data a forward
                // difference replaces the centered one.
                if (mapBegin > 0) nneVals[0] = (decimatedQRS[channelNumber][mapBegin + 1] - decimatedQRS[channelNumber][mapBegin - 1]) * 1000 * 0.5f * filteringFrequency * 0.2f;
                //(рад)/1000 (сек) * 0.5 (дискря_новая/дискря) * (дискря - при которой фильтр. канал) * 0.2 (для приведения в норму)
                else nneVals[0] = (decimatedQRS[channelNumber][1] - decimatedQRS[channelNumber][0]) * 1000 * filteringFrequency * 0.2f;

                if (mapEnd < decimatedQRS[channelNumber].Length - 1)
                    nneVals[mapEnd - mapBegin] = (decimatedQRS[channelNumber][mapEnd + 1] - decimatedQRS[channelNumber][mapEnd - 1]) * 1000 * 0.5f * filteringFrequency * 0.2f;
                else nneVals[mapEnd - mapBegin] = (decimatedQRS[channelNumber][mapEnd] - decimatedQRS[channelNumber][mapEnd - 1]) * 1000 * filteringFrequency * 0.2f;
                for (int i = mapBegin + 1; i < mapEnd; i++)
                    nneVals[i - mapBegin] = (decimatedQRS[channelNumber][i + 1] - decimatedQRS[channelNumber][i - 1]) * 1000 * 0.5f * filteringFrequency * 0.2f;
                attansValsWithShift = new float[mapEnd - mapBegin + 1];
                MathMethods.ArctanOnArray(nneVals, attansValsWithShift);

                double[] nneAngles = new double[mapEnd - mapBegin + 1];
                for (int i = 1; i < mapEnd - mapBegin; i++)
                    nneAngles[i] = attansValsWithShift[i + arctanIndexShift] - attansValsWithShift[i - 1 + arctanIndexShift];
                // The first bend always uses the forward difference. The last one looks one sample
                // past the window into decimatedQRS, or is 0 at the end of the derivative.
                if (mapBegin == 0) nneAngles[0] = attansValsWithShift[1] - attansValsWithShift[0];
                else nneAngles[0] = attansValsWithShift[1] - attansValsWithShift[0];
                if (mapEnd == firstDerivative[channelNumber].Length - 1)
                    nneAngles[mapEnd - mapBegin] = 0;
                else
                {
                    double nne = (decimatedQRS[channelNumber][mapEnd + 1] - decimatedQRS[channelNumber][mapEnd]) * 1000 * filteringFrequency * 0.2f;
                    //(рад / 1000(сек)) * (Fs=1000/Fs нов=250) //=(рад * 250)/(с * 1000)
                    nneAngles[mapEnd - mapBegin] = Math.Atan(nne) - attansValsWithShift[mapEnd - mapBegin];
                }
                // As on the begin side, the strongest bend is searched over indices 1 to the end
                // of the window.
                significantPointFloor = mapBegin + 1;
                for (int i = 2; i <= mapEnd - mapBegin; i++)
                {
                    if ((searchMax && nneAngles[i] < nneAngles[significantPointFloor - mapBegin]) || (!searchMax && nneAngles[i] > nneAngles[significantPointFloor - mapBegin]))
                    {
                        significantPointFloor = mapBegin + i;
                    }
                }
                double searchThresholdFloor = maxSignificance * nneAngles[significantPointFloor - mapBegin];

                // Breaking on the first qualifying sample makes the end side take the earliest
                // significant bend.
                for (int i = 0; i <= mapEnd - mapBegin; i++)
                {
                    if ((!searchMax && nneAngles[i] >= searchThresholdFloor) || (searchMax && nneAngles[i] <= searchThresholdFloor))
                    {
                        significantPointFloor = i + mapBegin;
                        break;
                    }
                }
                // This mirrors the begin side: the vertex only moves earlier, and generated
                // signals walk forward to the first sample whose slope magnitude is below 2.
                if (maxSignificantPoint > significantPointFloor)
                {
                    if (!isGeneratedSignal)
                    {
                        maxSignificantPoint = significantPointFloor;
                    }
                    else
                    {
                        for (int i = significantPointFloor; i <= maxSignificantPoint; i++)
                        {
                            if (Math.Abs(nneVals[i - mapBegin]) < 2)
                            {
                                significantPointFloor = i;
                                maxSignificantPoint = i;
                                break;
                            }
                        }
                    }
                }
            }
            // The decimated vertex covers half a sample on either side, and these bounds map that
            // span onto qrsData at frequency. With vertex 40, fs = 250 and frequency 1000, the
            // span is ceil(39.5·4) = 158 to floor(40.5·4) = 162, five samples.
            int mapMC = Math.Max(0, (int)Math.Ceiling(((double)(maxSignificantPoint - 0.5) / filteringFrequency * frequency)));
            int mapMF = Math.Min((int)Math.Floor((maxSignificantPoint + 0.5f) / filteringFrequency * frequency), qrsData[channelNumber].Length - 1);
            int mapQRS = mapMF - mapMC + 1;
            //нахождение точного положения вершины
            int maxSinificantPointOnQRS = (int)(maxSignificantPoint / filteringFrequency * frequency + 0.5);
            // With equal rates the span holds one sample (40 to 40), so no refinement happens and
            // the rounded mapping is kept.
            if (mapQRS > 1)
            {
                // Slopes of qrsData use the full rate; one-sided differences replace centered ones
                // where the span touches either end of the data.
                float[] nneVals = new float[mapQRS];
                if (mapMC > 0 && mapMC < qrsData[channelNumber].Length - 1)
                    nneVals[0] = (qrsData[channelNumber][mapMC + 1] - qrsData[channelNumber][mapMC - 1]) * 1000 * 0.5f * frequency * 0.2f;
                else if (mapMC < qrsData[channelNumber].Length - 1)
                    nneVals[0] = (qrsData[channelNumber][mapMC + 1] - qrsData[channelNumber][mapMC]) * 1000 * frequency * 0.2f; //(рад / 1000(сек)) * (Fs=1000/Fs нов=250) //=(рад * 250)/(с * 1000)
                else nneVals[0] = (qrsData[channelNumber][mapMC] - qrsData[channelNumber][mapMC - 1]) * 1000 * frequency * 0.2f;
                if (mapMF < qrsData[channelNumber].Length - 1 && mapMF > 0)
                    nneVals[mapQRS - 1] = (qrsData[channelNumber][mapMF + 1] - qrsData[channelNumber][mapMF - 1]) * 1000 * 0.5f * frequency * 0.2f;
                else if (mapMF > 0)
                    nneVals[mapQRS - 1] = (qrsData[channelNumber][mapMF] - qrsData[channelNumber][mapMF - 1]) * 1000 * frequency * 0.2f;
                else nneVals[mapQRS - 1] = (qrsData[channelNumber][mapMF + 1] - qrsData[channelNumber][mapMF]) * 1000 * frequency * 0.2f;
                // Interior samples of the span use centered differences.
                for (int i = mapMC + 1; i < mapMF; i++)
                    nneVals[i - mapMC] = (qrsData[channelNumber][i + 1] - qrsData[channelNumber][i - 1]) * 1000 * 0.5f * frequency * 0.2f;
                float[] attansValsWithShift = new float[mapQRS];
                MathMethods.ArctanOnArray(nneVals, attansValsWithShift);
                double[] nneAngles = new double[mapQRS];
                for (int i = 1; i < mapQRS - 1; i++)
                    nneAngles[i] = attansValsWithShift[i] - attansValsWithShift[i - 1];
                // At the first index, the begin side compares with the slope just before the span
                // (0 at the data start), and the end side with the next slope in the span. At the
                // last index, the begin side uses the backward difference, and the end side the
                // slope just after the span (0 at the data end).
                if (mapMC == 0)
                {
                    if (isBeginQRSExtreme)
                        nneAngles[0] = 0;
                    else nneAngles[0] = attansValsWithShift[1] - attansValsWithShift[0];
                }
                else
                {
                    if (isBeginQRSExtreme)
                    {
                        float nne = (qrsData[channelNumber][mapMC] - qrsData[channelNumber][mapMC - 1]) * 1000 * frequency * 0.2f;
                        nneAngles[0] = attansValsWithShift[0] - Math.Atan(nne);
                    }
                    else nneAngles[0] = attansValsWithShift[1] - attansValsWithShift[0];
                }
                if (mapMF == qrsData[channelNumber].Length - 1)
                {
                    if (isBeginQRSExtreme)
                        nneAngles[mapQRS - 1] = attansValsWithShift[mapQRS - 1] - attansValsWithShift[mapQRS - 2];
                    else nneAngles[mapQRS - 1] = 0;
                }
                else
                {
                    if (isBeginQRSExtreme) nneAngles[mapQRS - 1] = attansValsWithShift[mapQRS - 1] - attansValsWithShift[mapQRS - 2];
                    else
                    {
                        float nne = (qrsData[channelNumber][mapMF + 1] - qrsData[channelNumber][mapMF]) * 1000 * frequency * 0.2f;
                        nneAngles[mapQRS - 1] = Math.Atan(nne) - attansValsWithShift[mapQRS - 1];
                    }
                }
                // The search starts from the mapped guess and scans from index 1 upward, so index
                // 0 of the span only counts if it was the guess.
                for (int i = 1; i < mapQRS; i++)
                {
                    if ((searchMax && nneAngles[i] < nneAngles[maxSinificantPointOnQRS - mapMC]) || (!searchMax && nneAngles[i] > nneAngles[maxSinificantPointOnQRS - mapMC]))
                    {
                        maxSinificantPointOnQRS = mapMC + i;
                    }
                }
                // As on the decimated data, the begin side keeps the last qualifying sample and
                // the end side the first.
                double searchThresholdOnQRS = maxSignificance * nneAngles[maxSinificantPointOnQRS - mapMC];
                if (isBeginQRSExtreme)
                {
                    for (int i = 1; i < mapQRS; i++)
                        if ((searchMax && nneAngles[i] <= searchThresholdOnQRS) || (!searchMax && nneAngles[i] >= searchThresholdOnQRS))
                            maxSinificantPointOnQRS = mapMC + i;
                }
                else
                {
                    for (int i = 1; i < mapQRS; i++)
                    {
                        if ((searchMax && nneAngles[i] <= searchThresholdOnQRS) || (!searchMax && nneAngles[i] >= searchThresholdOnQRS))
                        {
                            maxSinificantPointOnQRS = mapMC + i;
                            break;
                        }
                    }
                }
            }
            // The full-rate vertex is bounded by the mapped decimated vertex: never earlier on the
            // begin side and never later on the end side.
            if (isBeginQRSExtreme)
            {
                if ((int)(maxSignificantPoint / filteringFrequency * frequency + 0.5) > maxSinificantPointOnQRS)
                    maxSinificantPointOnQRS = (int)(maxSignificantPoint / filteringFrequency * frequency + 0.5);
            }
            else
            {
                if ((int)(maxSignificantPoint / filteringFrequency * frequency + 0.5) < maxSinificantPointOnQRS)
                    maxSinificantPointOnQRS = (int)(maxSignificantPoint / filteringFrequency * frequency + 0.5);
            }
            // exactVertex is in seconds at the full rate, while the returned index stays on the
            // filteringFrequency scale of firstDerivative.
            exactVertex = maxSinificantPointOnQRS / frequency;
            return maxSignificantPoint;
        }
        /// <summary>
        /// Вспомогательный метод для нахождения пиков зубцов R/S.
        /// </summary>
        /// <param name="extremeBegins">Индексы начал экстремальных интервалов.</param>
        /// <param name="extremeLengths">Длины экстремальных интервалов.</param>
        /// <param name="channelNumber">Номер канала.</param>
        /// <param name="exactVertexes">Точные положения вершин (в секундах).</param>
        /// <param name="isBeginQRSExtreme">Это начало QRS?</param>
        /// <returns>Индексы локальных экстремумов.</returns>
        private int[] findExtremeIntervalsVertex(List<int> extremeBegins, List<int> extremeLengths, int channelNumber, out double[] exactVertexes,  bool isBeginQRSExtreme)
        {
            // vertexes and exactVertexes are parallel to extremeBegins, and extremeLengths needs
            // at least as many entries. Each call starts with atFirst set, so a long interval may
            // be split once.
            int[] vertexes = new int[extremeBegins.Count];
            exactVertexes = new double[extremeBegins.Count];
            for (int i = 0; i < extremeBegins.Count; i++)
            {
                vertexes[i] = findExtremeIntervalsVertex(extremeBegins[i], extremeLengths[i], channelNumber, out exactVertexes[i], true, isBeginQRSExtreme);
            }
            return vertexes;
        }

        #region PExtreme

        /// <summary>
        /// Синхронизация начал и концов зубцов P.
        /// </summary>
        /// <param name="resultQRSParams">Параметры ЭКГ.</param>
        private void SynchronizePWave(QRSParams[] resultQRSParams)
        {
            // Nothing changes unless there are more than two parameter entries.
            if (resultQRSParams != null && resultQRSParams.Length > 2)
            {
                int length = 0;
                // pResult marks channels that are in use, have parameters and report a positive P
                // duration; length counts them.
                bool[] pResult = new bool[channels.Length];
                for (int k = 0; k < channels.Length; k++)
                {
                    if (channels[k] && resultQRSParams[k] != null && resultQRSParams[k].PDuration > 0)
                    {
                        length++;
                        pResult[k] = true;
                    }
                    else pResult[k] = false;
                }
                // Clustering needs at least three such channels.
                if (length > 2)
                {
                    //обнаружение максимального кластера 
                    double T1 = 0.01;

                    // distances is a length-by-length matrix over the P channels in channel order,
                    // and crhanelsGlobalIndices maps each row back to its channel index.
                    int globalAnalisedChannels = 0, localAnalisedChannels = 0;
                    int[] crhanelsGlobalIndices = new int[length];
                    double[][] distances = new double[length][];
                    int[] joins = new int[length];
                    int indexOfMax = -1;
                    // A cluster must gather at least 40% of the P channels: 4 of 10, or 2 of 3
                    // since 1.2 is rounded up by the integer comparison.
                    double numMax = (0.4 * length); //условие от выбора самого худшего канала

                    // The outer loop stops after the last P channel; rows and columns both follow
                    // channel order.
                    for (int k = 0; k < channels.Length && globalAnalisedChannels < length; k++)
                    {
                        if (channels[k] && pResult[k]) //при условии анализа канала
                        {
                            crhanelsGlobalIndices[globalAnalisedChannels] = k;
                            distances[globalAnalisedChannels] = new double[length];
                            localAnalisedChannels = 0;

                            for (int j = 0; j < channels.Length && localAnalisedChannels < length; j++)
                            {
                                if (channels[j] && pResult[j]) //при условии анализа канала
                                {

                                    // Each channel is also compared with itself, so joins includes
                                    // its own entry whenever that distance is within T1.
                                    distances[globalAnalisedChannels][localAnalisedChannels] = QRSAnalyzer.calcPWaveDistance(resultQRSParams[k].PB, resultQRSParams[k].PE, resultQRSParams[j].PB, resultQRSParams[j].PE);
                                    if (distances[globalAnalisedChannels][localAnalisedChannels] <= T1)
                                        joins[globalAnalisedChannels]++;
                                    localAnalisedChannels++;
                                }
                            }
                            // indexOfMax keeps the first channel with the highest count above 1;
                            // later ties do not replace it.
                            if (joins[globalAnalisedChannels] > 1)
                            {
                                if (indexOfMax == -1)
                                    indexOfMax = globalAnalisedChannels;
                                else if (joins[globalAnalisedChannels] > joins[indexOfMax])
                                    indexOfMax = globalAnalisedChannels;
                            }
                            globalAnalisedChannels++;
                        }
                    }
                    //детерминированный выбор максимального кластера

                    if (indexOfMax != -1 && joins[indexOfMax] >= numMax)
                    {
                        // res collects every channel tied with the best count.
                        List<int> res = new List<int>();
                        for (int k = 0; k < joins.Length; k++)
                            if (joins[k] == joins[indexOfMax])
                                res.Add(k);

                        if (res.Count > 1) //если кластеров несколько.
                        {
                            // Among tied channels, the one with the smallest mean distance to its
                            // neighbours under T1 wins. coef2 starts at 0, so the earliest entry
                            // wins any further tie.
                            double[] diamsRate = new double[res.Count];
                            int coef2 = 0;
                            for (int k = 0; k < res.Count; k++)
                            {
                                diamsRate[k] = 0;
                                for (int j = 0; j < length; j++)
                                {
                                    if (distances[res[k]][j] < T1)
                                        diamsRate[k] += distances[res[k]][j];
                                }
                                // The sum over neighbours under T1 is divided by joins to give a
                                // mean neighbour distance.
                                diamsRate[k] /= joins[res[k]];
                                if (diamsRate[k] < diamsRate[coef2]) //выбор кластера с минимальным диаметром
                                    coef2 = k;
                            }
                            indexOfMax = res[coef2];
                        }
                        else //если выбранный и есть единственный, то объединение n ближних k-1 других кластеров- TimingError - вероятность существующей ошибки 25-75%
                        {
                            // With a single best channel, every channel reaching numMax competes,
                            // and TE turns each missing neighbour into a penalty. With 10 channels
                            // and numMax 4, TE = 0.01 / 6 ≈ 0.0017. A candidate with two fewer
                            // neighbours therefore needs a mean distance about 0.0033 smaller to
                            // win.
                            List<int> res1 = new List<int>();  //кластеры, у которых есть сосед
                            for (int k = 0; k < joins.Length; k++)
                                if (joins[k] >= numMax)
                                    res1.Add(k);
                            if (res1.Count > 1)  //если вариантов присоединения несколько
                            {
                                double[] diamsRate = new double[res1.Count]; //подобор k-1 кластера к данному
                                int coef2 = 0;
                                double TE = T1 / (length - numMax);
                                for (int k = 0; k < res1.Count; k++)
                                {
                                    diamsRate[k] = 0;
                                    for (int j = 0; j < length; j++) //выбор диаметра
                                    {
                                        if (distances[res1[k]][j] < T1)
                                            diamsRate[k] += distances[res1[k]][j];
                                    }
                                    diamsRate[k] /= joins[res1[k]];
                                    if (diamsRate[k] + TE * (joins[indexOfMax] - joins[res1[k]]) < diamsRate[coef2] + TE * (joins[indexOfMax] - joins[res1[coef2]]))
                                    {
                                        coef2 = k;
                                    }
                                }
                                indexOfMax = res1[coef2];
                            }
                        }

                        // bP and eP become the envelope of the chosen cluster: the earliest start
                        // and the latest end among its members, those at distance ≤ T1.
                        double bP = resultQRSParams[crhanelsGlobalIndices[indexOfMax]].PB;
                        double eP = resultQRSParams[crhanelsGlobalIndices[indexOfMax]].PE;
                        for (int k = 0; k < length; k++)
                            if (distances[indexOfMax][k] <= T1)
                            {
                                if (resultQRSParams[crhanelsGlobalIndices[k]].PB < bP)
                                    bP = resultQRSParams[crhanelsGlobalIndices[k]].PB;
                                if (resultQRSParams[crhanelsGlobalIndices[k]].PE > eP)
                                    eP = resultQRSParams[crhanelsGlobalIndices[k]].PE;
                            }
                        // localAnalisedChannels walks the distance row in step with channel order,
                        // advancing only for P channels. Channels without a P wave, and P channels
                        // outside the cluster (distance ≥ T1), receive the envelope. Cluster
                        // members keep their own bounds.
                        localAnalisedChannels = 0;

                        for (int k = 0; k < channels.Length; k++)
                        {
                            if (channels[k] && resultQRSParams[k] != null && (!pResult[k] || distances[indexOfMax][localAnalisedChannels] >= T1))
                            {
                                resultQRSParams[k].PB = bP;
                                resultQRSParams[k].PE = eP;
                                if (pResult[k])
                                    localAnalisedChannels++;
                            }
                            else if (pResult[k])
                                localAnalisedChannels++;
                        }
                    }
                    else if (indexOfMax != -1 && channels.Length > 2)
                    {
                        // Fallback when no cluster is large enough but some channel still has a
                        // neighbour; starts and ends are then handled separately. T2 is the
                        // largest spread still treated as agreement, and rate allows trimming at
                        // most half of the values.
                        double T2 = 0.02;
                        double rate = 0.5;
                        //если не удалась синхронизация, то поиск ближайших
                        List<double> Plist = new List<double>(), Qlist = new List<double>();
                        //1)нарежем
                        for (int k = 0; k < channels.Length; k++)
                        {
                            if (channels[k] && resultQRSParams[k] != null)
                            {
                                // Only positive starts and ends are collected, from channels that
                                // are in use and have parameters.
                                if (resultQRSParams[k].PB > 0) Plist.Add(resultQRSParams[k].PB);
                                if (resultQRSParams[k].PE > 0) Qlist.Add(resultQRSParams[k].PE);
                            }
                        }
                        //2) повыбираем
                        if (Plist.Count > 2)
                        {
                            // After sorting, if all starts lie within T2, channels with a negative
                            // start take the earliest one and positive starts are kept. Two or
                            // three widely spread starts are left unchanged.
                            Plist.Sort();
                            //если начала в пределах норм.
                            if ((Plist[Plist.Count - 1] - Plist[0]) < T2)
                            {
                                for (int k = 0; k < channels.Length; k++)
                                {
                                    if (channels[k] && resultQRSParams[k] != null && resultQRSParams[k].PB < 0)
                                        resultQRSParams[k].PB = Plist[0];
                                }


                            }
                            else
                            {
                                // With four or more widely spread starts, up to lengthStats =
                                // floor(n·0.5) values are trimmed, i from the low end and j from
                                // the high end. n = 6 gives lengthStats 3 and 10 possible pairs,
                                // which is the size of pbs.
                                if (Plist.Count > 3)
                                {
                                    //нахождение диаметра с заданным количеством ошибок, подбор минимального j-k
                                    int lengthStats = (int)Math.Floor(Plist.Count * rate);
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
                                            // df is the spread of the starts left after trimming i
                                            // low and j high values.
                                            df = Plist[Plist.Count - 1 - j] - Plist[i];
                                            // The score divides the spread by exp(((n - i -
                                            // j)/n)²), so keeping more values earns a larger
                                            // divisor. With n = 6, keeping all six divides by e ≈
                                            // 2.72, and trimming two divides by exp(4/9) ≈ 1.56.
                                            pbs[count] = df / Math.Exp(((double)((Plist.Count - i - j) * (Plist.Count - i - j)) / (Plist.Count * Plist.Count)));
                                            if (minPb == -1 || pbs[count] < minPb)
                                            {
                                                minPb = pbs[count];
                                                minStart = i;
                                                minEnd = j;
                                            }
                                            // Intervals within T2 are stored with i, j, spread and
                                            // score. minIntervals tracks those with the fewest
                                            // trimmed values and is reset whenever a smaller i + j
                                            // appears.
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
                                    // With more than one interval within T2, the one trimming the
                                    // fewest values sets every start to its lowest remaining
                                    // start; ties go to the lower score. With zero or one such
                                    // interval, the start from the globally best score is used
                                    // instead. These paths overwrite all starts, not only negative
                                    // ones.
                                    if (intervals.Count > 1)
                                    {
                                        if (minIntervals.Count == 1)
                                        {
                                            for (int k = 0; k < channels.Length; k++)
                                                if (channels[k] && resultQRSParams[k] != null)
                                                    resultQRSParams[k].PB = Plist[(int)intervals[minIntervals[0]][0]];
                                        }
                                        else
                                        {
                                            int localMin = 0;
                                            for (int k = 1; k < minIntervals.Count; k++)
                                                if (intervals[minIntervals[k]][3] < intervals[minIntervals[localMin]][3])
                                                    localMin = k;
                                            for (int k = 0; k < channels.Length; k++)
                                                if (channels[k] && resultQRSParams[k] != null)
                                                    resultQRSParams[k].PB = Plist[(int)intervals[minIntervals[localMin]][0]];
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < channels.Length; k++)
                                        {
                                            if (channels[k] && resultQRSParams[k] != null) resultQRSParams[k].PB = Plist[minStart];
                                        }
                                    }
                                }
                            }
                        }
                        else if (Plist.Count == 1)
                        {
                            // A single positive start is copied to every entry that has
                            // parameters, including channels not in use.
                            for (int k = 0; k < channels.Length; k++)
                            {
                                if (channels[k] && resultQRSParams[k] != null && resultQRSParams[k].PB > 0)
                                {
                                    for (int j = 0; j < channels.Length; j++)
                                    {
                                        if (resultQRSParams[j] != null) resultQRSParams[j].PB = resultQRSParams[k].PB;
                                    }
                                    break;
                                }
                            }
                        }
                        //концы
                        if (Qlist.Count > 1)
                        {
                            // Ends need only two values. If they lie within T2, every parameter
                            // entry with a negative end takes the latest end, whether or not its
                            // channel is in use.
                            Qlist.Sort();
                            if ((Qlist[Qlist.Count - 1] - Qlist[0]) < T2)
                            {
                                for (int k = 0; k < resultQRSParams.Length; k++)
                                {
                                    if (resultQRSParams[k] != null && resultQRSParams[k].PE < 0)
                                        resultQRSParams[k].PE = Qlist[Qlist.Count - 1];
                                }
                            }
                            else
                            {
                                // This is the same trimming search as for starts, but scored on
                                // the ends.
                                if (Qlist.Count > 3)
                                {
                                    int lengthStats = (int)Math.Floor(Qlist.Count * rate);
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
                                            df = Qlist[Qlist.Count - 1 - j] - Qlist[i];
                                            pbs[count] = df / Math.Exp(((double)((Qlist.Count - i - j) * (Qlist.Count - i - j)) / (Qlist.Count * Qlist.Count)));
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
                                    if (intervals.Count > 1)
                                    {
                                        if (minIntervals.Count == 1)
                                        {
                                            // The end taken is the highest value left after
                                            // trimming j values from the top, Qlist[n - 1 - j].
                                            for (int k = 0; k < channels.Length; k++)
                                                if (channels[k] && resultQRSParams[k] != null)
                                                    resultQRSParams[k].PE = Qlist[Qlist.Count - 1 - (int)intervals[minIntervals[0]][1]];
                                        }
                                        else
                                        {
                                            int localMin = 0;
                                            for (int k = 1; k < minIntervals.Count; k++)
                                                if (intervals[minIntervals[k]][3] < intervals[minIntervals[localMin]][3])
                                                    localMin = k;
                                            for (int k = 0; k < channels.Length; k++)
                                                if (channels[k] && resultQRSParams[k] != null)
                                                    resultQRSParams[k].PE = Qlist[Qlist.Count - 1 - (int)intervals[minIntervals[localMin]][1]];
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < channels.Length; k++)
                                        {
                                            if (channels[k] && resultQRSParams[k] != null)
                                                resultQRSParams[k].PE = Qlist[Qlist.Count - 1 - minEnd];
                                        }
                                    }
                                }
                            }
                        }
                        else if (Qlist.Count == 1)
                        {
                            // A single positive end is copied to every entry that has parameters.
                            for (int k = 0; k < channels.Length; k++)
                            {
                                if (channels[k] && resultQRSParams[k] != null && resultQRSParams[k].PE > 0)
                                {
                                    for (int j = 0; j < channels.Length; j++)
                                    {
                                        if (resultQRSParams[j] != null)
                                            resultQRSParams[j].PE = resultQRSParams[k].PE;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Вычисление уровня изолинии.
        /// </summary>
        /// <param name="channelIndex">Индекс канала.</param>
        /// <param name="qrsB">Начало QRS.</param>
        /// <param name="pe">Конец зубца P.</param>
        /// <returns>Уровень изолинии.</returns>
        private double calcIsoline(int channelIndex, double qrsB, double pe)
        {
            double isoline = 0;
            // qrs is the QRS onset as a rounded sample index at frequency.
            int qrs = (int)(qrsB * this.frequency + 0.5);
            // The averaging window k is 3 samples for generated signals, otherwise about 5 ms:
            // ceil(5·frequency/1000) gives 1 at 200 Hz, 3 at 500 Hz and 5 at 1000 Hz.
            int k = isGeneratedSignal ? 3 : (int)Math.Ceiling(5 * (float)this.frequency / 1000d);
            // When k is 1, the single sample at the same position, without the half-window offset,
            // is taken as the isoline.
            if (k > 1)
            {
                int i = -1;
                // The window is centred a third of the way from the QRS onset back to the P end,
                // or 25 ms before the onset when there is no P end. At 500 Hz with qrsB = 0.4 s
                // and pe = 0.32 s, qrs = 200 and the P end is 160. Then i = (int)(200 - 40/3 - 1.5
                // + 0.5) = 185, and samples 185 to 187 are averaged.
                if (pe > 0)
                    i = Math.Max(0, (int)(qrs - (qrs - (int)(pe * this.frequency + 0.5)) / 3.0 - k * 0.5 + 0.5));
                else
                    i = Math.Max(0, (int)(qrs - (0.025 * this.frequency) - k * 0.5 + 0.5));
                // The window is shortened so it does not pass the onset, keeping at least one
                // sample; at qrs = 0 it reduces to sample 0.
                if (i + k > qrs)
                    k = Math.Max(1, (qrs - i));
                // The isoline is the plain mean of the window samples.
                for (int j = 0; j < k; j++)
                    isoline += this.qrsData[channelIndex][i + j];
                isoline /= k;
            }
            else isoline = this.qrsData[channelIndex][(pe > 0) ? Math.Max(0, (int)(qrs - (qrs - (int)(pe * this.frequency + 0.5)) / 3.0 + 0.5)) : Math.Max(0, (int)(qrs - (0.025 * this.frequency) + 0.5))];
            return isoline;
        }
        /// <summary>
        /// Поиск экстремума.
        /// </summary>
        /// <param name="data">Данные.</param>
        /// <param name="startIndex">Начальный индекс.</param>
        /// <param name="endIndex">Конечный индекс.</param>
        /// <param name="isMax">Искать минимум / максимум.</param>
        /// <returns>Индекс экстремума.</returns>
        private int findExtreme(float[] data, int startIndex, int endIndex, bool isMax)
        {
            // The scan covers startIndex up to endIndex - 1. With strict comparisons the earliest
            // sample wins ties, and an empty or one-sample range returns startIndex.
            int index = startIndex;
            if (isMax)
            {
                for (int i = (startIndex + 1); i < endIndex; i++)
                    if (data[i] > data[index])
                        index = i;
            }
            else
            {
                for (int i = (startIndex + 1); i < endIndex; i++)
                    if (data[i] < data[index])
                        index = i;
            }
            return index;
        }
        /// <summary>
        /// Проверка является ли сигнал сгенерированным.
        /// </summary>
        /// <returns>Результат проверки.</returns>
        private bool isGeneratedECG()
        {
            // At least two decimated channels with two or more samples each are needed; otherwise
            // the signal is not treated as generated.
            if (decimatedQRS == null || decimatedQRS.Length < 2 || decimatedQRS[0] == null || decimatedQRS[1] == null || decimatedQRS[0].Length < 2 || decimatedQRS[1].Length < 2)
                return false;
            else
            {
                //для сигналов высокого разрешения и экспериментальных методов 
                double angle = Math.Cos(Math.PI / 6);
                // Channel 0 supplies the x and channel 1 the y of a point cloud; as many samples
                // are read from channel 1 as channel 0 has.
                int length = decimatedQRS[0].Length;
                float[] scalogram1 = new float[length];
                float[] scalogram2 = new float[length];
                Array.Copy(decimatedQRS[0], scalogram1, length);
                Array.Copy(decimatedQRS[1], scalogram2, length);
                // Scaling twice by cos(π/6) multiplies y by 0.75.
                MathMethods.MulConst(scalogram2, (float)angle);
                MathMethods.MulConst(scalogram2, (float)angle);
                // p0 is the lowest point, with ties going to the smallest x; it is the pivot for
                // sorting the other points by angle.
                int prevIndex = 0;
                double[] phi = new double[length - 1];
                //нахождение p0 - самой левой точке множества
                for (int i = 1; i < length; i++)
                {
                    if (scalogram2[i] < scalogram2[prevIndex])
                    {
                        prevIndex = i;
                    }
                    else if (scalogram2[i] == scalogram2[prevIndex] && scalogram1[i] < scalogram1[prevIndex])//случай, если > не найден - левее самой нижней точки
                    {
                        prevIndex = i;
                    }
                }
                float p0x = scalogram1[prevIndex];
                float p0y = scalogram2[prevIndex];
                // phi holds the arccosine of the x offset over the distance from p0 for every
                // other point, which lies in [0, π]. p0 itself is left out of the array.
                for (int i = 0; i < prevIndex; i++)//угол между текущей точкой и той, которая левее самой нижней//циклы // нахождение угла phi (последовательность сборки выпуклой оболочки)
                    phi[i] = Math.Acos((scalogram1[i] - scalogram1[prevIndex]) / Math.Sqrt((double)(((scalogram1[i] - p0x) * (scalogram1[i] - p0x)) + ((scalogram2[i] - p0y) * (scalogram2[i] - p0y)))));
                for (int i = prevIndex + 1; i < length; i++)//угол между текущей точкой и той, которая правее самой нижней
                    phi[i - 1] = Math.Acos((scalogram1[i] - scalogram1[prevIndex]) / Math.Sqrt((double)(((scalogram1[i] - p0x) * (scalogram1[i] - p0x)) + ((scalogram2[i] - p0y) * (scalogram2[i] - p0y)))));

                double[] temp_vers1 = new double[length];
                double[] temp_vers2 = new double[length];
                double temp = 0;
                // temp_vers starts with p0 and then lists the other points in their original order
                // without p0, so temp_vers[i] pairs with phi[i - 1].
                temp_vers1[0] = scalogram1[prevIndex];//формирование списка обрабатываемых точек с учетом выделения 
                temp_vers2[0] = scalogram2[prevIndex];//p0 - самой левой точки множества
                for (int i = 1; i < length; i++)
                {
                    int j = i <= prevIndex ? -1 : 0;
                    temp_vers1[i] = scalogram1[i + j];
                    temp_vers2[i] = scalogram2[i + j];
                }

                // Bubble sort of phi by increasing angle. The coordinates move at offset +1, so p0
                // stays first.
                for (int i = 0; i < phi.Length - 1; i++)//сортировка по углам, по возрастанию
                    for (int j = 0; j < phi.Length - 1 - i; j++)
                    {
                        if (phi[j] > phi[j + 1])
                        {
                            temp = phi[j];
                            phi[j] = phi[j + 1];
                            phi[j + 1] = temp;
                            temp = temp_vers1[j + 1];//для синхронной перестановки координат
                            temp_vers1[j + 1] = temp_vers1[j + 2];
                            temp_vers1[j + 2] = temp;
                            temp = temp_vers2[j + 1];
                            temp_vers2[j + 1] = temp_vers2[j + 2];
                            temp_vers2[j + 2] = temp;
                        }
                    }


                // Two stacks hold the hull x and y in step, seeded with p0 and the first point by
                // angle.
                Stack<double> res1 = new Stack<double>();
                Stack<double> res2 = new Stack<double>();
                res1.Push(temp_vers1[0]);
                res2.Push(temp_vers2[0]);
                res1.Push(temp_vers1[1]);
                res2.Push(temp_vers2[1]);

                double phi1 = 0, phi2 = 0, x1 = 0, y1 = 0, x2 = 0, y2 = 0;
                for (int i = 2; i < length; i++)//выделение выпуклой оболочки со сбором 
                {
                    // Each step reads the top two hull points without losing them. It then
                    // compares the heading of the last hull edge with the heading toward the next
                    // point.
                    x2 = res1.Peek();
                    y2 = res2.Peek();
                    double inX = temp_vers1[i];
                    double inY = temp_vers2[i];

                    res1.Pop();
                    res2.Pop();
                    x1 = res1.Peek();
                    y1 = res2.Peek();
                    res1.Push(x2);
                    res2.Push(y2);

                    // The arccosine of the x step over the edge length gives a heading in [0, π];
                    // a downward edge is mirrored to 2π minus that, so headings span the full
                    // circle.
                    phi1 = (float)Math.Acos((x2 - x1) / Math.Sqrt(((x2 - x1) * (x2 - x1)) + ((y2 - y1) * (y2 - y1))));//нахождение первого угла
                    //проверка нахождения по часовой/против часовой
                    if (y2 - y1 < 0) phi1 = (2 * (float)Math.PI) - phi1;
                    phi2 = (float)Math.Acos((inX - x2) / Math.Sqrt(((inX - x2) * (inX - x2)) + ((inY - y2) * (inY - y2))));//нахождение второго угла
                    //проверка 2го
                    if (inY - y2 < 0) phi2 = (2 * (float)Math.PI) - phi2;

                    // A larger heading keeps the turn and pushes the point. Otherwise the top
                    // point is dropped and the same point is retried. With only two points on the
                    // stack the new point is skipped.
                    if (phi1 < phi2)
                    {
                        res1.Push(temp_vers1[i]);
                        res2.Push(temp_vers2[i]);
                    }
                    else
                    {
                        if (res1.Count > 2)
                        {
                            res1.Pop();
                            res2.Pop();
                            i--;
                        }
                    }

                }
                //выпуклая оболочка в буфере запиана

                double[][] resultSet = new double[2][];
                // Popping fills resultSet from the back, so index 0 is p0 and the hull order is
                // kept.
                resultSet[0] = new double[res1.Count];
                resultSet[1] = new double[res2.Count];
                for (int i = res1.Count - 1; i >= 0; i--)
                {
                    resultSet[0][i] = res1.Pop();
                    resultSet[1][i] = res2.Pop();
                }

                double[][] distances = new double[resultSet[0].Length][];

                int pointA = 0;
                int pointB = 0;
                // Squared distances between hull points identify the farthest pair A and B, the
                // hull diameter.
                for (int i = 0; i < resultSet[0].Length; i++)//заполнение матрицы расстояний
                {
                    distances[i] = new double[resultSet[1].Length];
                    for (int j = 0; j < resultSet[0].Length; j++)
                    {
                        if (i == j) distances[i][j] = 0;
                        else
                        {
                            // Squared distances are enough to find the maximum; the diagonal stays
                            // 0.
                            distances[i][j] = (resultSet[0][i] - resultSet[0][j]) * (resultSet[0][i] - resultSet[0][j]) + (resultSet[1][i] - resultSet[1][j]) * (resultSet[1][i] - resultSet[1][j]);
                            if (distances[i][j] > distances[pointA][pointB]) //нахождение максимального расстояния
                            {
                                pointA = i;
                                pointB = j;
                            }
                        }
                    }
                }
                // dip_len is that diameter, and the line through A and B is y = dip_angle·x +
                // dip_segment.
                double dip_len = Math.Sqrt((resultSet[0][pointA] - resultSet[0][pointB]) * (resultSet[0][pointA] - resultSet[0][pointB])
                    + (resultSet[1][pointA] - resultSet[1][pointB]) * (resultSet[1][pointA] - resultSet[1][pointB]));
                double dip_angle = (resultSet[1][pointB] - resultSet[1][pointA]) / (resultSet[0][pointB] - resultSet[0][pointA]);
                double dip_segment = (resultSet[0][pointB] * resultSet[1][pointA] - resultSet[0][pointA] * resultSet[1][pointB])
                    / (resultSet[0][pointB] - resultSet[0][pointA]);//находим максимальное расстояние между точкам выпуклой оболочки
                double[] distToDip = new double[length];
                bool[] sign = new bool[decimatedQRS[0].Length];
                double[][] points = new double[2][];
                points[0] = new double[length];
                points[1] = new double[length];
                double coef = Math.Sqrt(1 + dip_angle * dip_angle);
                int pointC = 0;
                int pointD = 0;
                // For every sample, the code stores the distance to the line, the side of the
                // line, and a point on the line derived from the sample. pointC is the sample
                // farthest from the line, with the earliest winning ties.
                for (int i = 0; i < length; i++)
                {
                    //расстояние до прямой
                    distToDip[i] = Math.Abs(dip_angle * scalogram1[i] - scalogram2[i] + dip_segment) / coef;
                    if (distToDip[i] > distToDip[pointC]) //вычисляем наиболее отклоняемую точку
                        pointC = i;
                    // sign records the side of the line, so C can be paired with samples across
                    // it.
                    sign[i] = (dip_angle * scalogram1[i] - scalogram2[i] + dip_segment) > 0;

                    //проекция точки на прямую (x2, y2) - координаты проекции точки(scalogram1[i], scalogram2[i])
                    points[0][i] = (dip_segment - scalogram2[i] - scalogram1[i] / (dip_angle)) / (dip_angle + 1 / dip_angle);
                    points[1][i] = dip_angle * points[0][i] + dip_segment;
                }
                double max_dist = dip_len;
                double local_max = 0;
                // pointD is the sample on the other side of the line from C whose line point lies
                // closest to C's. Only points closer than the diameter count, and pointD stays 0
                // when none qualifies.
                for (int i = 0; i < length; i++)
                {
                    if ((i != pointC) && (sign[i] != sign[pointC]))
                        if (Math.Sqrt((points[0][i] - points[0][pointC]) * (points[0][i] - points[0][pointC]) + (points[1][i] - points[1][pointC]) * (points[1][i] - points[1][pointC])) < max_dist)
                        {
                            max_dist = Math.Sqrt((points[0][i] - points[0][pointC]) * (points[0][i] - points[0][pointC]) + (points[1][i] - points[1][pointC]) * (points[1][i] - points[1][pointC]));
                            pointD = i;
                        }
                }


                // Suppose C and D are close to the line relative to their distance from each other
                // (ratio under 0.7), while their line points are more than a quarter of the
                // diameter apart. Then the depth is taken from C's side only; otherwise the two
                // depths are added.
                if (((distToDip[pointD] + distToDip[pointC]) / Math.Sqrt(Math.Pow((scalogram1[pointC] - scalogram1[pointD]), 2) + Math.Pow((scalogram2[pointC] - scalogram2[pointD]), 2)) < 0.7) && (max_dist > 0.25 * dip_len))//пороговые значения
                {
                    // pointZ is the sample on C's side, within a quarter of the diameter along the
                    // line, that lies closest to the line and whose local step points against C's
                    // step. Its distance is then subtracted from C's.
                    int pointZ = -1;
                    for (int i = 0; i < length; i++) //выбор остальных точек (кроме уже выбранных pointC pointD)
                    {
                        if (i != pointC && sign[i] == sign[pointC] && Math.Sqrt((points[0][i] - points[0][pointC]) * (points[0][i] - points[0][pointC]) + (points[1][i] - points[1][pointC]) * (points[1][i] - points[1][pointC])) < 0.25 * dip_len)
                        {
                            // Local steps use the backward difference, or the first step for
                            // sample 0.
                            double dxC = pointC > 0 ? (scalogram1[pointC] - scalogram1[pointC - 1]) : (scalogram1[1] - scalogram1[0]);
                            double dyC = pointC > 0 ? (scalogram2[pointC] - scalogram2[pointC - 1]) : (scalogram2[1] - scalogram2[0]);
                            double dxI = i > 0 ? (scalogram1[i] - scalogram1[i - 1]) : (scalogram1[1] - scalogram1[0]);
                            double dyI = i > 0 ? (scalogram2[i] - scalogram2[i - 1]) : (scalogram2[1] - scalogram2[0]);

                            // A negative dot product means the sample's step points against C's
                            // step.
                            if (dxC * dxI + dyC * dyI < 0)
                            {
                                if (pointZ == -1)
                                    pointZ = i;
                                else if (distToDip[i] < distToDip[pointZ])
                                    pointZ = i;
                            }
                        }
                    }
                    if (pointZ != -1)
                        local_max = distToDip[pointC] - distToDip[pointZ];
                    else
                        local_max = distToDip[pointC];
                }
                else
                {
                    local_max = distToDip[pointC] + distToDip[pointD];
                }//if большого минимального расстояния

                // A cloud whose diameter exceeds 250 times its depth counts as generated: diameter
                // 1.0 and depth 0.003 give about 333. A zero depth with a nonzero diameter gives
                // infinity, so it also counts.
                return (dip_len / local_max) > 250;
            }//if не синусоида
        }
#endregion

#region PublicMethods
        /// <summary>
        /// Проверка, что точка - пик сигнала.
        /// </summary>
        /// <param name="data">Сигнал для поиска пиков.</param>
        /// <param name="nbhoodCenter">Индекс R-пика.</param>
        /// <param name="nbhoodLength">Длина окрестности для поиска.</param>
        /// <param name="minDeviationLevel">Минимальный уровень отклонения.</param>
        /// <param name="absoluteThresholdLevel">Абсолютный пороговый уровень срабатывания.</param>
        /// <param name="realNbhoodLength">Реальная длина окрестности.</param>
        /// <returns>Признак, что точка является R-пиком.</returns>
        internal static bool pointIsPeak(float[] data, int nbhoodCenter, int nbhoodLength, double minDeviationLevel, double absoluteThresholdLevel, out int realNbhoodLength)
        {
            // realNbhoodLength stays 0 when the centre is below the absolute threshold, and the
            // point is rejected.
            realNbhoodLength = 0;
            if (Math.Abs(data[nbhoodCenter]) >= absoluteThresholdLevel)
            {
                int k = 1;
                realNbhoodLength = 1;
                // n and p follow the sign of the centre. A centre of exactly 0 sets neither, so
                // the point is rejected with realNbhoodLength 1.
                bool n = data[nbhoodCenter] < 0;
                bool p = data[nbhoodCenter] > 0;
                int startIdx = nbhoodCenter;
                int endIdx = nbhoodCenter;
                int numOfSignalJumps = 0;
                // Up to round(0.2·nbhoodLength) failed rings are forgiven, 2 for a length of 10.
                // The counter is shared by both polarities.
                int numOfAllowableJumps = (int)(0.2 * nbhoodLength + 0.5);
                while ((n | p) && k < nbhoodLength)
                {
                    // Ring k looks at the samples k away on each side of the centre, clipped to
                    // the data bounds.
                    startIdx = Math.Max(0, nbhoodCenter - k);
                    endIdx = Math.Min(data.Length - 1, nbhoodCenter + k);

                    if (n)
                    {
                        // For a negative peak, both sides must climb away from the centre by more
                        // than minDeviationLevel at this ring. Each side may instead take a step
                        // under 10% of the value when its inner neighbour is above 0.4 on the
                        // right or below -0.4 on the left. Both outer samples must also be at most
                        // 0.
                        n = (data[endIdx] - data[endIdx - 1] > minDeviationLevel ||
                            (data[endIdx - 1] > 0.4 && Math.Abs(data[endIdx - 1] - data[endIdx]) < 0.1 * Math.Abs(data[endIdx])))
                            && (data[startIdx] - data[startIdx + 1] > minDeviationLevel ||
                            (data[startIdx + 1] < -0.4 && Math.Abs(data[startIdx] - data[startIdx + 1]) < 0.1 * Math.Abs(data[startIdx + 1])))
                            && data[startIdx] <= 0 && data[endIdx] <= 0;

                        if (!n)
                        {
                            numOfSignalJumps++;
                            n = (numOfSignalJumps <= numOfAllowableJumps); //производная стабильно <= 0
                        }
                    }
                    if (p)
                    {
                        // The positive case mirrors it: both sides must fall away from the centre,
                        // and both outer samples must be at least 0.
                        p = ((data[endIdx - 1] - data[endIdx] > minDeviationLevel || (data[endIdx - 1] < -0.4 && Math.Abs(data[endIdx - 1] - data[endIdx]) < 0.1 * Math.Abs(data[endIdx]))) &&
                            (data[startIdx + 1] - data[startIdx] > minDeviationLevel || (data[startIdx + 1] > 0.4 && Math.Abs(data[startIdx] - data[startIdx + 1]) < 0.1 * Math.Abs(data[startIdx + 1]))) &&
                            data[startIdx] >= 0 && data[endIdx] >= 0); //аналогично для положительных точек

                        if (!p)
                        {
                            numOfSignalJumps++;
                            p = (numOfSignalJumps <= numOfAllowableJumps);
                        }
                    }
                    k++;
                }

                // A polarity that survives up to nbhoodLength - 1 rings makes the point a peak. A
                // nbhoodLength of 1 or less skips the loop and accepts any nonzero centre above
                // the threshold.
                if (p || n)
                {
                    // Past nbhoodLength, the neighbourhood keeps growing while both sides still
                    // change by more than minDeviationLevel with the right sign.
                    realNbhoodLength = nbhoodLength; //b-максимальная граница
                    k = nbhoodLength;
                    startIdx = Math.Max(0, nbhoodCenter - k);
                    endIdx = Math.Min(data.Length - 1, nbhoodCenter + k);

                    if (p)
                    {
                        // For a positive peak, this extension needs a strict decrease away from
                        // the centre on both sides, with no tolerance branch and no forgiven
                        // rings.
                        while (data[endIdx - 1] - data[endIdx] > minDeviationLevel && data[startIdx + 1] - data[startIdx] > minDeviationLevel && data[startIdx] >= 0 && data[endIdx] >= 0)
                        {
                            realNbhoodLength++;
                            k++;
                            // Once both clipped bounds stop moving, both ends of the data have
                            // been reached and the loop ends.
                            if (startIdx == Math.Max(0, nbhoodCenter - k) && endIdx == Math.Min(data.Length - 1, nbhoodCenter + k))
                            {
                                break;
                            }
                            startIdx = Math.Max(0, nbhoodCenter - k);
                            endIdx = Math.Min(data.Length - 1, nbhoodCenter + k);
                        }
                    }
                    else
                    {
                        // Same extension for a negative peak: both sides must rise away from the
                        // centre and stay at or below 0.
                        while (data[endIdx] - data[endIdx - 1] > minDeviationLevel && data[startIdx] - data[startIdx + 1] > minDeviationLevel && data[startIdx] <= 0 && data[endIdx] <= 0)
                        {
                            realNbhoodLength++;
                            k++;
                            if (startIdx == Math.Max(0, nbhoodCenter - k) && endIdx == Math.Min(data.Length - 1, nbhoodCenter + k))
                            {
                                break;
                            }
                            startIdx = Math.Max(0, nbhoodCenter - k);
                            endIdx = Math.Min(data.Length - 1, nbhoodCenter + k);
                        }
                    }
                    // The reported length is clipped to the samples available on each side: centre
                    // 3 in a long array with a computed 10 gives 4.
                    realNbhoodLength = Math.Min(Math.Min(realNbhoodLength, data.Length - nbhoodCenter), nbhoodCenter + 1);
                    return true;
                }

            }
            return false;
        }
        #endregion
    
        // for working with CAL = 20500
        private bool isCAL20500 = false;
    }
}
