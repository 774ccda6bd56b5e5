using MelraVex.Common;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace ECGSmartTrainer
{
    /// <summary>
    /// HardShell "CR2" recorder: two bipolar ECG channels and a three-axis accelerometer.
    ///
    /// Protocol. Every frame in both directions is one RFC1055 (SLIP) packet. Byte 0 of a packet is
    /// a <see cref="HardShellCommand"/> code. Multi-byte numbers are little-endian.
    /// Commands sent by the app (code, then parameters):
    ///   ReadDeviceInformation [0]            answer [0][HSDeviceInformation]; sub-block 0 is the CPU
    ///                                        block with the firmware version.
    ///   ReadDeviceStatus      [1]            answer [1][Result][battery charge, percent].
    ///   ImpedanceMode         [3][on]        on = 1 starts impedance frames, 0 stops them.
    ///   MonitoringMode        [4][mode]      mode = 1 + HardShellFrequencyMode starts monitoring
    ///                                        frames at that rate, 0 stops them.
    ///   FlashRead             [7][offset u16][size u16]
    ///                                        answer [7][HSFlashReadParamsAnswerHeader][size bytes].
    ///                                        The impedance calibration (HSImpedanceCalibrationData)
    ///                                        is kept at flash offset 0.
    ///   PowerOff              [10]           answer [10][Result].
    ///   Vibration             [15][intensity][duration]
    ///                                        intensity 1 low, 2 high; duration in 100 ms steps.
    /// Other answers are [code][Result]. Starting one streaming mode stops the other.
    /// Frames sent by the device on its own:
    ///   ImpedanceData  [253][HSImpedanceData]
    ///   Error          [254][error code]
    ///   MonitoringData [255][packet number u16][HSBreaks u16] then samples; each sample is
    ///                  CH1, CH2 (i16, microvolts), accelerometer X, Y, Z (i16, milli-g).
    /// Output channels: CH1 ("CM5", subtype V5) and CH2 ("CM1", subtype V1), then AccelX, AccelY,
    /// AccelZ. ECG subtypes lie in the ECG range, so the base class also applies its Wilson-terminal
    /// rule to them: R off blanks both channels. In the 6-lead mode CH1 is taken
    /// as lead I and CH2 as lead II; III, aVR, aVL and aVF are derived and the six leads come before
    /// the accelerometer axes. ECG is given in mV and acceleration in g.
    /// Electrodes (cable colours): R red CH1+, W white CH1-, Br brown CH2+, B black CH2-, G green
    /// common; the HSBreaks bits map to R, W, Br and B.
    /// </summary>
    public class HardShell : ECGDevice, IPowerOffDevice, IVibrationDevice
    {
        private const string TAG = "HardShell";
        private const ushort CALIBRATION_FLASH_OFFSET = 0;
        private const int BATTERY_POLL_MS = 5000;
        private const int SAMPLE_SIZE = 10;
        private const float ECG_SCALE = 1000f;
        private const float ACCEL_SCALE = 1000f;

        private readonly bool is6Leads;
        private readonly HardShellFrequencyMode frequencyMode = HardShellFrequencyMode.F250;
        private HardShellImpedanceCalculator impedanceCalculator;
        private string fwVersion = "";
        private int? lastPacketNumber;
        private Timer batteryTimer;

        public HardShell(string address, bool is6Leads) : base(address)
        {
            this.is6Leads = is6Leads;
            MonitoringMode = ECGDeviceMonitoringMode.ECG;
            Reconnected += HardShell_Reconnected;
        }

        /// <summary>
        /// A new link starts with the device idle and its packet count at zero, so streaming is
        /// asked for again and the count is not compared with the old link's.
        /// </summary>
        private void HardShell_Reconnected(double duration_seconds)
        {
            if (!Transmitting)
                return;
            lastPacketNumber = null;
            SendStartCommand();
        }

        /// <summary>
        /// Part of every name of this recorder: the Bluetooth name ("CR2 SN...") and the display
        /// text ("HardShell CR2") both contain it.
        /// </summary>
        public static string GetName()
        {
            return "CR2";
        }

        public override float SamplingFrequency
        {
            get { return SamplingFrequencies[(int)frequencyMode]; }
        }

        public override List<float> SamplingFrequencies
        {
            get { return new List<float> { 250, 500, 1000 }; }
        }

        /// <summary>
        /// The step analyzer reads the accelerometer from channel 2 on, which holds only in the
        /// two-lead layout.
        /// </summary>
        public override bool CanCountSteps
        {
            get { return !is6Leads; }
        }

        public override int GetChannelsCount()
        {
            return GetECGChannelsCount() + 3;
        }

        public override int GetECGChannelsCount()
        {
            return is6Leads ? 6 : 2;
        }

        public override DeviceChannelState GetChannelState(int index)
        {
            CurveSubType[] ecg = is6Leads
                ? new CurveSubType[] { CurveSubType.I, CurveSubType.II, CurveSubType.III, CurveSubType.aVR, CurveSubType.aVL, CurveSubType.aVF }
                : new CurveSubType[] { CurveSubType.V5, CurveSubType.V1 };
            if (index < ecg.Length)
                return new DeviceChannelState(ecg[index]);
            return new DeviceChannelState(CurveSubType.AccelX + (index - ecg.Length));
        }

        /// <summary>
        /// Asks the device for its information block. The version comes later through
        /// DeviceFwDataRead; until then the last known one (or "") is returned.
        /// </summary>
        public override string GetDeviceVersion()
        {
            SendCommand(HardShellCommand.ReadDeviceInformation);
            return fwVersion;
        }

        protected override void SetMonitoringModes()
        {
            monitoringModes = new ECGDeviceMonitoringMode[] { ECGDeviceMonitoringMode.ECG, ECGDeviceMonitoringMode.Impedance };
        }

        protected override void SetElectrodes()
        {
            electrodes = new ECGElectrode[] { ECGElectrode.R, ECGElectrode.W, ECGElectrode.Br, ECGElectrode.B, ECGElectrode.G };
            breakableElectrodes = new ECGElectrode[] { ECGElectrode.R, ECGElectrode.W, ECGElectrode.Br, ECGElectrode.B };
        }

        protected override void Init()
        {
            base.Init();
            VectorSize = 4096;
            lastPacketNumber = null;
        }

        public override bool BeginTransmit()
        {
            if (!base.BeginTransmit())
                return false;
            if (impedanceCalculator == null)
                SendCommand(HardShellCommand.FlashRead, (byte)CALIBRATION_FLASH_OFFSET, (byte)(CALIBRATION_FLASH_OFFSET >> 8), (byte)Marshal.SizeOf<HSImpedanceCalibrationData>(), 0);
            SendStartCommand();
            batteryTimer = new Timer(state => SendCommand(HardShellCommand.ReadDeviceStatus), null, 0, BATTERY_POLL_MS);
            return true;
        }

        public override void StopTransmit()
        {
            if (Transmitting)
            {
                batteryTimer?.Dispose();
                batteryTimer = null;
                if (MonitoringMode == ECGDeviceMonitoringMode.Impedance)
                    SendCommand(HardShellCommand.ImpedanceMode, 0);
                else
                    SendCommand(HardShellCommand.MonitoringMode, 0);
            }
            base.StopTransmit();
        }

        private void SendStartCommand()
        {
            if (MonitoringMode == ECGDeviceMonitoringMode.Impedance)
                SendCommand(HardShellCommand.ImpedanceMode, 1);
            else
                SendCommand(HardShellCommand.MonitoringMode, (byte)(1 + (int)frequencyMode));
        }

        public void PowerOff()
        {
            SendCommand(HardShellCommand.PowerOff);
        }

        public void VibrationAlertLow()
        {
            SendCommand(HardShellCommand.Vibration, 1, 3);
        }

        public void VibrationAlertHigh()
        {
            SendCommand(HardShellCommand.Vibration, 2, 10);
        }

        private void SendCommand(HardShellCommand command, params byte[] parameters)
        {
            if (!Active)
                return;
            byte[] packet = new byte[1 + parameters.Length];
            packet[0] = (byte)command;
            Array.Copy(parameters, 0, packet, 1, parameters.Length);
            bluetoothWrapper.Write(RFC1055.Encode(packet));
        }

        /// <summary>
        /// Bytes are gathered in Vector until a whole SLIP packet is there; each packet is handled
        /// and the rest is moved to the front.
        /// </summary>
        protected override void DataReceived(byte[] data)
        {
            lock (this)
            {
                if (Vector == null)
                    return;
                AppendToVector(data);

                int start = 0;
                while (start < VPosition)
                {
                    byte[] rest = new byte[VPosition - start];
                    Array.Copy(Vector, start, rest, 0, rest.Length);
                    byte[] packet = RFC1055.Decode(rest, rest.Length, out int processed);
                    start += processed;
                    if (packet == null)
                        break;
                    if (packet.Length > 0)
                        HandlePacket(packet);
                    if (Vector == null)
                        return;
                }
                Array.Copy(Vector, start, Vector, 0, VPosition - start);
                VPosition -= start;
            }
        }

        private void HandlePacket(byte[] packet)
        {
            switch ((HardShellCommand)packet[0])
            {
                case HardShellCommand.MonitoringData:
                    HandleMonitoringData(packet);
                    break;
                case HardShellCommand.ImpedanceData:
                    HandleImpedanceData(packet);
                    break;
                case HardShellCommand.ReadDeviceInformation:
                    HandleDeviceInformation(packet);
                    break;
                case HardShellCommand.ReadDeviceStatus:
                    if (packet.Length >= 3 && packet[1] == (byte)HardShellCommandResult.OK)
                        BatteryCharge = packet[2];
                    break;
                case HardShellCommand.FlashRead:
                    HandleFlashRead(packet);
                    break;
                case HardShellCommand.Error:
                    Android.Util.Log.Error(TAG, "device error " + (packet.Length > 1 ? packet[1] : 0));
                    break;
                default:
                    if (packet.Length > 1 && packet[1] != (byte)HardShellCommandResult.OK)
                        Android.Util.Log.Error(TAG, $"command {packet[0]} answered {(HardShellCommandResult)packet[1]}");
                    break;
            }
        }

        private void HandleMonitoringData(byte[] packet)
        {
            if (MonitoringMode == ECGDeviceMonitoringMode.Impedance || packet.Length < 5)
                return;
            int packetNumber = BitConverter.ToUInt16(packet, 1);
            HSBreaks breaks = (HSBreaks)BitConverter.ToUInt16(packet, 3);
            int count = (packet.Length - 5) / SAMPLE_SIZE;

            SetBreake(ECGElectrode.R, breaks.HasFlag(HSBreaks.CH1Pos));
            SetBreake(ECGElectrode.W, breaks.HasFlag(HSBreaks.CH1Neg));
            SetBreake(ECGElectrode.Br, breaks.HasFlag(HSBreaks.CH2Pos));
            SetBreake(ECGElectrode.B, breaks.HasFlag(HSBreaks.CH2Neg));

            // A jump in the packet number gives the samples lost in between.
            uint lostSamples = 0;
            uint lastBefore = 0;
            if (lastPacketNumber != null)
            {
                int lostPackets = ((packetNumber - lastPacketNumber.Value) & 0xFFFF) - 1;
                if (lostPackets > 0)
                {
                    lostSamples = (uint)(lostPackets * count);
                    lastBefore = (uint)lastPacketNumber.Value;
                }
            }
            lastPacketNumber = packetNumber;
            if (count == 0)
                return;

            int ecgCount = GetECGChannelsCount();
            float[][] buffer = new float[GetChannelsCount()][];
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = new float[count];

            for (int s = 0; s < count; s++)
            {
                int offset = 5 + s * SAMPLE_SIZE;
                float ch1 = BitConverter.ToInt16(packet, offset) / ECG_SCALE;
                float ch2 = BitConverter.ToInt16(packet, offset + 2) / ECG_SCALE;
                if (is6Leads)
                {
                    buffer[0][s] = ch1;
                    buffer[1][s] = ch2;
                    buffer[2][s] = ch2 - ch1;
                    buffer[3][s] = -(ch1 + ch2) / 2;
                    buffer[4][s] = ch1 - ch2 / 2;
                    buffer[5][s] = ch2 - ch1 / 2;
                }
                else
                {
                    buffer[0][s] = ch1;
                    buffer[1][s] = ch2;
                }
                buffer[ecgCount][s] = BitConverter.ToInt16(packet, offset + 4) / ACCEL_SCALE;
                buffer[ecgCount + 1][s] = BitConverter.ToInt16(packet, offset + 6) / ACCEL_SCALE;
                buffer[ecgCount + 2][s] = BitConverter.ToInt16(packet, offset + 8) / ACCEL_SCALE;
            }

            OutBuffer = buffer;
            DoFiltering();
            DataParsed(OutBuffer, lostSamples, lastBefore, lostSamples > 0 ? (uint)packetNumber : 0);
        }

        /// <summary>
        /// Lead blanking by the HSBreaks electrodes: a channel is zeroed when one of its two
        /// electrodes is off.
        /// </summary>
        protected override void ZeroSpecificLeads(CurveSubType curveSubType, int leadNumber)
        {
            bool ch1Off = IsBreaked(ECGElectrode.R) || IsBreaked(ECGElectrode.W);
            bool ch2Off = IsBreaked(ECGElectrode.Br) || IsBreaked(ECGElectrode.B);
            switch (curveSubType)
            {
                case CurveSubType.V5:
                case CurveSubType.I:
                    if (ch1Off)
                        ZeroLead(leadNumber);
                    break;
                case CurveSubType.V1:
                case CurveSubType.II:
                    if (ch2Off)
                        ZeroLead(leadNumber);
                    break;
                case CurveSubType.III:
                case CurveSubType.aVR:
                case CurveSubType.aVL:
                case CurveSubType.aVF:
                    if (ch1Off || ch2Off)
                        ZeroLead(leadNumber);
                    break;
            }
        }

        private void HandleImpedanceData(byte[] packet)
        {
            if (impedanceCalculator == null || packet.Length < 1 + Marshal.SizeOf<HSImpedanceData>())
                return;
            HSImpedanceData data = ReadStruct<HSImpedanceData>(packet, 1);
            impedanceData = new ImpedanceDataArgs(impedanceCalculator.Calculate(data));
            OnImpedanceData(impedanceData);
        }

        private void HandleFlashRead(byte[] packet)
        {
            int headerSize = Marshal.SizeOf<HSFlashReadParamsAnswerHeader>();
            if (packet.Length < 1 + headerSize)
                return;
            HSFlashReadParamsAnswerHeader header = ReadStruct<HSFlashReadParamsAnswerHeader>(packet, 1);
            if (header.Result != HardShellCommandResult.OK || header.Offset != CALIBRATION_FLASH_OFFSET
                || header.Size < Marshal.SizeOf<HSImpedanceCalibrationData>() || packet.Length < 1 + headerSize + header.Size)
                return;
            HSImpedanceCalibrationData calibration = ReadStruct<HSImpedanceCalibrationData>(packet, 1 + headerSize);
            impedanceCalculator = new HardShellImpedanceCalculator(calibration);
        }

        /// <summary>
        /// HSDeviceInformation overlays a string-bearing block on plain fields, which the runtime
        /// cannot load as one managed struct, so its head is read byte by byte and the CPU block
        /// at offset 3 is marshalled on its own.
        /// </summary>
        private void HandleDeviceInformation(byte[] packet)
        {
            const int blockOffset = 1 + 3;
            if (packet.Length < blockOffset + Marshal.SizeOf<HSCpuInformation>())
                return;
            HardShellCommandResult result = (HardShellCommandResult)packet[1];
            byte subBlock = packet[3];
            if (result != HardShellCommandResult.OK || subBlock != 0)
                return;
            HSCpuInformation cpu = ReadStruct<HSCpuInformation>(packet, blockOffset);
            fwVersion = $"{cpu.FWVersionMajor}.{cpu.FWVersionMinor}";
            OnFwVersionRead(fwVersion);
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
