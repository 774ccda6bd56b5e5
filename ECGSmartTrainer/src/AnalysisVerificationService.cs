using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Xamarin.Essentials;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Runs the analysis verification: every EDF record in the folder named by the
    /// ANALYSIS_VERIFICATION_FOLDER_PREF preference is fed through the analyzer in turn, and the
    /// beats found are written as a PhysioNet-style annotation file per record (named after it)
    /// into a new folder FilesDir/ann-yyyyMMdd_HHmmss, to be compared with the records' reference
    /// annotations elsewhere.
    /// States: IDLE -> INITIALIZING -> INITIALIZED -> (ANALYSING -> ANALYSING_FINISHED) per record
    /// -> FINISHED; CANCEL goes back to IDLE. The service is bound by AnalysisVerificationActivity
    /// and starts itself when the analysis starts, so it outlives the activity's unbinding in
    /// OnStop until STOP_SERVICE or CANCEL.
    /// </summary>
    [Service(Name = "com.melravex.ecgsmarttrainer.AnalysisVerificationService", Exported = false)]
    public class AnalysisVerificationService : Service, IAnalysisMessenger
    {
        private const string TAG = "AnalysisVerificationService";
        private const string MESSENGER_OBJECT = "MESSENGER_OBJECT";

        public static AnalysisVerificationMessageHandler ResponseHandler = new AnalysisVerificationMessageHandler(Looper.MainLooper);

        private Messenger _messenger;
        private AnalysisVerificationServiceState _state = AnalysisVerificationServiceState.IDLE;
        private List<string> _recordFiles = new List<string>();
        private Java.IO.File _resultsDirectory;
        private AnalysisVerificationController _controller;

        public AnalysisVerificationServiceState State => _state;

        public List<string> AnalysisResultFiles { get; } = new List<string>();

        public int CurrentFileNumber { get; private set; }

        public int TotalFilesCount => _recordFiles.Count;

        public override void OnCreate()
        {
            base.OnCreate();
            Log.Debug(TAG, "OnCreate analysis verification service");
            _messenger = new Messenger(ResponseHandler);
            ResponseHandler.OnRecordAnalysisFinished += ResponseHandler_OnRecordAnalysisFinished;
        }

        public override IBinder OnBind(Intent intent)
        {
            Log.Debug(TAG, "OnBind analysis verification service");
            return new AnalysisVerificationBinder(this);
        }

        public override void OnDestroy()
        {
            ResponseHandler.OnRecordAnalysisFinished -= ResponseHandler_OnRecordAnalysisFinished;
            Log.Debug(TAG, "OnDestroy analysis verification service");
            base.OnDestroy();
        }

        public void RunCommand(AnalysisVerificationServiceCommand command)
        {
            Log.Debug(TAG, $"RunCommand {command}");
            switch (command)
            {
                case AnalysisVerificationServiceCommand.INIT:
                    Init();
                    break;
                case AnalysisVerificationServiceCommand.START_ANALYSIS:
                    StartAnalysis();
                    break;
                case AnalysisVerificationServiceCommand.CANCEL:
                    CancelAnalysis();
                    break;
                case AnalysisVerificationServiceCommand.STOP_SERVICE:
                    StopSelf();
                    break;
            }
        }

        /// <summary>
        /// Lists the records (*.edf in any letter case, by name) and makes the results folder. A
        /// missing folder gives no records, and the analysis then finishes at once.
        /// </summary>
        private void Init()
        {
            if (_state != AnalysisVerificationServiceState.IDLE)
            {
                Log.Error(TAG, $"Invalid state change from {_state} to {AnalysisVerificationServiceState.INITIALIZING}");
                return;
            }

            ChangeState(AnalysisVerificationServiceState.INITIALIZING);

            string folder = Preferences.Get(Resources.GetString(Resource.String.ANALYSIS_VERIFICATION_FOLDER_PREF), "");
            _recordFiles = Directory.Exists(folder)
                ? Directory.GetFiles(folder).Where(f => f.EndsWith(".edf", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal).ToList()
                : new List<string>();
            Log.Debug(TAG, $"{_recordFiles.Count} records in '{folder}'");

            CurrentFileNumber = 0;
            AnalysisResultFiles.Clear();
            _resultsDirectory = AnalysisVerificationHelper.GetTempFilesDirectory(DateTime.Now.ToString("yyyyMMdd_HHmmss"));

            ChangeState(AnalysisVerificationServiceState.INITIALIZED);
        }

        private void StartAnalysis()
        {
            if (_state == AnalysisVerificationServiceState.IDLE)
                Init();

            if (_state != AnalysisVerificationServiceState.INITIALIZED)
            {
                Log.Error(TAG, $"Invalid state change from {_state} to {AnalysisVerificationServiceState.ANALYSING}");
                return;
            }

            // Started as well as bound, so the analysis goes on while the activity is stopped.
            StartService(new Intent(this, typeof(AnalysisVerificationService)));
            AnalyseNextRecord();
        }

        /// <summary>
        /// A record that cannot be read is logged and skipped, like a chunk the analyzer fails on.
        /// </summary>
        private void AnalyseNextRecord()
        {
            while (CurrentFileNumber < _recordFiles.Count)
            {
                try
                {
                    EDFObject record = new EDFObject(_recordFiles[CurrentFileNumber]);
                    // Verification runs the whole analysis, arrhythmias and ST included.
                    _controller = new AnalysisVerificationController(this, record, new AnalysisVerificationSettrings(true, true));
                    ChangeState(AnalysisVerificationServiceState.ANALYSING);
                    _controller.StartProcessing();
                    return;
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, $"Record {_recordFiles[CurrentFileNumber]} skipped: {ex.Message}");
                    _controller = null;
                    CurrentFileNumber++;
                    SendMessage(AnalysisVerificationMessage.ANALYSIS_VERIFICATION_UPDATE);
                }
            }

            ChangeState(AnalysisVerificationServiceState.FINISHED);
            SendMessage(AnalysisVerificationMessage.ANALYSIS_VERIFICATION_DONE);
        }

        /// <summary>
        /// Runs on the UI thread. A finish that arrives after CANCEL is ignored.
        /// </summary>
        private async void ResponseHandler_OnRecordAnalysisFinished(object sender, EventArgs e)
        {
            if (_state != AnalysisVerificationServiceState.ANALYSING || _controller == null)
                return;

            ChangeState(AnalysisVerificationServiceState.ANALYSING_FINISHED);

            // An empty path means no annotation file was written, e.g. no beat was found.
            string resultPath = await _controller.Stop(_resultsDirectory, _recordFiles[CurrentFileNumber]);
            if (!string.IsNullOrEmpty(resultPath))
                AnalysisResultFiles.Add(resultPath);

            _controller = null;
            CurrentFileNumber++;
            SendMessage(AnalysisVerificationMessage.ANALYSIS_VERIFICATION_UPDATE);

            AnalyseNextRecord();
        }

        /// <summary>
        /// Stopping the controller also writes the partial record's file; it is listed with the
        /// others, which the activity deletes right after the cancel.
        /// </summary>
        private async void CancelAnalysis()
        {
            var controller = _controller;
            _controller = null;
            string file = CurrentFileNumber < _recordFiles.Count ? _recordFiles[CurrentFileNumber] : null;
            ChangeState(AnalysisVerificationServiceState.IDLE);

            if (controller != null)
            {
                string resultPath = await controller.Stop(_resultsDirectory, file);
                if (!string.IsNullOrEmpty(resultPath))
                    AnalysisResultFiles.Add(resultPath);
            }

            StopSelf();
        }

        private void ChangeState(AnalysisVerificationServiceState newState)
        {
            var oldState = _state;
            _state = newState;
            Log.Debug(TAG, $"Change state from {oldState} to {newState}");
            SendMessage(AnalysisVerificationMessage.STATE_CHANGED, (int)oldState, (int)newState);
        }

        public void SendMessage(AnalysisVerificationMessage trainingMessage, int messageArg1 = -1, int messageArg2 = -1, string data = null)
        {
            if (_messenger == null)
                return;
            Message msg = Message.Obtain();
            msg.What = (int)trainingMessage;
            msg.Arg1 = messageArg1;
            msg.Arg2 = messageArg2;
            if (data != null)
                msg.Data.PutString(MESSENGER_OBJECT, data);

            try
            {
                _messenger.Send(msg);
            }
            catch (RemoteException ex)
            {
                Log.Error(TAG, "error while send message: " + ex.ToString());
            }
        }
    }
}
