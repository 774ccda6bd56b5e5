/*
 * Four packed flags reporting whether the firmware image is valid and which parts are up to date.
 */
using System.Runtime.InteropServices;

namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct ImageState
{
    public bool imageIsOk;
    public bool mainFwUpToDate;
    public bool btFwUpToDate;
    public bool btDfuUpToDate;
};
