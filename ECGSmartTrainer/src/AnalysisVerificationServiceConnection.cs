using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Util;

namespace ECGSmartTrainer
{
    public class AnalysisVerificationServiceConnection : Java.Lang.Object, IServiceConnection
    {
        private readonly string TAG = "AnalysisVerificationServiceConnection";

        public bool IsConnected { get; private set; }

        public AnalysisVerificationBinder Binder { get; private set; }

        public event EventHandler OnConnected;

        public AnalysisVerificationServiceConnection()
        {
            IsConnected = false;
            Binder = null;
        }

        /// <summary>
        /// Only a binder of type AnalysisVerificationBinder counts as connected; OnConnected fires
        /// either way so listeners can check it.
        /// </summary>
        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            Binder = service as AnalysisVerificationBinder;
            IsConnected = (Binder != null);
            Log.Debug(TAG, $"OnServiceConnected {name.ClassName}, bound: {IsConnected}");

            OnConnected?.Invoke(this, null);
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            Log.Debug(TAG, $"OnServiceDisconnected {name.ClassName}");
            IsConnected = false;
            Binder = null;
        }

        /// <summary>
        /// DETACHED while no service is bound.
        /// </summary>
        public AnalysisVerificationServiceState ServiceState
        {
            get
            {
                if (IsConnected == false)
                {
                    return AnalysisVerificationServiceState.DETACHED;
                }
                return Binder.Service.State;
            }
        }

        /// <summary>
        /// Paths of the annotation files written so far; empty while no service is bound.
        /// </summary>
        public List<string> AnalysisResultFiles
        {
            get
            {
                if (IsConnected == false)
                {
                    return new List<string>();
                }
                return Binder.Service.AnalysisResultFiles;
            }
        }

        /// <summary>
        /// Zero-based index of the record being analysed, equal to TotalFilesCount once all are
        /// done.
        /// </summary>
        public int CurrentFileNumber
        {
            get { return IsConnected ? Binder.Service.CurrentFileNumber : 0; }
        }

        public int TotalFilesCount
        {
            get { return IsConnected ? Binder.Service.TotalFilesCount : 0; }
        }

        /// <summary>
        /// Commands sent while disconnected are dropped silently.
        /// </summary>
        public void RunCommand(AnalysisVerificationServiceCommand command)
        {
            if (IsConnected == true)
            {
                Binder.Service.RunCommand(command);
            }
        }
    }
}
