/*
 * Exposes a BluetoothDataService to clients that bind to it, implementing IBluetoothDataService by
 * forwarding each member to the wrapped Service. Queries fall back to fixed defaults when Service
 * is null, while commands and setters call it directly.
 */
using System;
using Android.OS;


namespace ECGSmartTrainer
{
    public class BluetoothDataBinder : Binder, IBluetoothDataService
    {

        /// <summary>
        /// Set once by the constructor; the private setter keeps callers from swapping the wrapped
        /// service.
        /// </summary>
        public BluetoothDataService Service { get; private set; }

        public BluetoothDataBinder(BluetoothDataService service)
        {
            Service = service;
        }

        public BluetoothDataServiceState GetServiceState()
        {
            // DETACHED is reported when no service is attached, the same answer the connection
            // side gives while unbound.
            return Service?.GetServiceState() ?? BluetoothDataServiceState.DETACHED;
        }

        /// <summary>
        /// Unlike the query methods, the command, entry and setter members dereference Service
        /// without a null check, so Service must be non-null when they are called.
        /// </summary>
        public void RunCommand(BluetoothDataServiceCommand command)
        {
            Service.RunCommand(command);
        }

        public void EnterSpO2(double value)
        {
            Service.EnterSpO2(value);
        }

        public void EnterEvent(ECGMomentTypeEnum eventType, string value)
        {
            Service.EnterEvent(eventType, value);
        }

        public SessionStopReasons? StopReason => Service.StopReason;

        public bool TimeLimitReached => Service.TimeLimitReached;

        public DateTime? StartWalkingTime
        {
            get => Service?.StartWalkingTime;
            set => Service.StartWalkingTime = value;
        }

        public DateTime? StopWalkingTime
        {
            get => Service?.StopWalkingTime;
            set => Service.StopWalkingTime = value;
        }

        public bool StopWalkingDialogsStarted
        {
            get => Service.StopWalkingDialogsStarted;
            set => Service.StopWalkingDialogsStarted = value;
        }

        public string GetHRData(int offset = 0)
        {
            return Service?.GetHRData(offset) ?? "";
        }

        public int GetStepsNumber()
        {
            return Service?.GetStepsNumber() ?? 0;
        }

        public int GetECGChannelsCount()
        {
            // With no service, callers get one ECG channel and 250 samples per second, so a
            // missing service never yields zero from these two methods.
            return Service?.GetECGChannelsCount() ?? 1;
        }

        public int GetSamplingFrequency()
        {
            return Service?.GetSamplingFrequency() ?? 250;
        }
    }
}
