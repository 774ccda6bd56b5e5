/*
 * Turns ST levels from an OnlineSTTrendAnalyzer into ST episode events. Analyze converts QRS
 * complexes to QRST records and passes them to the trend analyzer with the filtered data. Each
 * ResultReceived it raises is treated as one 5-second cell. That cell is graded to a code from -2
 * to 2 and smoothed over the last 7 or 15 cells, and a change in the smoothed code raises
 * ECGEpisode End/Begin events. stRawResult, stResult and cellIndex advance together, so during the
 * handler cellIndex indexes the newest entry of both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Basic;
using MelraVex.DalvaLix.QRSDetector;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class STAnalyzer
    {
        private decimal[] channelWeights;
        private int dimension;
        public bool Block { get; set; } = false;

        private OnlineSTTrendAnalyzer stTrendAnalyzer;

        /// <summary>
        /// Конструктор анализатора эпизодов смещения ST
        /// </summary>
        /// <param name="channelWeights">Веса отведений</param>
        /// <param name="samplingRate">Частота дискретизации</param>
        public STAnalyzer(decimal[] channelWeights, double samplingRate)
        {
            {
                // Weights are scaled to sum to 1, so a zero total throws; for example {1, 1, 2}
                // becomes {0.25, 0.25, 0.5}.
                decimal sum = channelWeights.Sum();
                if (sum == 0) throw new ArgumentException();
                this.channelWeights = channelWeights.Select(x => x / sum).ToArray();
                dimension = channelWeights.Length;
                bool[] used = channelWeights.Select(x => x != 0).ToArray();
            }

            // The 5 s cell step must match the cellIndex * 5 used for event times in the handler.
            stTrendAnalyzer = new OnlineSTTrendAnalyzer(
                dimension,
                samplingRate,
                60, /* interval, s */
                5 /* cell step, s */);
            stTrendAnalyzer.ResultReceived += StTrendAnalyzer_ResultReceived;
        }

        private List<int> stRawResult = new List<int>();

        /// <summary>
        /// Averages each present channel's offset from its baseline, weighted and divided by the
        /// weights of present channels only. The magnitude is then graded: under 0.05e-3 gives 0,
        /// under 0.1e-3 gives 1, otherwise 2, with the mean's sign; a mean of -0.07e-3 gives -1.
        /// Block, or no channel with a level, gives 0.
        /// </summary>
        int GetStRawResult(float?[] levels)
        {
            if (Block) return 0;
            double sum = 0, k = 0;
            for (int i=0; i<dimension; i++)
            {                
                if (levels[i] is null) continue;
                sum += (double)channelWeights[i] * (levels[i].Value - stTrendAnalyzer.ChannelSTBaseLevel[i].Value);
                k += (double)channelWeights[i];
            }
            if (k == 0) return 0;
            sum /= k;

            int r = 0, d = 1;
            if (sum < 0)
            {
                d = -1;
                sum = -sum;
            }
            if (sum >= 0.05e-3) r = sum >= 0.1e-3 ? 2 : 1;
            r *= d;
            return r;
        }

        /// <summary>
        /// Counts codes of the newest length cells, walking back from cellIndex and stopping at
        /// cell 0; each code goes to bin code + 2, so bin 0 is -2 and bin 4 is +2.
        /// </summary>
        int[] GetHistogram(int length)
        {
            int[] result = new int[5];
            for (int i = 0; i < length; i++)
            {
                int index = cellIndex - i;
                if (index < 0)
                {
                    break;
                }
                int value = stRawResult[index];
                result[value + 2]++;
            }
            return result;
        }

        /// <summary>
        /// Elevation is tested first: more than 3 positive codes in the last 7 cells give 1, and if
        /// more than 3 of them are 2, more than 7 positives in the last 15 cells raise it to 2.
        /// Depression mirrors this. For example, last 7 codes 2, 2, 2, 2, 1, 0, 0 give 1 unless the
        /// 15-cell window holds at least 8 positives.
        /// </summary>
        int GetStResult()
        {
            var histogram = GetHistogram(7);
            bool elevationFound = histogram[3] + histogram[4] > 3;
            if (!elevationFound)
            {
                bool depressionFound = histogram[0] + histogram[1] > 3;

                if (!depressionFound)
                {
                    return 0;
                }
                else
                {
                    if (histogram[0] > 3)
                    {
                        histogram = GetHistogram(15);
                        if (histogram[0] + histogram[1] > 7) return -2;
                    }
                    return -1;
                }
            }
            else
            {
                if (histogram[4] > 3)
                {
                    histogram = GetHistogram(15);
                    if (histogram[3] + histogram[4] > 7) return 2;
                }
                return 1;
            }
        }

        private List<int> stResult = new List<int>();

        /// <summary>
        /// Code 0 has no episode type and throws; the handler calls this only for non-zero codes.
        /// </summary>
        ECGEpisodeTypeEnum CodeToType(int code)
        {
            switch(code)
            {
                case -2:
                    return ECGEpisodeTypeEnum.STDepression;
                case -1:
                    return ECGEpisodeTypeEnum.STDepression_Low;
                case 1:
                    return ECGEpisodeTypeEnum.STElevation_Low;
                case 2:
                    return ECGEpisodeTypeEnum.STElevation;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Обработчик события, выполняющийся при прибытии новых результатов от анализатора дрейфа
        /// </summary>
        /// <param name="e">ST-уровни для всех отведений</param>
        private void StTrendAnalyzer_ResultReceived(object sender, STLevelInfo e)
        {
            // The raw code is stored first because GetStResult reads stRawResult at cellIndex.
            stRawResult.Add(GetStRawResult(e.STLevels));
            stResult.Add(GetStResult());

            int current = stResult[cellIndex];
            int previous = cellIndex > 0 ? stResult[cellIndex - 1] : 0;

            // The old episode closes before the new one opens, both at the same time; going from
            // -1 to -2 ends STDepression_Low and begins STDepression.
            if (current != previous)
            {
                // Seconds from the first cell at 5 s per cell, so cell 12 maps to 60.
                double time = cellIndex * 5;

                if (previous != 0) OnECGEpisode(new ECGEpisodeEventArgs(time, ECGEpisodePointTypeEnum.End, CodeToType(previous)));
                if (current != 0)
                {
                    OnECGEpisode(new ECGEpisodeEventArgs(time, ECGEpisodePointTypeEnum.Begin, CodeToType(current)));
                }
            }

            cellIndex++;
        }

        /// <summary>
        /// Анализ ST сегментов
        /// </summary>
        /// <param name="data">Матрица LeadsCount*PackageLength. Данные с фильтрованного ЭКГ-сигнала.</param>
        /// <param name="complexes">QRS комплексы</param>
        public void Analyze(IReadOnlyList<float[]> data, int length, IReadOnlyList<QRSDetector.QRSDetector.QRSInfo> complexes)
        {
            // A complex counts as normal only when it is neither wide nor an extrasystole.
            var rrInfo = complexes.Select(x =>
            {
                return new QRST()
                {
                    RefPoint = x.RefPoint,
                    QRSBegin = x.Begin,
                    QRSEnd = x.End,
                    TEnd = x.TEnd,
                    IsNormal = !x.IsWide && !x.IsExtrasystole
                };
            }).ToList();

            stTrendAnalyzer.Analyze(data, 0, length, rrInfo);
        }

        private int cellIndex = 0;

        /// <summary>
        /// Событие кардиоритма
        /// </summary>
        public event EventHandler<ECGEpisodeEventArgs> ECGEpisode;

        /// <summary>
        /// Передача события ECGEpisode всем подписавшимся обработчикам
        /// </summary>
        /// <param name="args">Аргументы события</param>
        protected void OnECGEpisode(ECGEpisodeEventArgs args)
        {
            ECGEpisode?.Invoke(this, args);
        }
    }
}
