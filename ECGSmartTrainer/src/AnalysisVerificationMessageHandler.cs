using System;
using Android.OS;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Runs on the looper passed in and turns the messages of AnalysisVerificationService into
    /// events on that looper's thread, typically the UI thread.
    /// </summary>
    public class AnalysisVerificationMessageHandler : Handler
    {
        public delegate void ChangeStateMessageDelegate(AnalysisVerificationServiceState oldState, AnalysisVerificationServiceState newState);
        public event ChangeStateMessageDelegate OnChangeServiceState;

        public delegate void DurationUpdateMessageDelegate(double durationSec);
        public event DurationUpdateMessageDelegate OnDurationUpdate;

        /// <summary>
        /// Raised when the analysis of one record has run through; the service then writes its
        /// result file and moves on.
        /// </summary>
        public event EventHandler OnRecordAnalysisFinished;

        /// <summary>
        /// Raised after each record, when the record counter has moved.
        /// </summary>
        public event EventHandler OnAnalysisProgressUpdate;

        /// <summary>
        /// Raised once all records have been analysed.
        /// </summary>
        public event EventHandler OnAnalysisDone;

        public AnalysisVerificationMessageHandler(Looper looper) : base(looper)
        {
        }

        public override void HandleMessage(Message msg)
        {
            switch ((AnalysisVerificationMessage)msg.What)
            {
                case AnalysisVerificationMessage.STATE_CHANGED:
                    OnChangeServiceState?.Invoke((AnalysisVerificationServiceState)msg.Arg1, (AnalysisVerificationServiceState)msg.Arg2);
                    break;
                case AnalysisVerificationMessage.DURATION_UPDATED:
                    OnDurationUpdate?.Invoke(msg.Arg1);
                    break;
                case AnalysisVerificationMessage.RECORD_ANALYSIS_FINISHED:
                    OnRecordAnalysisFinished?.Invoke(this, EventArgs.Empty);
                    break;
                case AnalysisVerificationMessage.ANALYSIS_VERIFICATION_UPDATE:
                    OnAnalysisProgressUpdate?.Invoke(this, EventArgs.Empty);
                    break;
                case AnalysisVerificationMessage.ANALYSIS_VERIFICATION_DONE:
                    OnAnalysisDone?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }
    }
}
