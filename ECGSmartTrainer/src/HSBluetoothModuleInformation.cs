/*
 * Packed Bluetooth module version block of six consecutive 16-bit fields, 12 bytes with no
 * padding.
 */
using System.Runtime.InteropServices;
namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct HSBluetoothModuleInformation
{
    public ushort VersionMajor;
    public ushort VersionMinor;
    public ushort PatchReleaseNumber;
    public ushort BuildNumber;
    public ushort BootloaderVersion;
    public ushort HardwareType;
}
