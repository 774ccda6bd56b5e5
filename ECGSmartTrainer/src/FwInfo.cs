/*
 * Packed firmware status: image state flags followed by the image descriptors.
 */
using System.Runtime.InteropServices;
namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct FwInfo
{
    public ImageState state;
    public FwImageInfo info;
};
