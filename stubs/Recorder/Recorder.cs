// Stand-in for the two Bluetooth ECG recorders (HardShell CR2 and PolySpectrum 8EX): they are paired
// with the host's Bluetooth stand-in, answer the app's commands and stream samples from a file.
using System;
using System.IO;
using Android.App;

namespace RecorderStandIn
{
    /// <summary>
    /// Pairs both recorders with the host. Settings come from the environment:
    /// ECG_RECORDER_INPUT      CSV file, one row per sample at 250 Hz, one column per channel
    ///                         (CR2: CH1, CH2 in mV, then accelerometer X, Y, Z in g; 8EX: I, II,
    ///                         V1..V6 in mV). Missing columns are 0, and it loops. Without the file
    ///                         every channel is 0.
    /// ECG_RECORDER_BATTERY    battery charge in percent, default 80.
    /// ECG_RECORDER_IMPEDANCE  electrode impedance in kOhm, default 5.
    /// ECG_RECORDER_ELECTRODES_OFF  comma-separated electrodes that are off, default none
    ///                         (CR2: R, W, Br, B, G; 8EX: L, F, C1..C6).
    /// </summary>
    public static class Recorder
    {
        public const string HardShellName = "CR2 SN00012345";
        public const string HardShellAddress = "00:80:25:00:00:01";
        public const string PolySpectrumName = "PS8EX SN00067890";
        public const string PolySpectrumAddress = "00:80:25:00:00:02";

        public static void RegisterWithHost()
        {
            // The settings are read at each connection, so a change of the environment reaches the next one.
            Host.AddBluetoothDevice(HardShellName, HardShellAddress, () => Connect(new HardShellDevice(RecorderSettings.FromEnvironment(), "00012345")));
            Host.AddBluetoothDevice(PolySpectrumName, PolySpectrumAddress, () => Connect(new PolySpectrumDevice(RecorderSettings.FromEnvironment())));
        }

        private static Stream Connect(RecorderDevice device)
        {
            RecorderLink link = new RecorderLink();
            device.Start(link);
            return link;
        }
    }
}
