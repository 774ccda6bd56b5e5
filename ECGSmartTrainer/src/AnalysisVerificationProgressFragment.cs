/*
 * Shows verification progress (record counter, progress bar and elapsed time) and turns button
 * clicks into service commands and events. The activity gives it the service connection and calls
 * its update methods on the UI thread. Exit sends STOP_SERVICE and cancel sends CANCEL before
 * raising the matching event, which the activity handles by deleting the result files and
 * finishing. Once analysis stops, the layout swaps cancel for exit and send, and send shares the
 * result files through another app.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;

namespace ECGSmartTrainer
{
    public class AnalysisVerificationProgressFragment : AndroidX.Fragment.App.Fragment
    {
        private const string TAG = "AnalysisVerificationProgressFragment";

        Button cancelBtn;
        Button exitBtn;
        Button sendResultBtn;

        TextView recordsCountText;
        TextView recordTimeText;
        TextView verificationCompleteText;

        ProgressBar analysisVerificationProgress;

        /// <summary>
        /// Stays null until the activity calls SetServiceConnection; the click handlers and
        /// SendResults check for null.
        /// </summary>
        AnalysisVerificationServiceConnection serviceConnection;

        public event EventHandler OnExitClick;
        public event EventHandler OnCancelClick;
        

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.analysis_verification_progress_layout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            cancelBtn = view.FindViewById<Button>(Resource.Id.cancel);
            cancelBtn.Click += CancelBtn_Click;

            exitBtn = view.FindViewById<Button>(Resource.Id.exit);
            exitBtn.Click += ExitBtn_Click;

            sendResultBtn = view.FindViewById<Button>(Resource.Id.sendResult);
            sendResultBtn.Click += SendResultBtn_Click;

            recordsCountText = view.FindViewById<TextView>(Resource.Id.recordsCount);
            recordTimeText = view.FindViewById<TextView>(Resource.Id.recordDuration);
            verificationCompleteText = view.FindViewById<TextView>(Resource.Id.verificationCompleteText);

            analysisVerificationProgress = view.FindViewById<ProgressBar>(Resource.Id.analysisProgress);
        }

        private void SendResultBtn_Click(object sender, EventArgs e)
        {
            SendResults();
        }

        private void ExitBtn_Click(object sender, EventArgs e)
        {
            // The command goes to the service before the event is raised, because the activity's
            // handler deletes the result files and finishes.
            serviceConnection?.RunCommand(AnalysisVerificationServiceCommand.STOP_SERVICE);
            OnExitClick?.Invoke(sender, null);
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            serviceConnection?.RunCommand(AnalysisVerificationServiceCommand.CANCEL);
            OnCancelClick?.Invoke(this, null);
        }

        private void SendResults()
        {
            if (serviceConnection != null)
            {
                // An empty list leaves the method without starting any share.
                List<string> paths = serviceConnection.AnalysisResultFiles;
                if (paths.Count > 0)
                {
                    try
                    {
                        Intent intent = new Intent(Intent.ActionSendMultiple);
                        intent.SetType("text/plain");

                        List<IParcelable> uris = new List<IParcelable>();
                        paths.ForEach((file) =>
                        {
                            Java.IO.File savePath = new Java.IO.File(file);

                            // FileProvider turns each path into a content URI; the authority is
                            // the package name, ".", this class's name and ".provider", and it
                            // must match a provider declared for the app, or GetUriForFile throws
                            // and the exception is logged below.
                            var fileUri = FileProvider.GetUriForFile(this.Context,
                                Android.App.Application.Context.PackageName + "." + this.GetType().Name + ".provider",
                                savePath);
                            uris.Add(fileUri);
                        });

                        intent.PutParcelableArrayListExtra(Intent.ExtraStream, uris);

                        var chooserIntent = Intent.CreateChooser(intent, "");
                        // The flag lets the receiving app read the shared content URIs.
                        chooserIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        StartActivity(chooserIntent);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(TAG, ex.Message);
                    }
                }
            }
        }

        public void UpdateRecordTime(double recordTime)
        {
            string text = TrainingFragment.GetDurationText(TimeSpan.FromSeconds(recordTime), null);
            recordTimeText.Text = text;
        }

        public void UpdateCurentRecordNum(int newNum, int recordsCount)
        {
            // The shown number is one past newNum until newNum reaches the total, e.g. 3 of 10
            // shows "4 10" and 10 of 10 shows "10 10".
            string text = string.Format(GetString(Resource.String.verification_records_count, "{0} {1}"), newNum >= recordsCount ? newNum : newNum + 1, recordsCount);
            recordsCountText.Text = text;

            // Converts 40 dp to pixels and expresses them as a percentage of the bar width, e.g.
            // 80 px on a 400 px bar gives an offset of 20, so Min becomes -20 and Max becomes 120.
            int px150 = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 40f, Context.Resources.DisplayMetrics);
            int progressWidth = analysisVerificationProgress.Width;
            int minMaxOffset = (int)((double)px150 / (double)progressWidth * 100);
            // ProgressBar.Min can be set only from API 26, so older devices keep the default
            // range.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                analysisVerificationProgress.Min = -minMaxOffset;
                analysisVerificationProgress.Max = 100 + minMaxOffset;
            }
            
            // Integer percentage, e.g. 3 of 10 gives 30; a total of zero shows the bar full.
            analysisVerificationProgress.Progress = recordsCount > 0 ? (newNum * 100) / recordsCount : 100;
        }

        public void SetServiceConnection(AnalysisVerificationServiceConnection connection)
        {
            serviceConnection = connection;
        }

        public void AnalysisStopped()
        {
            // Hides the timer and cancel button and shows the completion text plus the exit and
            // send buttons.
            recordTimeText.Visibility = ViewStates.Gone;
            verificationCompleteText.Visibility = ViewStates.Visible;

            cancelBtn.Visibility = ViewStates.Gone;
            exitBtn.Visibility = sendResultBtn.Visibility = ViewStates.Visible;
        }
    }
}
