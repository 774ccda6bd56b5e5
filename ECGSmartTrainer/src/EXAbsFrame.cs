/*
 * Device frame made of a start token, two single-byte fields and a fixed 24-byte channel data
 * block.
 */
using System.Runtime.InteropServices;

namespace ECGSmartTrainer;

internal struct EXAbsFrame
{
    internal byte StartToken;           // 0xA5
    internal byte BRLow;
    internal byte FrMissed;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
    internal byte[] ChData;     // 8 * 3
}
