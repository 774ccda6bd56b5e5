using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using MelraVex.Common;

namespace ECGSmartTrainer
{
    /// <summary>
    /// A recorder that replays an EDF file. The whole file is read at construction, so the file
    /// may be deleted afterwards. While transmitting, a timer hands out the samples due by the
    /// time elapsed since BeginTransmit, as a recorder streams them in real time, and
    /// EmulationFinished fires once the file is used up.
    /// </summary>
    public class ECGEmulator : ECGDevice
    {
        private const int TICK_MS = 100;

        public delegate void EmulationFinishedHandler();
        public event EmulationFinishedHandler EmulationFinished;

        public EDFObject EDFObject { get; }

        private readonly float[][] rawData;
        private readonly List<Curve> curves;
        private Timer timer;
        private Stopwatch stopwatch;
        private int position;
        private readonly object locker = new object();

        /// <summary>
        /// There is no Bluetooth link, so the base class gets no address.
        /// </summary>
        public ECGEmulator(string filePath) : base(null)
        {
            EDFObject = new EDFObject(filePath);
            rawData = EDFObject.GetRawData();
            curves = EDFObject.GetBlankCurves();
        }

        public override float SamplingFrequency
        {
            get { return EDFObject.SamplingRate; }
        }

        public override List<float> SamplingFrequencies
        {
            get { return new List<float> { EDFObject.SamplingRate }; }
        }

        public override bool CanCountSteps
        {
            get { return curves.Any(c => c.Type == CurveType.HorizontalAccel); }
        }

        /// <summary>
        /// Samples come from the file, never as bytes.
        /// </summary>
        protected override void DataReceived(byte[] data)
        {
        }

        /// <summary>
        /// A replayed file has no electrodes to watch.
        /// </summary>
        protected override void SetElectrodes()
        {
        }

        /// <summary>
        /// Only the Normal mode, which every device supports.
        /// </summary>
        protected override void SetMonitoringModes()
        {
        }

        public override DeviceChannelState GetChannelState(int index)
        {
            return new DeviceChannelState(curves[index].SubType);
        }

        public override string GetDeviceVersion()
        {
            return "Emulator";
        }

        public override int GetChannelsCount()
        {
            return EDFObject.ChanelsCount;
        }

        public override int GetECGChannelsCount()
        {
            return EDFObject.ECGChanelsCount;
        }

        /// <summary>
        /// Replay starts from the beginning of the file on every BeginTransmit.
        /// </summary>
        public override bool BeginTransmit()
        {
            if (!base.BeginTransmit())
                return false;
            position = 0;
            stopwatch = Stopwatch.StartNew();
            timer = new Timer(TICK_MS);
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
            return true;
        }

        public override void StopTransmit()
        {
            StopTimer();
            base.StopTransmit();
        }

        private void StopTimer()
        {
            if (timer != null)
            {
                timer.Elapsed -= Timer_Elapsed;
                timer.Stop();
                timer.Dispose();
                timer = null;
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            float[][] block;
            bool finished;
            lock (locker)
            {
                if (timer == null)
                    return;
                int total = rawData.Length > 0 ? rawData[0].Length : 0;
                int due = (int)Math.Min(total, stopwatch.Elapsed.TotalSeconds * SamplingFrequency);
                int count = due - position;
                block = null;
                if (count > 0)
                {
                    block = new float[rawData.Length][];
                    for (int i = 0; i < rawData.Length; i++)
                    {
                        block[i] = new float[count];
                        Array.Copy(rawData[i], position, block[i], 0, count);
                    }
                    position = due;
                }
                finished = position >= total;
                if (finished)
                    StopTimer();
            }

            if (block != null)
                DataParsed(block, 0, 0, 0);
            if (finished)
                EmulationFinished?.Invoke();
        }
    }
}
