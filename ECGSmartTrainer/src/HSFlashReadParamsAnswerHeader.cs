/*
 * Packed five-byte header of a flash read reply: a result code, then a 16-bit offset and a 16-bit
 * size.
 */
using System.Runtime.InteropServices;

namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct HSFlashReadParamsAnswerHeader {
    public HardShellCommandResult Result;
    public ushort Offset;
    public ushort Size;
}
