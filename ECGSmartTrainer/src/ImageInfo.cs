/*
 * Packed firmware image descriptor: offset, size and cs as 32-bit values, then major and minor
 * version bytes, 14 bytes.
 */
using System.Runtime.InteropServices;

namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct ImageInfo {
    public uint offset;
    public uint size;
    public uint cs;
    public byte fwVersionMajor;
    public byte fwVersionMinor;
};
