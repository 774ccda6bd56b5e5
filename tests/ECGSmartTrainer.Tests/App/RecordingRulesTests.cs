using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using MelraVex.DataMgr.FileClasses;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>
    /// The rules under the recorder jobs: SLIP framing, decoding of the two recorders' streams
    /// by the app's device classes, the HardShell impedance calculation, and the EDF round trip.
    /// </summary>
    [Collection("App")]
    public class RecordingRulesTests
    {
        private const string HardShellAddress = "00:80:25:00:00:01";
        private const string PolySpectrumAddress = "00:80:25:00:00:02";

        public RecordingRulesTests(AppFixture app)
        {
        }

        [Theory]
        [InlineData(new byte[] { 1, 2, 3 })]
        [InlineData(new byte[] { 0xC0, 0x01, 0xDB, 0xDC, 0xDD })]
        [InlineData(new byte[] { 0xDB })]
        public void SlipFramesDecodeToWhatWasEncoded(byte[] payload)
        {
            byte[] frame = RFC1055.Encode(payload);
            Assert.Equal(0xC0, frame[0]);
            Assert.Equal(0xC0, frame[frame.Length - 1]);
            Assert.Equal(payload.Count(b => b == 0xC0 || b == 0xDB), frame.Length - 2 - payload.Length);

            // Two frames in a row, then a frame cut short.
            byte[] stream = frame.Concat(frame).Concat(frame.Take(frame.Length - 1)).ToArray();
            Assert.Equal(payload, RFC1055.Decode(stream, stream.Length, out int first));
            Assert.Equal(frame.Length, first);
            byte[] rest = stream.Skip(first).ToArray();
            Assert.Equal(payload, RFC1055.Decode(rest, rest.Length, out int second));
            byte[] cut = rest.Skip(second).ToArray();
            Assert.Null(RFC1055.Decode(cut, cut.Length, out _));
        }

        /// <summary>
        /// The device classes, connected to the paired recorders, give out the samples of the
        /// recorder's input in mV (with lead III = II - I where it is derived) and its battery
        /// charge.
        /// </summary>
        [Theory]
        [InlineData("CR2", false)]
        [InlineData("CR2", true)]
        [InlineData("PS8EX", false)]
        public void RecorderStreamsDecodeToTheInputSamples(string recorder, bool sixLeads)
        {
            bool cr2 = recorder == "CR2";
            int columns = cr2 ? 5 : 8;
            double[][] rows = Enumerable.Range(0, 1000).Select(i => Enumerable.Range(0, columns)
                .Select(c => cr2 && c >= 2 ? new[] { 0.1, -0.2, 1.0 }[c - 2] : (i - 500) * 0.01 + c * 0.1 - (i % 7) * 0.003).ToArray()).ToArray();
            var parsed = new List<float[][]>();
            ECGDevice device = cr2 ? new HardShell(HardShellAddress, sixLeads) : new PolySpectrum8EX(PolySpectrumAddress);
            device.onDataParsed += (data, lost, before, after) => { lock (parsed) parsed.Add(data.Select(c => (float[])c.Clone()).ToArray()); };
            using (new RecorderInput(rows, battery: "57"))
            {
                Assert.Equal(0, device.ConnectAsync().Result);
                device.BeginTransmit();
                AppFixture.WaitFor(() => { lock (parsed) return parsed.Sum(p => p[0].Length) >= 100 && device.BatteryCharge == 57; });
                device.StopTransmit();
                device.Disconnect();
            }

            float[][] decoded;
            lock (parsed)
                decoded = Enumerable.Range(0, parsed[0].Length).Select(ch => parsed.SelectMany(p => p[ch]).ToArray()).ToArray();
            int ii = cr2 && !sixLeads ? -1 : 1;
            int v1 = cr2 ? (sixLeads ? -1 : 1) : 6;
            int accel = cr2 ? (sixLeads ? 6 : 2) : -1;
            // The first decoded sample tells where in the looped input the stream was taken up.
            int start = rows.Select((r, i) => (r, i)).OrderBy(x => Math.Abs(x.r[0] - decoded[0][0])).First().i;
            for (int s = 0; s < decoded[0].Length; s++)
            {
                double[] row = rows[(start + s) % rows.Length];
                Assert.Equal(row[0], decoded[0][s], 3);
                if (ii >= 0)
                {
                    Assert.Equal(row[1], decoded[ii][s], 3);
                    Assert.Equal(row[1] - row[0], decoded[2][s], 3);
                }
                if (v1 >= 0)
                    Assert.Equal(cr2 ? row[1] : row[2], decoded[v1][s], 3);
                if (accel >= 0)
                    Assert.Equal(row[4], decoded[accel + 2][s], 3);
            }
        }

        /// <summary>
        /// HardShell impedance frames become kOhm per electrode through the recorder's own
        /// calibration; 75 kOhm and more is a broken contact, a broken electrode breaks its pair,
        /// and a common (G) path that is off marks G broken.
        /// </summary>
        [Theory]
        [InlineData("5", "", "R=5 W=5 Br=5 B=5 G=5")]
        [InlineData("20", "W", "R=bad W=bad Br=20 B=20 G=20")]
        [InlineData("10", "G", "R=10 W=10 Br=10 B=10 G=bad")]
        public void HardShellImpedanceIsCalculatedPerElectrode(string kOhm, string off, string expected)
        {
            ImpedanceDataArgs last = null;
            HardShell device = new HardShell(HardShellAddress, false);
            device.MonitoringMode = ECGDeviceMonitoringMode.Impedance;
            device.ImpedanceDataEvent += e => last = e;
            using (new RecorderInput(null, impedance: kOhm, electrodesOff: off))
            {
                Assert.Equal(0, device.ConnectAsync().Result);
                device.BeginTransmit();
                AppFixture.WaitFor(() => last != null);
                device.StopTransmit();
                device.Disconnect();
            }

            string shown = string.Join(" ", new[] { ECGElectrode.R, ECGElectrode.W, ECGElectrode.Br, ECGElectrode.B, ECGElectrode.G }
                .Select(e => e + "=" + (last.Data[e].bad ? "bad" : Math.Round(last.Data[e].Item1).ToString(CultureInfo.InvariantCulture))));
            Assert.Equal(expected, shown);
        }

        [Fact]
        public void EdfRecordingReadsBackItsSamplesAndAnnotations()
        {
            HardShell device = new HardShell(HardShellAddress, false);
            EDFObject edf = new EDFObject(device);
            var ecg = Library.SyntheticEcg.Make(Library.SyntheticEcg.Regular(0.3, 0.75, 3), 250, 3).Select(v => v * 1000).ToArray();
            float[][] data = new float[device.GetChannelsCount()][];
            data[0] = ecg;
            data[1] = ecg.Select(v => -0.5f * v).ToArray();
            data[2] = Enumerable.Repeat(0.02f, ecg.Length).ToArray();
            data[3] = Enumerable.Repeat(-0.5f, ecg.Length).ToArray();
            data[4] = Enumerable.Range(0, ecg.Length).Select(i => 1f + 0.001f * (i % 50)).ToArray();
            edf.Device_onDataParsed(data.Select(c => c.Take(500).ToArray()).ToArray());
            edf.AddCommentPoint(1.5, "chest pain");
            edf.AddBreakPoint(2.0, 0.5);
            edf.Device_onDataParsed(data.Select(c => c.Skip(500).ToArray()).ToArray());
            Assert.Equal(3, edf.LastSampleTime, 6);

            DateTime start = new DateTime(2026, 3, 4, 10, 20, 30);
            string path = edf.Save(17, 5, start, false, false);
            try
            {
                EDFObject read = new EDFObject(path);
                Assert.Equal(250, read.SamplingRate);
                Assert.Equal(data.Length, read.ChanelsCount);
                Assert.Equal(2, read.ECGChanelsCount);
                float[][] back = read.GetRawData();
                for (int c = 0; c < data.Length; c++)
                {
                    Assert.Equal(data[c].Length, back[c].Length);
                    Assert.All(Enumerable.Range(0, data[c].Length), i => Assert.Equal(data[c][i], back[c][i], 0.002));
                }

                EDFFile file = EDFFile.Load(path);
                Assert.Equal(start, file.StartDateTime);
                Assert.Contains("5", file.RecordingId.Split(' '));
                Assert.Contains(file.Annotations, a => a.Text == "chest pain" && Math.Abs(a.Onset - 1.5) < 1e-3);
                Assert.Contains(file.Annotations, a => a.Text == "BREAK" && Math.Abs(a.Onset - 2.0) < 1e-3 && Math.Abs(a.Duration - 0.5) < 1e-3);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    /// <summary>
    /// Sets the recorder stand-ins' input for the connections made while it lives: the samples
    /// (a CSV of the rows, or none), battery, impedance and electrodes that are off.
    /// </summary>
    public sealed class RecorderInput : IDisposable
    {
        private static readonly string[] names = { "ECG_RECORDER_INPUT", "ECG_RECORDER_BATTERY", "ECG_RECORDER_IMPEDANCE", "ECG_RECORDER_ELECTRODES_OFF" };
        private readonly string[] saved;
        private readonly string csv;

        public RecorderInput(double[][] rows, string battery = null, string impedance = null, string electrodesOff = null)
        {
            saved = names.Select(Environment.GetEnvironmentVariable).ToArray();
            if (rows != null)
            {
                csv = Path.Combine(Path.GetTempPath(), "ecg-input-" + Guid.NewGuid().ToString("N") + ".csv");
                File.WriteAllLines(csv, rows.Select(r => string.Join(",", r.Select(v => v.ToString("R", CultureInfo.InvariantCulture)))));
            }
            Environment.SetEnvironmentVariable(names[0], csv);
            Environment.SetEnvironmentVariable(names[1], battery);
            Environment.SetEnvironmentVariable(names[2], impedance);
            Environment.SetEnvironmentVariable(names[3], electrodesOff);
        }

        /// <summary>Rows of a plain ECG at the given heart rate: CH1, CH2 in mV, then X, Y, Z in g (upright, still).</summary>
        public static double[][] Ecg(double heartRate, double seconds = 60)
        {
            float[] ecg = Library.SyntheticEcg.Make(Library.SyntheticEcg.Regular(0.5, 60 / heartRate, seconds), 250, seconds);
            return ecg.Select(v => new double[] { v * 1000, v * 800, 0, 0, 1 }).ToArray();
        }

        public void Dispose()
        {
            for (int i = 0; i < names.Length; i++)
                Environment.SetEnvironmentVariable(names[i], saved[i]);
            if (csv != null)
            {
                // A connection still open may read it; the stand-in reads the file when it connects.
                try { File.Delete(csv); } catch (IOException) { }
            }
        }
    }
}
