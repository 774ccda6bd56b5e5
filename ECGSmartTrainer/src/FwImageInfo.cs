/*
 * Packed firmware package layout: the main image, the Bluetooth module image and the Bluetooth
 * boot image.
 */
using System.Runtime.InteropServices;
namespace ECGSmartTrainer;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct FwImageInfo
{
    public ImageInfo mainFw;
    public Bt121Info btFw;
    public ImageInfo btBootDfu;
};
