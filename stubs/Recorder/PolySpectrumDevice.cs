// Stand-in for the two Bluetooth ECG recorders: the PolySpectrum 8EX, streaming the EX frames that
// the app's PolySpectrum8EX class documents.
using System;
using System.Collections.Generic;
using System.Text;

namespace RecorderStandIn
{
    /// <summary>
    /// Streams from the moment the link opens: an absolute frame every 25 samples (or when a step
    /// does not fit a 16-bit delta), incremental frames in between, and a battery frame every 5 s.
    /// It takes no commands.
    /// </summary>
    internal sealed class PolySpectrumDevice : RecorderDevice
    {
        private const byte TokenBatt = 0xA4;
        private const byte TokenAbs = 0xA5;
        private const byte TokenInc = 0xA6;
        private const int Inputs = 8;
        private const int AbsolutePeriod = 25;
        private const int BatteryPeriodMs = 5000;
        private static readonly string[] flaggedElectrodes = { "L", "F", "C1", "C2", "C3", "C4", "C5", "C6" };

        private readonly SampleSource source;
        private int[] last;
        private long sampleIndex;
        private long lastBatteryMs = -BatteryPeriodMs;

        public PolySpectrumDevice(RecorderSettings settings) : base(settings)
        {
            source = new SampleSource(settings.InputFile, Inputs);
        }

        protected override void OnBytes(byte[] data)
        {
        }

        protected override void Tick(int count, long ms)
        {
            List<byte> bytes = new List<byte>();
            if (ms - lastBatteryMs >= BatteryPeriodMs)
            {
                lastBatteryMs = ms;
                bytes.Add(TokenBatt);
                bytes.AddRange(Encoding.ASCII.GetBytes(Math.Min(Settings.Battery, 999).ToString("D3") + "%"));
            }
            for (int i = 0; i < count; i++)
            {
                double[] row = source.Next();
                int[] sample = new int[Inputs];
                for (int c = 0; c < Inputs; c++)
                    sample[c] = (int)Math.Round(row[c] * 1000);
                AddSample(bytes, sample);
            }
            Link.Send(bytes.ToArray());
        }

        private void AddSample(List<byte> bytes, int[] sample)
        {
            bool absolute = last == null || sampleIndex % AbsolutePeriod == 0;
            for (int c = 0; c < Inputs && !absolute; c++)
            {
                int delta = sample[c] - last[c];
                absolute = delta < short.MinValue || delta > short.MaxValue;
            }

            if (absolute)
            {
                byte breaks = 0;
                for (int i = 0; i < flaggedElectrodes.Length; i++)
                {
                    if (Settings.IsOff(flaggedElectrodes[i]))
                        breaks |= (byte)(1 << i);
                }
                bytes.Add(TokenAbs);
                bytes.Add(breaks);
                bytes.Add(0);
                foreach (int v in sample)
                {
                    bytes.Add((byte)v);
                    bytes.Add((byte)(v >> 8));
                    bytes.Add((byte)(v >> 16));
                }
            }
            else
            {
                bytes.Add(TokenInc);
                for (int c = 0; c < Inputs; c++)
                    bytes.AddRange(BitConverter.GetBytes((short)(sample[c] - last[c])));
            }
            last = sample;
            sampleIndex++;
        }
    }
}
