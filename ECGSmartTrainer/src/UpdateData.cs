/*
 * Packed firmware update reply: command code, result code, then the firmware status block.
 */
using System.Runtime.InteropServices;
namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct UpdateData
{
    public HardShellCommand cmd;
    public HardShellCommandResult res;
    public FwInfo fw;
};
