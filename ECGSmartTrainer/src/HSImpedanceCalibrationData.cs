/*
 * Packed impedance calibration record: a version byte, two fixed arrays of eight 16-bit
 * coefficients and a 16-bit CS field, 35 bytes in total.
 */
using System.Runtime.InteropServices;

namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct HSImpedanceCalibrationData
{
    public byte Version;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public short[] CoeffsZero;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
    public short[] Coeffs100k;
    public ushort CS;
}
