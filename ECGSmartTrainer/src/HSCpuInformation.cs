/*
 * Packed CPU information: a fixed eight-character serial number, followed by single-byte hardware,
 * firmware and boot major and minor versions.
 */
using System.Runtime.InteropServices;
namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct HSCpuInformation
{
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
    public string SerialNumber;
    public byte HWVersionMajor;
    public byte HWVersionMinor;
    public byte FWVersionMajor;
    public byte FWVersionMinor;
    public byte BootVersionMajor;
    public byte BootVersionMinor;
}
