/*
 * Device frame made of a start token followed by a fixed four-character battery text.
 */
using System.Runtime.InteropServices;

namespace ECGSmartTrainer;

internal struct EXBattFrame
{
    internal byte StartToken;           // 0xA4
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
    internal string BattStr;
}
