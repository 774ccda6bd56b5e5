// Stand-in for the two Bluetooth ECG recorders: the settings read from the environment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RecorderStandIn
{
    internal sealed class RecorderSettings
    {
        public string InputFile;
        public int Battery = 80;
        public double ImpedanceKOhm = 5;
        public HashSet<string> ElectrodesOff = new HashSet<string>();

        public static RecorderSettings FromEnvironment()
        {
            RecorderSettings s = new RecorderSettings();
            s.InputFile = Environment.GetEnvironmentVariable("ECG_RECORDER_INPUT");
            string battery = Environment.GetEnvironmentVariable("ECG_RECORDER_BATTERY");
            if (!string.IsNullOrEmpty(battery))
                s.Battery = int.Parse(battery, CultureInfo.InvariantCulture);
            string impedance = Environment.GetEnvironmentVariable("ECG_RECORDER_IMPEDANCE");
            if (!string.IsNullOrEmpty(impedance))
                s.ImpedanceKOhm = double.Parse(impedance, CultureInfo.InvariantCulture);
            string off = Environment.GetEnvironmentVariable("ECG_RECORDER_ELECTRODES_OFF");
            if (!string.IsNullOrEmpty(off))
                s.ElectrodesOff = new HashSet<string>(off.Split(',').Select(e => e.Trim()).Where(e => e.Length > 0));
            return s;
        }

        public bool IsOff(string electrode)
        {
            return ElectrodesOff.Contains(electrode);
        }
    }
}
