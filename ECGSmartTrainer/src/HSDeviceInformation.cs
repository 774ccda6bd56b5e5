/*
 * Device information reply read at explicit offsets: a result byte, device type and sub-block. The
 * CPU, Bluetooth and ADS_ID views all start at offset 3, so the same bytes can be read as any of
 * them.
 */
using System.Runtime.InteropServices;
namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Explicit, Pack = 1)]
internal struct HSDeviceInformation
{
    [FieldOffset(0)]
    public HardShellCommandResult Result;
    [FieldOffset(1)]
    public byte DeviceType;
    [FieldOffset(1 + 1)]
    public byte SubBlock;
    [FieldOffset(1 + 2)]
    public HSCpuInformation CPU;
    [FieldOffset(1 + 2)]
    public HSBluetoothModuleInformation Bluetooth;
    // В случае усложнений чуть расширить
    [FieldOffset(1 + 2)]
    private byte ADS_ID;
}
