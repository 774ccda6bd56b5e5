/*
 * Resamples each channel of an incoming block from the caller's rate to 200 samples per second
 * times the time factor, then passes the resampled blocks to QRSDetector_MC_200Hz, which returns
 * the beats it finds. The calls must come in order: the constructor, then Start, then Analyse once
 * per block. Start builds the per-channel resamplers and the multichannel detector, and Analyse
 * relies on both. The detector reports each beat twice: in the list that Analyse returns, and
 * through the callback to OnNewQRSEvent. That method raises NewQRSEvent when the field is
 * non-null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MelraVex.DalvaLix.QRSDetector
{
    public class QRSDetector
    {
#pragma warning disable 67
        public class QRSInfo : EventArgs
        {
            public double Begin { get; set; }
            public double End { get; set; }
            public double RefPoint { get; set; }
            public double RWave { get; set; }
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double d;
            public double TEnd { get { return d; } }

            public bool IsWide { get; set; }

            public bool IsExtrasystole { get; set; }

            public MelraVex.Common.QRSType Type { get; set; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EventHandler<QRSInfo> NewQRSEvent;

        public class QRSInfoExt : QRSInfo
        {
            /// <summary>
            /// Receives the six-value array from GetMorphParams in QRSDetector_MC_200Hz. The
            /// rescaled copy returned to callers shares this same array instance with the
            /// detector's unscaled history entry.
            /// </summary>
            public double[] MorphParams { get; set; }
            private double pBegin = -1, pEnd = -1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private sbyte f = -1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private float g = 0;
        }

        internal delegate void OnNewQRSEventDelegate(QRSDetector.QRSInfo qrsInfo);

        private int dimension;
        private MelraVex.MathLib.Resampling.OnLineStepwiseSignalResampler[] resamplers;
        internal QRSDetector_MC_200Hz detector_200Hz;
        private float[][] data_200Hz;
        private double optimalSamplingRate;

        /// <summary>
        /// Start passes this method to the multichannel detector as its callback, so every reported
        /// beat arrives here. When no handler is set, it does nothing.
        /// </summary>
        private void OnNewQRSEvent(QRSInfo qrsInfo)
        {
            if (NewQRSEvent != null)
                NewQRSEvent(this, qrsInfo);
        }

        public int SampleIndex { get; private set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double a;
        private double SamplingRate { set { a = value; } }
        public double AmpFactor { get; private set; }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double c;
        private double TimeFactor { set { c = value; } }

        /// <summary>
        /// The internal rate is fixed here as 200 times timeFactor; for example, 1.5 gives 300
        /// samples per second. Start later builds resamplers that target this rate.
        /// </summary>
        public QRSDetector(double ampFactor = 1.0, double timeFactor = 1.0)
        {
            AmpFactor = ampFactor;
            TimeFactor = timeFactor;
            optimalSamplingRate = 200.0 * timeFactor;
            SampleIndex = 0;
            SamplingRate = 1.0;
        }

        /// <summary>
        /// Must run before Analyse. Calling it again builds a fresh detector and new resamplers, so
        /// all earlier detection state is discarded. Each per-channel output buffer starts at 1000
        /// floats and is handed to its resampler by ref.
        /// </summary>
        public void Start(int dimension, double samplingRate)
        {
            this.dimension = dimension;
            resamplers = new MelraVex.MathLib.Resampling.OnLineStepwiseSignalResampler[dimension];
            for (int i = 0; i < dimension; i++)
                resamplers[i] = new MelraVex.MathLib.Resampling.OnLineStepwiseSignalResampler(samplingRate, optimalSamplingRate);
            detector_200Hz = new QRSDetector_MC_200Hz(dimension, OnNewQRSEvent, 0, AmpFactor, optimalSamplingRate);
            data_200Hz = new float[dimension][];
            for (int i = 0; i < dimension; i++)
                data_200Hz[i] = new float[1000];
            SampleIndex = 0;
            SamplingRate = samplingRate;
        }

        /// <summary>
        /// data must hold at least dimension arrays with dataCount samples each, at the rate given
        /// to Start. Every channel writes to the same resampledDataCount variable, and the value
        /// left after the last channel is the count analysed. SampleIndex advances by the input
        /// count, not the resampled count.
        /// </summary>
        public List<QRSInfo> Analyse(float[][] data, int dataCount, int rWaveChannelIndex = -1)
        {
            int resampledDataCount = 0;
            for (int i = 0; i < dimension; i++)
                resamplers[i].Resample(data[i], dataCount, ref data_200Hz[i], ref resampledDataCount);
            SampleIndex += dataCount;
            return detector_200Hz.Analyse(data_200Hz, 0, resampledDataCount, rWaveChannelIndex);
        }
    }
}
