/*
 * Device frame made of a start token followed by a fixed 16-byte block of channel deltas.
 */
using System.Runtime.InteropServices;

namespace ECGSmartTrainer;

internal struct EXIncFrame
{
    internal byte StartToken;           // 0xA6
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
    internal byte[] ChDeltas;           // 8 * 2
}
