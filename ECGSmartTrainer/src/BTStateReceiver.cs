using Android.Bluetooth;
using Android.Content;
using System;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Follows the Bluetooth adapter state (registered in code for ActionStateChanged) and tells
    /// whoever listens when the adapter is switched off or on again.
    /// </summary>
    public class BTStateReceiver : BroadcastReceiver
    {
        public static event Action BluetoothDisabled;
        public static event Action BluetoothEnabled;

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != BluetoothAdapter.ActionStateChanged)
                return;

            int state = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
            if (state == (int)BluetoothAdapterState.STATE_OFF)
                BluetoothDisabled?.Invoke();
            else if (state == (int)BluetoothAdapterState.STATE_ON)
                BluetoothEnabled?.Invoke();
        }
    }
}
