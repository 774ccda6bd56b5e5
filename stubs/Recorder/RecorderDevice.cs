// Stand-in for the two Bluetooth ECG recorders: what both have in common, a link and a 250 Hz clock.
using System;
using System.Diagnostics;
using System.Threading;

namespace RecorderStandIn
{
    /// <summary>
    /// One connection of a recorder. A background thread asks the recorder for its due samples
    /// every 20 ms, so the stream keeps real time at 250 Hz.
    /// </summary>
    internal abstract class RecorderDevice
    {
        public const int SamplingRate = 250;

        protected RecorderLink Link;
        protected readonly RecorderSettings Settings;

        protected RecorderDevice(RecorderSettings settings)
        {
            Settings = settings;
        }

        public void Start(RecorderLink link)
        {
            Link = link;
            link.Received += OnReceived;
            Thread thread = new Thread(Run) { IsBackground = true, Name = GetType().Name };
            thread.Start();
        }

        private void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            long done = 0;
            while (!Link.IsClosed)
            {
                long due = clock.ElapsedMilliseconds * SamplingRate / 1000;
                if (due > done)
                {
                    lock (this)
                    {
                        Tick((int)(due - done), clock.ElapsedMilliseconds);
                    }
                    done = due;
                }
                Thread.Sleep(20);
            }
        }

        private void OnReceived(byte[] data)
        {
            lock (this)
            {
                OnBytes(data);
            }
        }

        /// <summary>
        /// Bytes the app wrote.
        /// </summary>
        protected abstract void OnBytes(byte[] data);

        /// <summary>
        /// count samples are due; ms is the time since the link opened.
        /// </summary>
        protected abstract void Tick(int count, long ms);
    }
}
