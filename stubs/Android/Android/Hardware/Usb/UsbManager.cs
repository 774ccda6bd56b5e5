// Stand-in for the Android host: Android.Hardware.Usb (named by a using directive only).
namespace Android.Hardware.Usb
{
    public sealed class UsbManager : Java.Lang.Object
    {
    }
}
