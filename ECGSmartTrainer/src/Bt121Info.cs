/*
 * Byte-packed descriptor of the Bluetooth module firmware image: offset, size and cs, then release
 * numbers, boot version and hardware type, 24 bytes.
 */
using System.Runtime.InteropServices;

namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct  Bt121Info {
    public uint offset;
    public uint size;
    public uint cs;

    public ushort majorReleaseN;
    public ushort minorReleaseN;
    public ushort patchReleaseN;
    public ushort buildN;
    public ushort bootVersion;
    public ushort hwType;
}
