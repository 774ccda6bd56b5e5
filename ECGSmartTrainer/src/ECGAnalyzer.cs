using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MelraVex.Common;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Runs the library's ECG analysis (QRS detection, arrhythmia and ST episodes) on the ECG
    /// channels of a session. Data from the recorder is queued and analysed on a worker thread in
    /// arrival order; events are raised on that thread. Heart rate is worked out from the QRS
    /// complexes over the last HR_WINDOW seconds; every mark found is added to the episode storage
    /// before EpisodeDetected is raised. Times are seconds of analysed signal. The library works
    /// in volts, so leads in mV are scaled down before they are analysed.
    /// </summary>
    public class ECGAnalyzer
    {
        private const string TAG = "ECGAnalyzer";

        /// <summary>
        /// Seconds of QRS complexes the heart rate is counted over.
        /// </summary>
        private const double HR_WINDOW = 5.0;
        /// <summary>
        /// Seconds of heart rate the trend is fitted to, and how far ahead it is projected.
        /// </summary>
        private const double PREDICTION_WINDOW = 30.0;
        private const double PREDICTION_HORIZON = 30.0;
        private const int PREDICTION_MIN_POINTS = 5;

        public delegate void HRCalculatedHandler(double time, double hrValue);
        public event HRCalculatedHandler HRCalculated;

        public delegate void EpisodeDetectedHandler(ECGEpisodeListItem episode);
        public event EpisodeDetectedHandler EpisodeDetected;

        /// <summary>
        /// Milliseconds one portion of data took to analyse.
        /// </summary>
        public delegate void AnalysisCompleteHandler(uint time_ms);
        public event AnalysisCompleteHandler AnalysisComplete;

        private readonly EpisodesStorage storage;
        private readonly ECGEventAnalyzer analyzer;
        private readonly int firstChannel;
        private readonly int leadsCount;
        private readonly float[] toVolts;

        private readonly HRData hrData = new HRData();
        private readonly object hrLock = new object();
        private readonly List<QRSEventArgs> qrsList = new List<QRSEventArgs>();
        /// <summary>
        /// Index in qrsList of the first QRS after the last gap; the rate is not counted across a
        /// gap.
        /// </summary>
        private int firstQrsAfterGap;

        /// <summary>
        /// Work for the worker thread. Data queued before Start waits for it; nothing is queued
        /// after Stop.
        /// </summary>
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly object queueLock = new object();
        private Thread worker;

        public int? LastHR { get; private set; }

        public HRData HRData
        {
            get { return hrData; }
        }

        public List<QRSEventArgs> DetectedQRSList
        {
            get { return qrsList; }
        }

        /// <summary>
        /// The ECG leads are the ecgChannelsCount channels from filteredChannelIdx on (255, no
        /// such channel, starts at 0). With calcST every ECG lead gets the same ST weight.
        /// </summary>
        public ECGAnalyzer(EpisodesStorage storage, ECGMontages montage, float samplingRate, byte filteredChannelIdx,
            bool calcArrhythmias, bool calcST, int ecgChannelsCount, List<Curve> curves)
        {
            this.storage = storage;
            firstChannel = filteredChannelIdx == 255 ? 0 : filteredChannelIdx;
            leadsCount = Math.Max(0, Math.Min(ecgChannelsCount, curves.Count - firstChannel));

            decimal[] stWeights = new decimal[leadsCount];
            toVolts = new float[leadsCount];
            for (int i = 0; i < leadsCount; i++)
            {
                Curve curve = curves[firstChannel + i];
                stWeights[i] = calcST && (curve.Type == CurveType.Dii || curve.Type == CurveType.Filtered_ECG_Curve) ? 1 : 0;
                toVolts[i] = curve.Units == CurveUnits.CURVE_YUNITS_MV ? 0.001f : 1f;
            }

            analyzer = new ECGEventAnalyzer(stWeights, samplingRate, calcArrhythmias);
            analyzer.QRSEvent += Analyzer_QRSEvent;
            analyzer.ExtrasystoleEvent += Analyzer_ExtrasystoleEvent;
            analyzer.FrequentExtrasystoleEvent += Analyzer_FrequentExtrasystoleEvent;
            analyzer.ECGEpisode += Analyzer_ECGEpisode;
        }

        public void Start()
        {
            worker = new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Android.Util.Log.Error(TAG, e.ToString());
                    }
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Returns once everything queued has been analysed.
        /// </summary>
        public void Stop()
        {
            lock (queueLock)
            {
                queue.CompleteAdding();
            }
            worker?.Join();
            worker = null;
        }

        /// <summary>
        /// Queues a packet from the recorder; it is analysed on the worker thread.
        /// </summary>
        public void Device_onDataParsed(float[][] data)
        {
            Enqueue(() => AnalyseData(data));
        }

        private void Enqueue(Action action)
        {
            lock (queueLock)
            {
                if (!queue.IsAddingCompleted)
                    queue.Add(action);
            }
        }

        /// <summary>
        /// Queues a gap of count samples that were lost.
        /// </summary>
        public void Skip(int count)
        {
            Enqueue(() =>
            {
                analyzer.Skip(count);
                lock (hrLock)
                {
                    firstQrsAfterGap = qrsList.Count;
                }
            });
        }

        /// <summary>
        /// Analyses data at once on the calling thread.
        /// </summary>
        public void AnalyseData(float[][] data)
        {
            if (leadsCount == 0)
                return;
            float[][] leads = new float[leadsCount][];
            for (int i = 0; i < leadsCount; i++)
            {
                float[] lead = data[firstChannel + i];
                leads[i] = new float[lead.Length];
                for (int j = 0; j < lead.Length; j++)
                    leads[i][j] = lead[j] * toVolts[i];
            }

            Stopwatch sw = Stopwatch.StartNew();
            analyzer.Analyze(leads, leads[0].Length);
            AnalysisComplete?.Invoke((uint)sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// The rate is the number of RR intervals in the window over their span; a single QRS
        /// gives no rate.
        /// </summary>
        private void Analyzer_QRSEvent(object sender, QRSEventArgs e)
        {
            double hr;
            lock (hrLock)
            {
                qrsList.Add(e);
                int last = qrsList.Count - 1;
                double begin = e.Time;
                int count = 0;
                for (int i = last - 1; i >= firstQrsAfterGap; i--)
                {
                    if (qrsList[i].Time < e.Time - HR_WINDOW)
                        break;
                    begin = qrsList[i].Time;
                    count++;
                }
                if (count == 0 || e.Time <= begin)
                    return;
                hr = 60.0 * count / (e.Time - begin);
                hrData.Add(e.Time, hr);
                LastHR = (int)Math.Round(hr);
            }
            HRCalculated?.Invoke(e.Time, hr);
        }

        private void Analyzer_ExtrasystoleEvent(object sender, QRSEventArgs e)
        {
            Report(new ECGEpisodeListItem
            {
                MomentType = e.Ventricular ? ECGMomentTypeEnum.VExtrasystoleBeat : ECGMomentTypeEnum.SVExtrasystoleBeat,
                PointType = ECGPointType.Moment,
                Time = e.Time
            });
        }

        private void Analyzer_FrequentExtrasystoleEvent(object sender, QRSEventArgs e)
        {
            Report(new ECGEpisodeListItem
            {
                MomentType = ECGMomentTypeEnum.FrequentExtrasystole,
                PointType = ECGPointType.Moment,
                Time = e.Time
            });
        }

        private void Analyzer_ECGEpisode(object sender, ECGEpisodeEventArgs e)
        {
            Report(new ECGEpisodeListItem
            {
                EpisodeType = e.EpisodeType,
                PointType = e.PointType == ECGEpisodePointTypeEnum.End ? ECGPointType.End : ECGPointType.Start,
                Time = e.Time
            });
        }

        private void Report(ECGEpisodeListItem item)
        {
            storage.Add(item);
            EpisodeDetected?.Invoke(item);
        }

        /// <summary>
        /// The heart rate so far as JSON (HRData).
        /// </summary>
        public string GetHR()
        {
            return hrData.Serialize();
        }

        /// <summary>
        /// The heart rate so far as JSON, with timeOffset seconds added to every time.
        /// </summary>
        public string GetHR(int timeOffset)
        {
            HRData shifted = new HRData();
            lock (hrLock)
            {
                for (int i = 0; i < hrData.timeValues.Count; i++)
                    shifted.Add(hrData.timeValues[i] + timeOffset, hrData.hrValues[i]);
            }
            return shifted.Serialize();
        }

        /// <summary>
        /// The heart rate expected PREDICTION_HORIZON seconds after the last one, from a straight
        /// line fitted to the last PREDICTION_WINDOW seconds. 0 when there is too little data.
        /// </summary>
        public double GetPrediction()
        {
            List<double> t = new List<double>();
            List<double> v = new List<double>();
            lock (hrLock)
            {
                int n = hrData.timeValues.Count;
                if (n == 0)
                    return 0;
                double last = hrData.timeValues[n - 1];
                for (int i = n - 1; i >= 0 && hrData.timeValues[i] >= last - PREDICTION_WINDOW; i--)
                {
                    t.Add(hrData.timeValues[i]);
                    v.Add(hrData.hrValues[i]);
                }
            }
            if (t.Count < PREDICTION_MIN_POINTS)
                return 0;

            double tMean = t.Average();
            double vMean = v.Average();
            double sxy = 0, sxx = 0;
            for (int i = 0; i < t.Count; i++)
            {
                sxy += (t[i] - tMean) * (v[i] - vMean);
                sxx += (t[i] - tMean) * (t[i] - tMean);
            }
            if (sxx == 0)
                return 0;
            double slope = sxy / sxx;
            double prediction = vMean + slope * (t[0] + PREDICTION_HORIZON - tMean);
            return Math.Max(0, prediction);
        }
    }
}
