/*
 * Mirrors the Android Bluetooth adapter state codes, so platform values can be cast to this enum
 * and compared directly.
 */
namespace ECGSmartTrainer
{
    public enum BluetoothAdapterState
    {
        STATE_OFF = (int)Android.Bluetooth.State.Off,  // 10
        STATE_TURNING_ON = (int)Android.Bluetooth.State.TurningOn,  // 11
        STATE_ON = (int)Android.Bluetooth.State.On,  // 12
        STATE_TURNING_OFF = (int)Android.Bluetooth.State.TurningOff, // 13
    }
}
