using MelraVex.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ECGSmartTrainer
{
    /// <summary>
    /// PolySpectrum 8EX recorder: eight measured ECG inputs (I, II, V1-V6) at 250 Hz, from which
    /// the twelve standard leads are given out.
    ///
    /// Protocol. The device streams as soon as the link is open and takes no commands. The stream
    /// is a run of frames, each starting with its token (the EX*Frame structs); one absolute or
    /// incremental frame is one sample of all eight inputs, in the order I, II, V1..V6.
    ///   0xA5 EXAbsFrame        BRLow: electrode-off flags, bit i for input i, whose active
    ///                          electrode is L, F, C1..C6 (R and N have no flag and count as on);
    ///                          FrMissed: frames the device dropped before this one;
    ///                          ChData: 8 x signed 24-bit little-endian, microvolts.
    ///   0xA6 EXIncFrame        ChDeltas: 8 x signed 16-bit little-endian, microvolts added to the
    ///                          previous sample.
    ///   0xA4 EXBattFrame       BattStr: battery charge in percent as ASCII digits, e.g. "087%".
    ///   0xA3 EXTempFrame       TempStr: temperature text, not used.
    ///   0xA7 EXLostFramesFrame count of lost frames, LostCount0 low byte.
    /// Output: I, II, III, aVR, aVL, aVF, V1-V6 in mV, in blocks of 25 samples. Without an
    /// impedance measurement, the electrode-off flags are reported as impedance: 0 when on, -1
    /// when off.
    /// </summary>
    public class PolySpectrum8EX : ECGDevice
    {
        private const string TAG = "PolySpectrum8EX";
        private const byte TOKEN_TEMP = 0xA3;
        private const byte TOKEN_BATT = 0xA4;
        private const byte TOKEN_ABS = 0xA5;
        private const byte TOKEN_INC = 0xA6;
        private const byte TOKEN_LOST = 0xA7;
        private const int INPUTS = 8;
        private const int SAMPLES_PER_BLOCK = 25;
        private const float ECG_SCALE = 1000f;

        private static readonly ECGElectrode[] flaggedElectrodes = new ECGElectrode[]
        {
            ECGElectrode.L, ECGElectrode.F, ECGElectrode.C1, ECGElectrode.C2,
            ECGElectrode.C3, ECGElectrode.C4, ECGElectrode.C5, ECGElectrode.C6
        };

        private static readonly CurveSubType[] leads = new CurveSubType[]
        {
            CurveSubType.I, CurveSubType.II, CurveSubType.III, CurveSubType.aVR, CurveSubType.aVL, CurveSubType.aVF,
            CurveSubType.V1, CurveSubType.V2, CurveSubType.V3, CurveSubType.V4, CurveSubType.V5, CurveSubType.V6
        };

        private int[] lastSample;
        private List<int[]> block;
        private int? lastBreaks;
        private uint lostSamples;
        private uint sampleCounter;

        public PolySpectrum8EX(string address) : base(address)
        {
            MonitoringMode = ECGDeviceMonitoringMode.ECG;
        }

        /// <summary>
        /// Part of every name of this recorder: the Bluetooth name ("PS8EX SN...") and the display
        /// text ("PolySpectrum 8EX") both contain it.
        /// </summary>
        public static string GetName()
        {
            return "8EX";
        }

        public override float SamplingFrequency
        {
            get { return 250; }
        }

        public override List<float> SamplingFrequencies
        {
            get { return new List<float> { 250 }; }
        }

        public override bool CanCountSteps
        {
            get { return false; }
        }

        public override int GetChannelsCount()
        {
            return leads.Length;
        }

        public override int GetECGChannelsCount()
        {
            return leads.Length;
        }

        public override DeviceChannelState GetChannelState(int index)
        {
            return new DeviceChannelState(leads[index]);
        }

        /// <summary>
        /// The stream carries no version, so there is nothing to report.
        /// </summary>
        public override string GetDeviceVersion()
        {
            return "";
        }

        protected override void SetMonitoringModes()
        {
            monitoringModes = new ECGDeviceMonitoringMode[] { ECGDeviceMonitoringMode.ECG };
        }

        protected override void SetElectrodes()
        {
            electrodes = new ECGElectrode[]
            {
                ECGElectrode.N, ECGElectrode.R, ECGElectrode.L, ECGElectrode.F, ECGElectrode.C1,
                ECGElectrode.C2, ECGElectrode.C3, ECGElectrode.C4, ECGElectrode.C5, ECGElectrode.C6
            };
            breakableElectrodes = flaggedElectrodes;
        }

        protected override void Init()
        {
            base.Init();
            VectorSize = 4096;
            lastSample = null;
            block = new List<int[]>();
            lastBreaks = null;
            lostSamples = 0;
            FillImpedanceData();
        }

        protected override void DataReceived(byte[] data)
        {
            lock (this)
            {
                if (Vector == null)
                    return;
                AppendToVector(data);

                int pos = 0;
                while (pos < VPosition)
                {
                    int size = FrameSize(Vector[pos]);
                    if (size == 0)
                    {
                        // Not a frame start: skip the byte to find the next token.
                        pos++;
                        continue;
                    }
                    if (pos + size > VPosition)
                        break;
                    HandleFrame(pos);
                    if (Vector == null)
                        return;
                    pos += size;
                }
                Array.Copy(Vector, pos, Vector, 0, VPosition - pos);
                VPosition -= pos;
            }
        }

        private static int FrameSize(byte token)
        {
            switch (token)
            {
                case TOKEN_ABS:
                    return Marshal.SizeOf<EXAbsFrame>();
                case TOKEN_INC:
                    return Marshal.SizeOf<EXIncFrame>();
                case TOKEN_BATT:
                    return Marshal.SizeOf<EXBattFrame>();
                case TOKEN_TEMP:
                    return Marshal.SizeOf<EXTempFrame>();
                case TOKEN_LOST:
                    return Marshal.SizeOf<EXLostFramesFrame>();
                default:
                    return 0;
            }
        }

        private void HandleFrame(int pos)
        {
            switch (Vector[pos])
            {
                case TOKEN_ABS:
                    {
                        EXAbsFrame frame = ReadStruct<EXAbsFrame>(Vector, pos);
                        lostSamples += frame.FrMissed;
                        SetBreaks(frame.BRLow);
                        int[] sample = new int[INPUTS];
                        for (int i = 0; i < INPUTS; i++)
                        {
                            int v = frame.ChData[i * 3] | (frame.ChData[i * 3 + 1] << 8) | (frame.ChData[i * 3 + 2] << 16);
                            sample[i] = (v << 8) >> 8;
                        }
                        AddSample(sample);
                        break;
                    }
                case TOKEN_INC:
                    {
                        // Deltas need an absolute sample to start from.
                        if (lastSample == null)
                            break;
                        EXIncFrame frame = ReadStruct<EXIncFrame>(Vector, pos);
                        int[] sample = new int[INPUTS];
                        for (int i = 0; i < INPUTS; i++)
                        {
                            sample[i] = lastSample[i] + BitConverter.ToInt16(frame.ChDeltas, i * 2);
                        }
                        AddSample(sample);
                        break;
                    }
                case TOKEN_BATT:
                    {
                        EXBattFrame frame = ReadStruct<EXBattFrame>(Vector, pos);
                        string digits = "";
                        foreach (char c in frame.BattStr ?? "")
                        {
                            if (char.IsDigit(c))
                                digits += c;
                        }
                        if (int.TryParse(digits, NumberStyles.Integer, CultureInfo.InvariantCulture, out int charge))
                            BatteryCharge = charge;
                        break;
                    }
                case TOKEN_LOST:
                    {
                        EXLostFramesFrame frame = ReadStruct<EXLostFramesFrame>(Vector, pos);
                        lostSamples += (uint)(frame.LostCount0 | (frame.LostCount1 << 8));
                        break;
                    }
            }
        }

        private void SetBreaks(byte breaks)
        {
            for (int i = 0; i < flaggedElectrodes.Length; i++)
            {
                SetBreake(flaggedElectrodes[i], (breaks & (1 << i)) != 0);
            }
            if (lastBreaks == breaks)
                return;
            lastBreaks = breaks;

            foreach (ECGElectrode electrode in electrodes)
            {
                bool off = IsBreaked(electrode);
                impedanceData.Data[electrode] = (off ? -1 : 0, off);
            }
            OnImpedanceData(impedanceData);
        }

        private void AddSample(int[] sample)
        {
            lastSample = sample;
            block.Add(sample);
            if (block.Count < SAMPLES_PER_BLOCK)
                return;

            float[][] buffer = new float[leads.Length][];
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = new float[block.Count];
            for (int s = 0; s < block.Count; s++)
            {
                float lead1 = block[s][0] / ECG_SCALE;
                float lead2 = block[s][1] / ECG_SCALE;
                buffer[0][s] = lead1;
                buffer[1][s] = lead2;
                buffer[2][s] = lead2 - lead1;
                buffer[3][s] = -(lead1 + lead2) / 2;
                buffer[4][s] = lead1 - lead2 / 2;
                buffer[5][s] = lead2 - lead1 / 2;
                for (int v = 0; v < 6; v++)
                    buffer[6 + v][s] = block[s][2 + v] / ECG_SCALE;
            }
            block.Clear();

            uint lost = lostSamples;
            uint lastBefore = sampleCounter;
            lostSamples = 0;
            sampleCounter += lost + (uint)buffer[0].Length;

            OutBuffer = buffer;
            DoFiltering();
            DataParsed(OutBuffer, lost, lost > 0 ? lastBefore : 0, lost > 0 ? lastBefore + lost : 0);
        }

        private static T ReadStruct<T>(byte[] data, int offset)
        {
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject() + offset);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
