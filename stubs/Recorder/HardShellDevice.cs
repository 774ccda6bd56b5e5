// Stand-in for the two Bluetooth ECG recorders: the HardShell CR2, speaking the SLIP command protocol
// that the app's HardShell class documents.
using System;
using System.Collections.Generic;
using System.Text;

namespace RecorderStandIn
{
    /// <summary>
    /// Answers ReadDeviceInformation, ReadDeviceStatus, ImpedanceMode, MonitoringMode, FlashRead
    /// (the impedance calibration at offset 0), PowerOff and Vibration. In monitoring mode it sends
    /// a MonitoringData frame per 10 samples; in impedance mode an ImpedanceData frame every 250 ms.
    /// </summary>
    internal sealed class HardShellDevice : RecorderDevice
    {
        private const byte ReadDeviceInformation = 0;
        private const byte ReadDeviceStatus = 1;
        private const byte ImpedanceMode = 3;
        private const byte MonitoringMode = 4;
        private const byte FlashRead = 7;
        private const byte PowerOff = 10;
        private const byte Vibration = 15;
        private const byte ImpedanceData = 253;
        private const byte MonitoringData = 255;

        private const byte Ok = 0;
        private const byte WrongCommandCode = 1;
        private const byte WrongCommandDataSize = 2;
        private const byte WrongCommandData = 3;

        private const int SamplesPerFrame = 10;
        private const int ImpedancePeriodMs = 250;
        private const short CalibrationZero = 100;
        private const short Calibration100k = 1100;

        private enum Mode { Idle, Monitoring, Impedance }

        private readonly string serial;
        private readonly Slip slip = new Slip();
        private readonly SampleSource source;
        private readonly List<double[]> frameSamples = new List<double[]>();
        private Mode mode = Mode.Idle;
        private ushort packetNumber;
        private long lastImpedanceMs;

        public HardShellDevice(RecorderSettings settings, string serial) : base(settings)
        {
            this.serial = serial;
            source = new SampleSource(settings.InputFile, 5);
        }

        protected override void OnBytes(byte[] data)
        {
            foreach (byte[] packet in slip.Feed(data))
            {
                Handle(packet);
            }
        }

        private void Handle(byte[] packet)
        {
            byte command = packet[0];
            int size = packet.Length - 1;
            switch (command)
            {
                case ReadDeviceInformation:
                    {
                        List<byte> answer = new List<byte> { command, Ok, 2, 0 };
                        answer.AddRange(Encoding.ASCII.GetBytes(serial.PadRight(8).Substring(0, 8)));
                        answer.AddRange(new byte[] { 1, 0, 2, 3, 1, 0 });
                        Answer(answer);
                        break;
                    }
                case ReadDeviceStatus:
                    Answer(new List<byte> { command, Ok, (byte)Settings.Battery });
                    break;
                case ImpedanceMode:
                    if (size != 1)
                    {
                        Answer(new List<byte> { command, WrongCommandDataSize });
                        break;
                    }
                    mode = packet[1] != 0 ? Mode.Impedance : Mode.Idle;
                    Answer(new List<byte> { command, Ok });
                    break;
                case MonitoringMode:
                    if (size != 1)
                    {
                        Answer(new List<byte> { command, WrongCommandDataSize });
                        break;
                    }
                    // Only 1 (250 Hz) is streamed by this stand-in.
                    if (packet[1] > 1)
                    {
                        Answer(new List<byte> { command, WrongCommandData });
                        break;
                    }
                    mode = packet[1] == 1 ? Mode.Monitoring : Mode.Idle;
                    frameSamples.Clear();
                    Answer(new List<byte> { command, Ok });
                    break;
                case FlashRead:
                    {
                        if (size != 4)
                        {
                            Answer(new List<byte> { command, WrongCommandDataSize });
                            break;
                        }
                        ushort offset = BitConverter.ToUInt16(packet, 1);
                        ushort length = BitConverter.ToUInt16(packet, 3);
                        byte[] flash = CalibrationRecord();
                        if (offset + length > flash.Length)
                        {
                            Answer(new List<byte> { command, WrongCommandData });
                            break;
                        }
                        List<byte> answer = new List<byte> { command, Ok };
                        answer.AddRange(BitConverter.GetBytes(offset));
                        answer.AddRange(BitConverter.GetBytes(length));
                        for (int i = 0; i < length; i++)
                            answer.Add(flash[offset + i]);
                        Answer(answer);
                        break;
                    }
                case PowerOff:
                    Answer(new List<byte> { command, Ok });
                    mode = Mode.Idle;
                    Link.Dispose();
                    break;
                case Vibration:
                    Answer(new List<byte> { command, size == 2 ? Ok : WrongCommandDataSize });
                    break;
                default:
                    Answer(new List<byte> { command, WrongCommandCode });
                    break;
            }
        }

