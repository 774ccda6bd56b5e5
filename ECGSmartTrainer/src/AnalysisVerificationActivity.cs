/*
 * Runs the analysis verification screen: it hosts the progress fragment, binds to
 * AnalysisVerificationService on every start and unbinds on every stop, and passes the service's
 * ResponseHandler events on to the fragment on the UI thread. On the first bind after a fresh
 * launch it either sends START_ANALYSIS or only checks whether the service has already finished,
 * depending on the launch intent. Event handlers are attached in OnStart and detached in OnStop,
 * so they stay paired across each visible period. Leaving the screen goes only through the
 * fragment's exit or cancel buttons, which delete the result files and close the activity.
 */
using System;
using Android.App;
using Android.Content;

using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.App;
using Android.Content.PM;

namespace ECGSmartTrainer
{
    [Activity(Label = "AnalysisVerificationActivity", 
        LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait, 
        Name = "com.melravex.ecgsmarttrainer.AnalysisVerificationActivity")]
    public class AnalysisVerificationActivity : AppCompatActivity
    {
        private const string TAG = "AnalysisVerificationActivity";

        /// <summary>
        /// Tells ServiceConnection_OnConnected what to do: StartRecord sends START_ANALYSIS, and
        /// the other two values only check whether the service already reached FINISHED.
        /// </summary>
        private enum WhatToDoWhenServiceIsBound
        {
            Nothing,
            StartRecord,
            CheckIfRecordingFinished
        }

        /// <summary>
        /// Set once in OnCreate on a fresh launch and reset to Nothing in OnStop, so a rebind after
        /// the activity comes back never starts a second analysis. A recreated activity
        /// (savedInstanceState not null) also stays at Nothing.
        /// </summary>
        WhatToDoWhenServiceIsBound whatToDo = WhatToDoWhenServiceIsBound.Nothing;

        /// <summary>
        /// Always false, so OnBackPressed ignores the back key.
        /// </summary>
        readonly bool ShouldAllowBack = false;

        AnalysisVerificationServiceConnection serviceConnection;
        AnalysisVerificationProgressFragment analysisVerificationFragment;
        Intent service;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.fragment_holder);

