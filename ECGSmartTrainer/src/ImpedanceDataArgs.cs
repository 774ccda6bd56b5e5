/*
 * Carries each electrode's impedance value and bad flag, as built by FillImpedanceData and sent
 * with ImpedanceDataEvent.
 */
using System;
using System.Collections.Generic;

namespace ECGSmartTrainer
{
    public class ImpedanceDataArgs : EventArgs
    {
        public Dictionary<ECGElectrode, (double, bool bad)> Data;

        public ImpedanceDataArgs(Dictionary<ECGElectrode, (double, bool)> data)
        {
            this.Data = data;
        }
    }
}