        protected override void Tick(int count, long ms)
        {
            if (mode == Mode.Monitoring)
            {
                for (int i = 0; i < count; i++)
                {
                    frameSamples.Add(source.Next());
                    if (frameSamples.Count == SamplesPerFrame)
                    {
                        SendMonitoringFrame();
                        frameSamples.Clear();
                    }
                }
            }
            else if (mode == Mode.Impedance && ms - lastImpedanceMs >= ImpedancePeriodMs)
            {
                lastImpedanceMs = ms;
                SendImpedanceFrame();
            }
        }

        /// <summary>
        /// [255][packet number][HSBreaks], then per sample CH1, CH2 in microvolts and X, Y, Z in
        /// milli-g, all 16-bit.
        /// </summary>
        private void SendMonitoringFrame()
        {
            ushort breaks = 0;
            if (Settings.IsOff("R")) breaks |= 0x1;
            if (Settings.IsOff("W")) breaks |= 0x2;
            if (Settings.IsOff("Br")) breaks |= 0x4;
            if (Settings.IsOff("B")) breaks |= 0x8;

            List<byte> frame = new List<byte> { MonitoringData };
            frame.AddRange(BitConverter.GetBytes(packetNumber++));
            frame.AddRange(BitConverter.GetBytes(breaks));
            foreach (double[] row in frameSamples)
            {
                for (int c = 0; c < 5; c++)
                {
                    frame.AddRange(BitConverter.GetBytes(ToShort(row[c] * 1000)));
                }
            }
            Answer(frame);
        }

        /// <summary>
        /// Magnitudes (sine part only) that the app's calibration maps back to kOhm: raw = zero +
        /// kOhm * (100k - zero) / 100. Each common reading is chosen so that the app's common
        /// value (2 * Com - D) equals the G impedance. An electrode that is off reads 100 kOhm.
        /// </summary>
        private void SendImpedanceFrame()
        {
            double r = KOhm("R"), w = KOhm("W"), br = KOhm("Br"), b = KOhm("B"), g = KOhm("G");
            double[] values = { r, w, br, b, (g + r) / 2, (g + w) / 2, (g + br) / 2, (g + b) / 2 };

            List<byte> frame = new List<byte> { ImpedanceData };
            foreach (double v in values)
            {
                frame.AddRange(BitConverter.GetBytes(ToShort(CalibrationZero + v * (Calibration100k - CalibrationZero) / 100)));
                frame.AddRange(BitConverter.GetBytes((short)0));
            }
            Answer(frame);
        }

        private double KOhm(string electrode)
        {
            return Settings.IsOff(electrode) ? 100 : Settings.ImpedanceKOhm;
        }

        /// <summary>
        /// HSImpedanceCalibrationData: version, 8 zero coefficients, 8 coefficients at 100 kOhm,
        /// checksum (sum of the bytes before it).
        /// </summary>
        private static byte[] CalibrationRecord()
        {
            List<byte> record = new List<byte> { 1 };
            for (int i = 0; i < 8; i++)
                record.AddRange(BitConverter.GetBytes(CalibrationZero));
            for (int i = 0; i < 8; i++)
                record.AddRange(BitConverter.GetBytes(Calibration100k));
            ushort sum = 0;
            foreach (byte x in record)
                sum += x;
            record.AddRange(BitConverter.GetBytes(sum));
            return record.ToArray();
        }

        private void Answer(List<byte> payload)
        {
            Link.Send(Slip.Encode(payload));
        }

        private static short ToShort(double value)
        {
            return (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(value)));
        }
    }
}
