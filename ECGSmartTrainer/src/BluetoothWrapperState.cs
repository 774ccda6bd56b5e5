/*
 * Connection lifecycle states of a Bluetooth wrapper, from idle through connecting, connected,
 * disconnecting and reconnecting.
 */
namespace ECGSmartTrainer
{
    public enum BluetoothWrapperState
    {
        IDLE,
        CONNECTING,
        CONNECTED,
        DISCONNECTING,
        RECONNECTING,
    }
}
