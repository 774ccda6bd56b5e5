/*
 * Tracks the binding to the Bluetooth data service for a client and relays state queries and
 * commands through the BluetoothDataBinder it receives. OnServiceConnected stores the binder and
 * raises OnConnected, and OnServiceDisconnected clears it. Most relayed members check IsConnected
 * or the binder first, answering DETACHED, null or false, or doing nothing, while unbound.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Lang;

namespace ECGSmartTrainer
{
    public class BluetoothDataServiceConnection : Java.Lang.Object, IServiceConnection, IBluetoothDataService
    {
        private readonly string TAG = "BluetoothDataServiceConnection";

        public bool IsConnected { get; private set; }

        public BluetoothDataBinder Binder { get; private set; }

        /// <summary>
        /// Raised after every OnServiceConnected call, including when the binder could not be cast,
        /// so handlers must check IsConnected.
        /// </summary>
        public event EventHandler OnConnected;
        public BluetoothDataServiceConnection()
        {
            IsConnected = false;
            Binder = null;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // The as cast yields null when the received binder is not a BluetoothDataBinder, such
            // as a proxy for a service in another process, which leaves IsConnected false.
            Binder = service as BluetoothDataBinder;
            IsConnected = (this.Binder != null);

            string logMsg = "onServiceConnected - ";

            Log.Debug(TAG, $"OnServiceConnected {name.ClassName}");

            if (IsConnected == true)
            {
                logMsg += $" bound to service {name.ClassName}";
            }
            else
            {
                logMsg += $" not bound to service {name.ClassName}";
            }
            Log.Debug(TAG, logMsg);

            OnConnected?.Invoke(this, null);
        }
        public void OnServiceDisconnected(ComponentName name)
        {
            Log.Debug(TAG, $"OnServiceDisconnected {name.ClassName}");
            // Clearing both fields makes the relayed members fall back to their unbound answers
            // until the next OnServiceConnected.
            IsConnected = false;
            Binder = null;
        }

        public BluetoothDataServiceState GetServiceState()
        {
            if (IsConnected == false)
            {
                return BluetoothDataServiceState.DETACHED;
            }
            if (Binder != null)
            {
                return Binder.GetServiceState();
            }
            return BluetoothDataServiceState.DETACHED;
        }

        public void RunCommand(BluetoothDataServiceCommand command)
        {
            // Commands issued while unbound are dropped silently rather than queued.
            if (IsConnected == true)
            {
                Binder.RunCommand(command);
            }
        }
        public SessionStopReasons? StopReason
        {
            get
            {
                if (IsConnected == false)
                {
                    return null;
                }
                if (Binder != null)
                {
                    return Binder.StopReason;
                }
                return null;
            }
        }

        /// <summary>
        /// Nullable so callers can tell an unbound service (null) apart from a bound one that has
        /// not reached its limit (false).
        /// </summary>
        public bool? TimeLimitReached
        {
            get
            {
                if (IsConnected == false)
                {
                    return null;
                }
                if (Binder != null)
                {
                    return Binder.TimeLimitReached;
                }
                return null;
            }
        }

        /// <summary>
        /// Reads give null while unbound; writes go straight to Binder and need a bound service.
        /// </summary>
        public DateTime? StartWalking
        {
            get => Binder?.StartWalkingTime;
            set => Binder.StartWalkingTime = value;
        }
        public DateTime? StopWalking
        {
            get => Binder?.StopWalkingTime;
            set => Binder.StopWalkingTime = value;
        }

        public bool StopWalkingDialogsStarted
        {
            // Reports false while unbound.
            get => Binder != null && Binder.StopWalkingDialogsStarted;
            set => Binder.StopWalkingDialogsStarted = value;
        }
    }
}
