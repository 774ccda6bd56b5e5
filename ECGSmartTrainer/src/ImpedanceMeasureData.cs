/*
 * One impedance measurement, stored as a packed pair of 16-bit sine and cosine components.
 */
using System.Runtime.InteropServices;

namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct ImpedanceMeasureData
{
    public short Sin;
    public short Cos;
}