            // A new fragment replaces whatever is in the container on every OnCreate, including
            // recreation, so this field always refers to the fragment being shown; OnStart and
            // OnStop use it without a null check.
            analysisVerificationFragment = new AnalysisVerificationProgressFragment();
            SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.fragment_container, analysisVerificationFragment)
                    .Commit();
            if (savedInstanceState == null)
            {
                // The boolean extra marks a launch after training has finished, so the service
                // state is only checked instead of a new analysis being started.
                if (Intent != null && Intent.GetBooleanExtra("dalnodex_training_finished", false))
                    whatToDo = WhatToDoWhenServiceIsBound.CheckIfRecordingFinished;
                else
                    whatToDo = WhatToDoWhenServiceIsBound.StartRecord;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // ResponseHandler is reached through the service type rather than this instance, so
            // each subscription here must be removed in OnStop, or handlers pile up across
            // start/stop cycles.
            AnalysisVerificationService.ResponseHandler.OnDurationUpdate += ResponseHandler_onDurationUpdate;
            AnalysisVerificationService.ResponseHandler.OnAnalysisProgressUpdate += ResponseHandler_OnAnalysisUpdate;
            AnalysisVerificationService.ResponseHandler.OnAnalysisDone += ResponseHandler_OnAnalysisDone;
            AnalysisVerificationService.ResponseHandler.OnChangeServiceState += ResponseHandler_OnChangeServiceState;

            analysisVerificationFragment.OnExitClick += AnalysisVerificationFragment_OnExitOrCancelClick;
            analysisVerificationFragment.OnCancelClick += AnalysisVerificationFragment_OnExitOrCancelClick;

            // A new connection object is created and bound on each start, matching the unbind in
            // OnStop.
            InitServiceConnection();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }


        protected override void OnRestart()
        {
            base.OnRestart();
        }

        /// <summary>
        /// Any service state change re-checks for FINISHED and switches the fragment to its
        /// completed layout.
        /// </summary>
        private void ResponseHandler_OnChangeServiceState(AnalysisVerificationServiceState oldState, AnalysisVerificationServiceState newState)
        {
            CheckIfRecordingFinished();
        }

        /// <summary>
        /// Exit and cancel both delete every file the connection lists as an analysis result,
        /// logging and skipping any file that fails, then close the activity; with no connection
        /// nothing is deleted.
        /// </summary>
        private void AnalysisVerificationFragment_OnExitOrCancelClick(object sender, EventArgs e)
        {
            if (serviceConnection != null)
            {
                foreach (string item in serviceConnection.AnalysisResultFiles)
                {
                    try
                    {
                        System.IO.File.Delete(item);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(TAG, ex.Message);
                    }
                }
            }          
            Finish();
        }

        private void ResponseHandler_OnAnalysisDone(object sender, EventArgs e)
        {
            // Posted to the UI thread so the fragment's views are changed only there.
            RunOnUiThread(() =>
            {
                analysisVerificationFragment?.AnalysisStopped();
            });
        }

        private void ResponseHandler_OnAnalysisUpdate(object sender, EventArgs e)
        {
            UpdateAnalysisProgress();
        }

        void UpdateAnalysisProgress()
        {
            if (serviceConnection != null)
            {
                RunOnUiThread(() => 
                {
                    analysisVerificationFragment?.UpdateCurentRecordNum(serviceConnection.CurrentFileNumber, serviceConnection.TotalFilesCount);
                });
            }
        }

        void InitServiceConnection()
        {
            try
            {
                serviceConnection = new AnalysisVerificationServiceConnection();
                serviceConnection.OnConnected += ServiceConnection_OnConnected;

                service = new Intent(ApplicationContext, typeof(AnalysisVerificationService));
                service.SetPackage(ApplicationContext.PackageName);

                // Bound through ApplicationContext, so OnStop must unbind through the same
                // context; AutoCreate creates the service if it is not already running.
                ApplicationContext.BindService(service, serviceConnection, Bind.AutoCreate);
                // The fragment needs the connection to send commands and to read the result file
                // list.
                analysisVerificationFragment?.SetServiceConnection(serviceConnection);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex.Message);
            }
        }

        /// <summary>
        /// Runs once the bind completes; refreshing the record counter afterwards makes a rebind
        /// show current progress at once.
        /// </summary>
        private void ServiceConnection_OnConnected(object sender, EventArgs e)
        {
            if (whatToDo == WhatToDoWhenServiceIsBound.StartRecord)
                serviceConnection.RunCommand(AnalysisVerificationServiceCommand.START_ANALYSIS);
            else
                CheckIfRecordingFinished();

            UpdateAnalysisProgress();
        }

        void ResponseHandler_onDurationUpdate(double sessionTime)
        {
            RunOnUiThread(() => 
            {
                analysisVerificationFragment?.UpdateRecordTime(sessionTime);
            });
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public override void OnBackPressed()
        {
            if (ShouldAllowBack)
                base.OnBackPressed();
        }

        protected override void OnStop()
        {
            // Reset before unbinding so any later bind in this instance only checks for
            // completion.
            whatToDo = WhatToDoWhenServiceIsBound.Nothing;
            AnalysisVerificationService.ResponseHandler.OnDurationUpdate -= ResponseHandler_onDurationUpdate;
            AnalysisVerificationService.ResponseHandler.OnAnalysisProgressUpdate -= ResponseHandler_OnAnalysisUpdate;
            AnalysisVerificationService.ResponseHandler.OnAnalysisDone -= ResponseHandler_OnAnalysisDone;
            AnalysisVerificationService.ResponseHandler.OnChangeServiceState -= ResponseHandler_OnChangeServiceState;

            analysisVerificationFragment.OnExitClick -= AnalysisVerificationFragment_OnExitOrCancelClick;
            analysisVerificationFragment.OnCancelClick -= AnalysisVerificationFragment_OnExitOrCancelClick;

            try
            {
                serviceConnection.OnConnected -= ServiceConnection_OnConnected;
                // Failures while detaching or unbinding are logged and do not stop base.OnStop
                // from running.
                ApplicationContext.UnbindService(serviceConnection);
            }
            catch (Exception ex)
            {
                Log.Error(TAG, ex.Message);
            }

            base.OnStop();
        }

        void CheckIfRecordingFinished()
        {
            if (serviceConnection != null)
            {
                // Only a FINISHED state switches the layout; any other state leaves the fragment
                // as it is.
                if (serviceConnection.ServiceState == AnalysisVerificationServiceState.FINISHED)
                {
                    RunOnUiThread(() =>
                    {
                        analysisVerificationFragment?.AnalysisStopped();
                    });
                }
            }
        }
    }
}
