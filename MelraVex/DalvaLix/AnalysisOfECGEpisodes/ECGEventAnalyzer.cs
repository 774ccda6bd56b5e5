/*
 * Runs the real-time multi-lead ECG pipeline. Input is cut into one-second portions that are kept
 * raw in ring buffers sized from 60 seconds, and are also resampled to 250 Hz, noise-filtered and
 * passed to a QRS detector. Each detected beat becomes a QRSEventArgs appended to qrsList, a list
 * that the P-wave, extrasystole and rhythm analyzers hold by reference and read after each beat or
 * portion. Episodes from ArrhAnalyser and the ST analyzer are raised through ECGEpisode, and beats
 * through QRSEvent. Skip marks a gap in the input: it restarts detection, filtering and resampling
 * and offsets later beat times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraVex.MathLib.Common;
using MelraVex.MathLib.Filters;
using MelraVex.DalvaLix.QRSDetector;
using MelraVex.MathLib.Resampling;

namespace MelraVex.DalvaLix.AnalysisOfECGEpisodes
{
    public class ECGEventAnalyzer
    {
        /// <summary>
        /// Working rate of the QRS detector and of every 250 Hz buffer below.
        /// </summary>
        private int samplingRate_250Hz = 250;

        private int countOfLeads;
        private double samplingRate;

        private List<CyclicBuffer<float>> signal;
        private List<CyclicBuffer<float>> signal_250Hz;
        private List<float[]> channels_250Hz;

        private float[] buffer_250Hz;
        private float[] filtered_250Hz;

        private List<OnLineStepwiseSignalResampler> resamplers;
        private List<OnlineECGNoiseFilter_250Hz> noiseFilters;

        private int smallPortionLength;
        private List<float[]> smallPortion;
        private int indexInSmallPortion;

        private DetectorQRS qrsDetector;

        private PWaveAnalyzer pWaveAnalyzer;
        private ExtrasystoleAnalyzer extrAnalyzer;
        private IAnalyzer vfAnalyzer;
        private IAnalyzer vtAnalyzer;
        private IAnalyzer afAnalyzer;
        private IAnalyzer svtAnalyzer;
        private IAnalyzer saAnalyzer;
        private IAnalyzer sabAnalyzer;
        private IAnalyzer avbAnalyzer;
        private IAnalyzer bradAnalyzer;
        private IAnalyzer avbIAnalyzer;
        private IAnalyzer lowHRAnalyzer;
        private ArrhAnalyser arrhAnalyser;
        private STAnalyzer stAnalyzer;

        public ECGEventAnalyzer(decimal[] stWeights, double samplingRate, bool analyzeArrhythmias = true)
        {
            countOfLeads = stWeights.Length;
            this.samplingRate = samplingRate;

            // One second of input, rounded: 500 Hz gives 500 samples per portion, 360.4 Hz gives
            // 360.
            smallPortionLength = (int)(samplingRate + 0.5);
            smallPortion = new List<float[]>();
            for (int i = 0; i < countOfLeads; i++)
                smallPortion.Add(new float[smallPortionLength]);
            indexInSmallPortion = 0;

            signal = new List<CyclicBuffer<float>>();

            int maxRawSignalScale = (int)(samplingRate * 60 + 0.5); // Length for 60 seconds
            // Ring capacity comes from CyclicBuffer.GetOrder applied to the 60-second length, not
            // from maxRawSignalScale directly.
            int maxRawSignalOrder = CyclicBuffer<float>.GetOrder(maxRawSignalScale);
            for (int i = 0; i < countOfLeads; i++)
            {
                var buf = new CyclicBuffer<float>(maxRawSignalOrder);
                signal.Add(buf);
            }

            //Ресемплинг сигнала до 250Hz
            resamplers = new List<OnLineStepwiseSignalResampler>();


            // Two seconds at 250 Hz, 500 samples, about twice what one one-second input portion
            // yields after resampling.
            buffer_250Hz = new float[samplingRate_250Hz * 2];
            filtered_250Hz = new float[samplingRate_250Hz * 2];

            signal_250Hz = new List<CyclicBuffer<float>>();
            channels_250Hz = new List<float[]>();


            noiseFilters = new List<OnlineECGNoiseFilter_250Hz>();

            for (int i = 0; i < countOfLeads; i++)
            {
                resamplers.Add(new OnLineStepwiseSignalResampler(samplingRate, samplingRate_250Hz));
                noiseFilters.Add(new OnlineECGNoiseFilter_250Hz());
                // A portion is read back from these 500-sample rings right after it is appended,
                // so they only have to hold the newest portion.
                signal_250Hz.Add(CyclicBuffer<float>.FromLength(samplingRate_250Hz * 2));
                channels_250Hz.Add(new float[samplingRate_250Hz * 2]);
            }

            qrsDetector = new DetectorQRS();
            // Started at 250 Hz, not at the input rate, because it is only fed the resampled
            // channels.
            qrsDetector.Start(countOfLeads, samplingRate_250Hz);

            // qrsList is already non-null here because field initializers run before the
            // constructor body; the analyzers keep this same list and see every beat added later.
            pWaveAnalyzer = new PWaveAnalyzer(signal, samplingRate, qrsList);

            // Without arrhythmia analysis arrhAnalyser stays null and AnalyzeSmallPortion skips
            // the episode step.
            if (analyzeArrhythmias)
            {
                extrAnalyzer = new ExtrasystoleAnalyzer(qrsList);

                vfAnalyzer = new BigEpisodeAnalyzer(new VFAnalyzer(signal, samplingRate), 5.0, 0.1);
                vtAnalyzer = new BigEpisodeAnalyzer(new VTAnalyzer(qrsList), 6.0, 0.1);
                afAnalyzer = new BigEpisodeAnalyzer(new AFAnalyzer(qrsList), 9.0, 0.1);
                svtAnalyzer = new BigEpisodeAnalyzer(new SVTAnalyzer(qrsList), 10.0, 0.1);
                saAnalyzer = new SinusArrestAnalyzer(qrsList);
                sabAnalyzer = new SABlockAnalyzer(qrsList);
                avbAnalyzer = new AVBlockAnalyzer(qrsList);
                bradAnalyzer = new BigEpisodeAnalyzer(new BradycardiaAnalyzer(qrsList), 15.0, 5.0);
                avbIAnalyzer = new AVBlockIAnalyzer(qrsList);
                lowHRAnalyzer = new BigEpisodeAnalyzer(new LowHRAnalyzer(qrsList), 25.0, 5.0);


                arrhAnalyser = new ArrhAnalyser(extrAnalyzer, vfAnalyzer, vtAnalyzer,
                    afAnalyzer, svtAnalyzer, saAnalyzer, sabAnalyzer, avbAnalyzer, bradAnalyzer, avbIAnalyzer, lowHRAnalyzer);
                arrhAnalyser.ExtrasystoleEvent += ArrhAnalyser_ExtrasystoleEvent;
                arrhAnalyser.FrequentExtrasystoleEvent += ArrhAnalyser_FrequentExtrasystoleEvent;
            }

            // ST analysis is created only when at least one lead has a nonzero weight; its
            // episodes leave through the same ECGEpisode event as arrhythmia episodes.
            if (stWeights.Count(x => x != 0) > 0)
            {
                stAnalyzer = new STAnalyzer(stWeights, samplingRate);
                stAnalyzer.ECGEpisode += (object sender, ECGEpisodeEventArgs args) => OnECGEpisode(args);
            }
        }

        public event EventHandler<QRSEventArgs> QRSEvent;
        protected void OnQRSEvent(QRSEventArgs args)
        {
            QRSEvent?.Invoke(this, args);
        }

        private event EventHandler<HeartRateEventArgs> HeartRateEvent;
        protected void OnHeartRateEvent(HeartRateEventArgs args)
        {
            HeartRateEvent?.Invoke(this, args);
        }

        public event EventHandler<QRSEventArgs> ExtrasystoleEvent;
        protected void OnExtrasystoleEvent(QRSEventArgs args)
        {
            ExtrasystoleEvent?.Invoke(this, args);
        }

        public event EventHandler<QRSEventArgs> FrequentExtrasystoleEvent;
        protected void OnFrequentExtrasystoleEvent(QRSEventArgs args)
        {
            FrequentExtrasystoleEvent?.Invoke(this, args);
        }

        public event EventHandler<ECGEpisodeEventArgs> ECGEpisode;
        protected void OnECGEpisode(ECGEpisodeEventArgs args)
        {
            ECGEpisode?.Invoke(this, args);
        }

        /// <summary>
        /// Shared with the analyzers built in the constructor; beats are only appended, in
        /// detection order, so their indexes stay stable.
        /// </summary>
        private List<QRSEventArgs> qrsList = new List<QRSEventArgs>();
        private List<QRSEventArgs> extrasystoleList = new List<QRSEventArgs>();
        /// <summary>
        /// Raw-sample index where input resumed after the latest Skip; it is converted to seconds
        /// and added to every later beat time.
        /// </summary>
        private int totalSkipped = 0;
        /// <summary>
        /// Marks the first beat after construction or after Skip, so downstream analyzers such as
        /// ExtrasystoleAnalyzer can avoid intervals that straddle a gap.
        /// </summary>
        private bool firstQRS = true;

        /// <summary>
        /// Processes one portion of at most smallPortionLength samples per lead in a fixed order:
        /// raw buffering, resampling and filtering, QRS detection, per-beat work, then episode and
        /// ST analysis, so every analyzer sees the beats of this portion.
        /// </summary>
        private void AnalyzeSmallPortion(IReadOnlyList<float[]> data, int length)
        {
            double minQrsWidth = 0.12;

            for (int i = 0; i < countOfLeads; i++)//Накапливаем сигнал до 250Гц
                signal[i].Append(data[i], 0, length);

            // Taking the minimum over leads before and after appending limits the portion to 250
            // Hz samples present in every lead, even if the leads emit different counts.
            long beginIndex = signal_250Hz.Min(x => x.Position);//Индекс начала порции 250 Гц сигнала

            for (int k = 0; k < countOfLeads; k++)
            {
                int actualLength = 0;
                // actualLength returns the number of resampled samples; the filter then returns
                // how many filtered samples it emits, and only those are appended.
                resamplers[k].Resample(data[k], length, ref buffer_250Hz, ref actualLength);
                actualLength = noiseFilters[k].DoFilter(buffer_250Hz, filtered_250Hz, 0, 0, actualLength);
                signal_250Hz[k].Append(filtered_250Hz, 0, actualLength);
            }

            long endIndex = signal_250Hz.Min(x => x.Position);//Индекс конца порции 250 Гц сигнала
            int lengthInSamples = (int)(endIndex - beginIndex);//Длина порции в пункктах


            for (int k = 0; k < countOfLeads; k++)// Копируем порцию 250-герцового сигнала в буфер channels
            {
                signal_250Hz[k].Read(beginIndex, channels_250Hz[k], 0, lengthInSamples);
            }

            // The detector is fed only the new 250 Hz samples of this portion, starting at index 0
            // of channels_250Hz.
            var list250Hz = qrsDetector.Analyze(channels_250Hz, 0, lengthInSamples);
            foreach (var q in list250Hz)
            {

                var evt = new QRSEventArgs(
                    q.RefPoint + totalSkipped / samplingRate,
                    q.IsWide && ((q.End - q.Begin) >= minQrsWidth));

                if (firstQRS)
                {
                    evt.First = true;
                    firstQRS = false;
                }

                qrsList.Add(evt);

                // Heart rate over the 5 s before this beat, computed after the beat is added so
                // that it ends the window.
                var hrEvtArgs = GetHR(5.0);
                if (hrEvtArgs != null)
                    OnHeartRateEvent(hrEvtArgs);

                // Runs per beat, after the beat is in qrsList and before QRSEvent is raised for
                // it.
                pWaveAnalyzer.Analyse();

                OnQRSEvent(evt);
            }


            if (arrhAnalyser != null)
            {
                var episodeEventArgsList = arrhAnalyser.Analyze();
                foreach (var a in episodeEventArgsList)
                {
                    OnECGEpisode(a);


                    if (stAnalyzer != null)
                    {
                        // Block is rewritten for every episode event: true only for the start of a
                        // VF episode and false for any other event, so the last event in the list
                        // decides its value.
                        stAnalyzer.Block = (byte)a.PointType == (byte)ECGEpisodePointTypeEnum.Start &&
                                           a.EpisodeType == ECGEpisodeTypeEnum.VF;
                    }
                }
            }

            // The ST analyzer receives the raw-rate portion together with the beats found in it at
            // 250 Hz.
            stAnalyzer?.Analyze(data, length, list250Hz);
        }
       
        private void ArrhAnalyser_ExtrasystoleEvent(object sender, QRSEventArgs e)
        {
            OnExtrasystoleEvent(e);
        }

        private void ArrhAnalyser_FrequentExtrasystoleEvent(object sender, QRSEventArgs e)
        {
            OnFrequentExtrasystoleEvent(e);
        }

        /// <summary>
        /// Accepts any length per call and splits it into one-second portions copied into
        /// smallPortion: at 500 Hz a 1200-sample call is analysed as 500, 500 and 200. Each of the
        /// countOfLeads arrays must hold at least length samples.
        /// </summary>
        public void Analyze(IReadOnlyList<float[]> data, int length)
        {
            int pos = 0;
            int rest = length;
            while (rest > 0)
            {
                int actualLength = Math.Min(smallPortionLength, rest);
                for (int i = 0; i < countOfLeads; i++)
                    Array.Copy(data[i], pos, smallPortion[i], 0, actualLength);

                AnalyzeSmallPortion(smallPortion, actualLength);

                pos += actualLength;
                rest -= actualLength;
            }
        }

        public void Skip(int count)
        {
            // Restarting puts the QRS detector back in its initial state before input resumes
            // after the gap.
            qrsDetector.Start(countOfLeads, samplingRate_250Hz);

            // The current raw position plus count is the input index where analysis resumes.
            totalSkipped = (int)signal[0].Position + count;
            firstQRS = true;

            //Сигнал
            int signalLength = signal[0].Length;
            // A gap shorter than the ring is written as zeros, keeping the raw history continuous;
            // a longer gap zeroes every element and only advances Position.
            if (count < signalLength)
            {
                float[] tmp = new float[count];
                foreach (var s in signal)
                {
                    s.Append(tmp, 0, count);
                }
            }
            else
            {
                foreach (var s in signal)
                {
                    for (int i = 0; i < signalLength; i++)
                        s[i] = 0.0f;
                    s.Position += count;
                }
            }

            for (int i = 0; i < countOfLeads; i++)
            {
                resamplers[i].Reset();
                noiseFilters[i].Reset();
                // The 250 Hz rings restart at position 0, while the raw rings keep their advanced
                // positions.
                signal_250Hz[i].Position = 0;
            }
        }

        /// <summary>
        /// Counts earlier beats within windowWidth seconds of the last one and divides by the span
        /// back to the earliest counted beat: a last beat at 10.0 s with beats at 9.2, 8.4, 7.6,
        /// 6.8, 6.0 and 5.2 gives 6 beats over 4.8 s, 75 per minute. Returns null when there are no
        /// beats and 0 when there is only one.
        /// </summary>
        private HeartRateEventArgs GetHR(double windowWidth)
        {
            int lastQRSIndex = qrsList.Count - 1;
            if (lastQRSIndex < 0)
                return null;

            double time = qrsList[lastQRSIndex].Time;
            double end = time - windowWidth;
            double begin = time;
            double count = 0.0;
            for (int i = lastQRSIndex - 1; i >= 0; i--)
            {
                var t = qrsList[i].Time;
                if (t < end) break;
                count += 1.0;
                begin = t;
            }

            double hr = (count > 0.0) ? 60.0 * count / (time - begin) : 0.0;
            return new HeartRateEventArgs(time, hr);
        }
    }


    public class HeartRateEventArgs : EventArgs
    {
        private readonly double time;
        private readonly double heartRate;

        public HeartRateEventArgs(double time, double heartRate)
        {
            this.time = time;
            this.heartRate = heartRate;
        }
    }

    public class QRSEventArgs : EventArgs
    {
        /// <summary>
        /// Seconds from the start of input, including the offset added for skipped gaps.
        /// </summary>
        public double Time { get; }
        public bool Ventricular { get; }
        public Interval<double> PBounds_Raw { get; set; }
        public List<Interval<double>> PBounds { get; }
        public Interval<double> QRSBounds { get; set; }
        public double TEnd { get; set; }
        /// <summary>
        /// Set by ECGEventAnalyzer on the first beat after start or after Skip.
        /// </summary>
        public bool First { get; set; } = false;

        public QRSEventArgs(double time, bool ventricular)
        {
            Time = time;
            Ventricular = ventricular;

            PBounds = new List<Interval<double>>();
        }
    }

    public class ECGEpisodeEventArgs
    {
        public double Time { get; }
        public ECGEpisodePointTypeEnum PointType { get; }
        public ECGEpisodeTypeEnum EpisodeType { get; }


        public ECGEpisodeEventArgs(double time, ECGEpisodePointTypeEnum pointType, ECGEpisodeTypeEnum episodeType)
        {
            Time = time;
            PointType = pointType;
            EpisodeType = episodeType;
        }
    }
}
