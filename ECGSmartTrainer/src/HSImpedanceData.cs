/*
 * Packed impedance reply of eight sine and cosine measurements, covering the positive and negative
 * inputs of D1, D2, Com1 and Com2, 32 bytes.
 */
using System.Runtime.InteropServices;

namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct HSImpedanceData
{
    public ImpedanceMeasureData D1p;
    public ImpedanceMeasureData D1n;
    public ImpedanceMeasureData D2p;
    public ImpedanceMeasureData D2n;
    public ImpedanceMeasureData Com1p;
    public ImpedanceMeasureData Com1n;
    public ImpedanceMeasureData Com2p;
    public ImpedanceMeasureData Com2n;
}
