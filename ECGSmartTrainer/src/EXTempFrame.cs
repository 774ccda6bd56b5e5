/*
 * Device frame made of a start token followed by a fixed five-character temperature text.
 */
using System.Runtime.InteropServices;

namespace ECGSmartTrainer;

internal struct EXTempFrame
{
    internal byte StartToken;           // 0xA3
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
    internal string TempStr;
}
