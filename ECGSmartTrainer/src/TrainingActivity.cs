/*
 * Runs the training screen. It hosts a TrainingFragment, binds to BluetoothDataService and
 * forwards the service's static ResponseHandler events to the fragment, posting most of them to
 * the UI thread. On the first bind it either starts recording or checks whether a recording has
 * already finished. When recording starts, a six-minute-walk stops or the session ends, it walks
 * an array of request codes and opens each applicable form with StartActivityForResult.
 * OnActivityResult writes each form's result into Course.ActiveTraining and moves to the next
 * step. The current array and the position in it are saved across recreation, and handler
 * subscriptions are paired between OnStart and OnStop.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Xamarin.Essentials;
using Log = Android.Util.Log;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Portrait only, and SingleTask, so a new launch intent reuses an existing instance instead of
    /// stacking another one.
    /// </summary>
    [Activity(Label = "TrainingActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTask, Name = "com.melravex.ecgsmarttrainer.TrainingActivity")]
    public class TrainingActivity : AppCompatActivity, ISupportChatUpdate
    {
        private const string TAG = "TrainingActivity";
        /// <summary>
        /// A new connection is created in every OnStart and handed to the fragment. The finishing
        /// logic reads StopReason, StartWalking, StopWalking and StopWalkingDialogsStarted from it.
        /// </summary>
        private BluetoothDataServiceConnection bluetoothDataServiceConnection = null;
        private TrainingFragment trainingFragment = null;
        /// <summary>
        /// The same explicit intent is used to bind in OnStart and to stop the service in
        /// StopService.
        /// </summary>
        private Intent regService = null;
        FirebaseBroadcastReceiver firebaseBroadcastReceiver;
        IntentFilter fbIntentFilter;
        /// <summary>
        /// Back presses are ignored while this is false, and OnStart resets it to false.
        /// </summary>
        private bool ShouldAllowBack = false;
        /// <summary>
        /// Chosen once in OnCreate and acted on in BluetoothDataServiceConnection_OnConnected.
        /// </summary>
        private WhatToDoWhenServiceIsBound whatToDo;
        /// <summary>
        /// Boolean extra on the launch intent. When it is true on first creation, the activity
        /// checks for a finished recording instead of starting a new one.
        /// </summary>
        public const String FINISHED_FLAG = "dalnodex_training_finished";
        /// <summary>
        /// Each request code serves both as the StartActivityForResult request code and as an entry
        /// in the dialog sequences, so OnActivityResult can find a returning form's position with
        /// Array.IndexOf.
        /// </summary>
        const int REQUEST_BORG_SCALE = 1006;
        const int REQUEST_BORG_SCALE_AFTER_WALKING = 1026;
        const int REQUEST_SHOW_FINISHED = 1010;
        const int REQUEST_COURSE_CLOSED = 1011;
        const int REQUEST_BP_SPO2_BEFORE = 1012;
        const int REQUEST_BP_SPO2_DISTANCE_AFTER = 1013;
        const int REQUEST_BORG_SCALE_BEFORE = 1014;

        /// <summary>
        /// Order after a session ends: the finished summary, then the Borg scale, then the
        /// course-closed notice. Each step is skipped when its condition in ShowNextActivity does
        /// not hold.
        /// </summary>
        int[] dialogSequenceAfter = { REQUEST_SHOW_FINISHED, REQUEST_BORG_SCALE, REQUEST_COURSE_CLOSED };
        /// <summary>
        /// Runs one second after the service enters RECORDING: blood pressure and SpO2, then the
        /// starting Borg scale.
        /// </summary>
        int[] dialogSequenceBefore = { REQUEST_BP_SPO2_BEFORE, REQUEST_BORG_SCALE_BEFORE };
        /// <summary>
        /// Runs when the six-minute walk ends: blood pressure, SpO2 and distance, then the Borg
        /// scale.
        /// </summary>
        int[] dialogSequenceStopWalking = { REQUEST_BP_SPO2_DISTANCE_AFTER, REQUEST_BORG_SCALE_AFTER_WALKING };
        /// <summary>
        /// Always points to one of the three arrays above, or is null before any sequence has
        /// started. OnSaveInstanceState compares it by reference, so it must hold the field itself,
        /// not a copy.
        /// </summary>
        int[] dialogSequence;
        /// <summary>
        /// Index of the next entry ShowNextActivity will try. -1 means no sequence is running, and
        /// InitiateFinishingDialogSequence starts only in that state.
        /// </summary>
        int sequenceNumber = -1;

        enum WhatToDoWhenServiceIsBound
        {
            Nothing,
            StartRecord,
            CheckIfRecordingFinished
        }

        /// <summary>
        /// Stored as an int under "sequence_kind" so OnCreate can point dialogSequence back at the
        /// right array after recreation.
        /// </summary>
        enum DialogSequenceKind
        {
            None,
            Before,
            StopWalking,
            After
        }

        /// <summary>
        /// Result codes sent to TrainingFinishedActivity under FINISH_EXTRA_STATE. ShowNextActivity
        /// picks one from the training's duration target and the session stop reason.
        /// </summary>
        public const int FINISH_STATE_FAILED = 0;
        public const int FINISH_STATE_ACCOMPLISHED = 1;
        public const int FINISH_STATE_UNKNOWN = 2;
        public const int FINISH_STATE_AUTOSTOPPED = 3;
        public const int FINISH_STATE_SPACE_RUNNING_OUT = 4;
        public const string FINISH_EXTRA_STATE = "state";
        public const string FINISH_EXTRA_ACTUAL_DURATION = "session_actual_duration_s";
        public const string FINISH_EXTRA_TARGET_DURATION = "session_target_duration_min";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Log.Debug(TAG, "OnCreate");
            SetContentView(Resource.Layout.activity_training);

            // A new fragment replaces whatever the container holds on every creation, and the stop
            // and walk-ended handlers are attached to this instance. OnDestroy detaches them.
            trainingFragment = new TrainingFragment();
            SupportFragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.training_fragment_layout, trainingFragment)
                .Commit();

            trainingFragment.OnStopBtnClick += RunStop;
            trainingFragment.SMWTEnded += TrainingFragment_SMWTEnded;

            Log.Debug(TAG, string.Format("before checking savedInstanceState. savedinstanceState == {0}", savedInstanceState));

            // A null bundle means a fresh launch. Otherwise the activity is being recreated, and
            // only the dialog position is restored.
            if (savedInstanceState == null)
            { // First time activity starts
                // A launch carrying FINISHED_FLAG does not send START_RECORDING when the service
                // binds. It only opens the finishing forms if the service reports a finished
                // state.
                if (Intent != null && Intent.GetBooleanExtra(FINISHED_FLAG, false))
                {
                    whatToDo = WhatToDoWhenServiceIsBound.CheckIfRecordingFinished;
                }
                else
                {
                    whatToDo = WhatToDoWhenServiceIsBound.StartRecord;
                }
            }
            else
            { // Screen orientation has changed
                // Written by OnSaveInstanceState, so it holds -1 when no sequence was running at
                // the time of saving.
                sequenceNumber = savedInstanceState.GetInt("sequence_number");

                // None matches no case and leaves dialogSequence null.
                switch ((DialogSequenceKind)savedInstanceState.GetInt("sequence_kind", (int)DialogSequenceKind.None))
                {
                    case DialogSequenceKind.Before:
                        dialogSequence = dialogSequenceBefore;
                        break;
                    case DialogSequenceKind.StopWalking:
                        dialogSequence = dialogSequenceStopWalking;
                        break;
                    case DialogSequenceKind.After:
                        dialogSequence = dialogSequenceAfter;
                        break;
                }

                // The continuation runs on a thread-pool thread after 350 ms. If the service is
                // already FINISHED, the finishing sequence starts. A restored non-negative
                // sequenceNumber keeps it from restarting a sequence already under way.
                Task.Delay(350).ContinueWith(t => CheckIfRecordingFinished());
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutInt("sequence_number", sequenceNumber);

            DialogSequenceKind kind = DialogSequenceKind.None;

            // Reference comparison against the three fields. The if statements are independent,
            // but only one can match.
            if (dialogSequence == dialogSequenceBefore)
                kind = DialogSequenceKind.Before;
            if (dialogSequence == dialogSequenceStopWalking)
                kind = DialogSequenceKind.StopWalking;
            if (dialogSequence == dialogSequenceAfter)
                kind = DialogSequenceKind.After;

            outState.PutInt("sequence_kind", (int)kind);

            base.OnSaveInstanceState(outState);
        }

        public override void OnBackPressed()
        {
            // OnBackPressed does nothing unless ShouldAllowBack is set, so the user cannot leave
            // the training screen with Back.
            if (ShouldAllowBack)
                base.OnBackPressed();
          
        }

        protected override void OnStart()
        {
            base.OnStart();

            // These are static events. Every += here has a matching -= in OnStop; without that, a
            // stopped or replaced activity would keep receiving service messages and each restart
            // would add a duplicate handler.
            BluetoothDataService.ResponseHandler.onChangeServiceState += ServiceMessageHandler_onChangeServiceState;
            BluetoothDataService.ResponseHandler.onDurationUpdateMessage += ResponseHandler_onDurationUpdateMessage;
            BluetoothDataService.ResponseHandler.onHRCalcMessage += ServiceMessageHandler_onHRCalcMessage;
            BluetoothDataService.ResponseHandler.onStepCountUpdated += ResponseHandler_onStepCountUpdated;
            BluetoothDataService.ResponseHandler.onStepRateCalculated += ResponseHandler_onStepRateCalculated;
            BluetoothDataService.ResponseHandler.onBatteryChargeRecdMessage += ResponseHandler_onBatteryChargeRecdMessage;
            BluetoothDataService.ResponseHandler.onTrainingEventHappened += ResponseHandler_onTrainingEventHappened;
            BluetoothDataService.ResponseHandler.onSessionStopped += ResponseHandler_onSessionStopped;
            BluetoothDataService.ResponseHandler.onSessionTimeLimitReached += ResponseHandler_onSessionTimeLimitReached;
            BluetoothDataService.ResponseHandler.onDataDecodedMessage += ResponseHandler_onDataDecodedMessage;

            // The OnConnected handler is attached before binding so the bound callback reaches it.
            bluetoothDataServiceConnection = new BluetoothDataServiceConnection();
            bluetoothDataServiceConnection.OnConnected += BluetoothDataServiceConnection_OnConnected;
            regService = new Intent(ApplicationContext, typeof(BluetoothDataService));
            regService.SetPackage(ApplicationContext.PackageName);
#pragma warning disable CS0618 // Type or member is obsolete
            // AutoCreate starts the service if it is not running. Binding goes through
            // ApplicationContext, so every UnbindService call in this class also uses
            // ApplicationContext.
            ApplicationContext.BindService(regService, bluetoothDataServiceConnection, Bind.AutoCreate);
#pragma warning restore CS0618 // Type or member is obsolete

            // The fragment gets the same connection object that is being bound.
            trainingFragment.SetServiceConnection(bluetoothDataServiceConnection);

            ShouldAllowBack = false;
            // Stores false under the training_can_be_closed preference key each time the screen
            // becomes visible.
            Preferences.Set(Resources.GetString(Resource.String.training_can_be_closed), false);
        }

        private void ResponseHandler_onDataDecodedMessage(float[][] data)
        {
            // Decoded sample arrays are drawn by the fragment on the UI thread.
            RunOnUiThread(() =>
            {
                trainingFragment.UpdateCurves(data);
            });
        }

        /// <summary>
        /// Runs the action chosen in OnCreate. whatToDo is not cleared here, so every later bind of
        /// this instance repeats the same action.
        /// </summary>
        private void BluetoothDataServiceConnection_OnConnected(object sender, System.EventArgs e)
        {
            switch (whatToDo)
            {
                case WhatToDoWhenServiceIsBound.StartRecord:
                    StartRecording();
                    break;
                case WhatToDoWhenServiceIsBound.CheckIfRecordingFinished:
                    CheckIfRecordingFinished();
                    break;
            }

            // The fragment calls below run only once the fragment is attached to this activity.
            if (trainingFragment.IsAdded)
            {
                // Equal to true, so a null value also skips this block. In that block the
                // time-limit message appears again after a rebind, and the device battery is read
                // straight from the bound service because no new battery message may arrive.
                if (bluetoothDataServiceConnection.TimeLimitReached == true)
                {
                    RunOnUiThread(() => trainingFragment.DisplayTimeLimitReachedMessage());

                    var batteryCharge = this.bluetoothDataServiceConnection.Binder.Service.GetDeviceBatteryCharge();
                    RunOnUiThread(() => trainingFragment.UpdateDeviceChargeLevel(batteryCharge));
                }
                // Removing before adding keeps exactly one GetHRData handler when the connection
                // fires more than once.
                trainingFragment.HrDatarequest -= bluetoothDataServiceConnection.Binder.GetHRData;
                trainingFragment.HrDatarequest += bluetoothDataServiceConnection.Binder.GetHRData;
                trainingFragment.InitOnStart();
                // Sends the device's ECG channel count and sampling frequency to the fragment.
                trainingFragment.UpdateDeviceInfo(bluetoothDataServiceConnection.Binder.GetECGChannelsCount(), bluetoothDataServiceConnection.Binder.GetSamplingFrequency());
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // A fresh receiver is registered on every resume and unregistered in OnPause, so only
            // one is registered while the screen is in front.
            firebaseBroadcastReceiver = new FirebaseBroadcastReceiver(this);
            fbIntentFilter = new IntentFilter("FIREBASE_MESSAGE_RECEIVED");
            // On API 33 and later the receiver is registered through ContextCompat with
            // NotExported, so it is not open to other apps' broadcasts. Older versions use the
            // plain overload.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu)
            {
                AndroidX.Core.Content.ContextCompat.RegisterReceiver(this.BaseContext, firebaseBroadcastReceiver, fbIntentFilter, (int)Android.Content.ReceiverFlags.NotExported);
            }
            else
            {
                this.RegisterReceiver(firebaseBroadcastReceiver, fbIntentFilter);
            }

            // Checks again 400 ms after each resume, which catches a recording that finished while
            // the screen was in the background.
            Task.Delay(400).ContinueWith(t => CheckIfRecordingFinished());
        }

        private void ResponseHandler_onSessionTimeLimitReached(int timeLimitInSeconds)
        {
            RunOnUiThread(() => trainingFragment.DisplayTimeLimitReachedMessage());
        }

        private void ResponseHandler_onSessionStopped(SessionStopReasons reason)
        {
            // The device is disconnected first. The 400 ms delay then lets the service change
            // state before the finishing forms are shown on the UI thread.
            bluetoothDataServiceConnection.RunCommand(BluetoothDataServiceCommand.DISCONNECT);

            Task.Delay(400).ContinueWith(t =>
            {
                RunOnUiThread(() =>
                {
                    InitiateFinishingDialogSequence();
                });
            });
        }

        protected override void OnStop()
        {
            // Detaches every handler added in OnStart.
            BluetoothDataService.ResponseHandler.onChangeServiceState -= ServiceMessageHandler_onChangeServiceState;
            BluetoothDataService.ResponseHandler.onDurationUpdateMessage -= ResponseHandler_onDurationUpdateMessage;
            BluetoothDataService.ResponseHandler.onHRCalcMessage -= ServiceMessageHandler_onHRCalcMessage;
            BluetoothDataService.ResponseHandler.onStepCountUpdated -= ResponseHandler_onStepCountUpdated;
            BluetoothDataService.ResponseHandler.onStepRateCalculated -= ResponseHandler_onStepRateCalculated;
            BluetoothDataService.ResponseHandler.onBatteryChargeRecdMessage -= ResponseHandler_onBatteryChargeRecdMessage;
            BluetoothDataService.ResponseHandler.onTrainingEventHappened -= ResponseHandler_onTrainingEventHappened;
            BluetoothDataService.ResponseHandler.onSessionStopped -= ResponseHandler_onSessionStopped;
            BluetoothDataService.ResponseHandler.onSessionTimeLimitReached -= ResponseHandler_onSessionTimeLimitReached;
            BluetoothDataService.ResponseHandler.onDataDecodedMessage -= ResponseHandler_onDataDecodedMessage;
            // If any statement here throws, for example when the connection is already unbound,
            // the rest of the block is skipped and the error is only logged.
            try
            {
                
                trainingFragment.HrDatarequest -= bluetoothDataServiceConnection.Binder.GetHRData;
                bluetoothDataServiceConnection.OnConnected -= BluetoothDataServiceConnection_OnConnected;
                ApplicationContext.UnbindService(bluetoothDataServiceConnection);

            }
            catch (Exception ex)
            {
                Log.Debug(TAG, ex.Message);
            }
            base.OnStop();
        }
        

        private void StartRecording()
        {
            Log.Debug(TAG, "ENTERED StartRecording");
            // The recording itself is started by the service. This screen reacts later through the
            // state-change event.
            bluetoothDataServiceConnection.RunCommand(BluetoothDataServiceCommand.START_RECORDING);
        }

        private void CheckIfRecordingFinished()
        {
            var serviceState = bluetoothDataServiceConnection.GetServiceState();
            // Both finished states, with or without the device still connected, lead to the
            // closing forms.
            if (serviceState == BluetoothDataServiceState.FINISHED ||
                    serviceState == BluetoothDataServiceState.FINISHED_DISCONNECTED)
            {
                InitiateFinishingDialogSequence();
            }
        }

        private void InitiateFinishingDialogSequence()
        {
            // STOP_SERVICE is sent on every call, but the sequence itself starts only once, while
            // sequenceNumber is negative.
            bluetoothDataServiceConnection.RunCommand(BluetoothDataServiceCommand.STOP_SERVICE);

            if (sequenceNumber < 0)
            {
                dialogSequence = dialogSequenceAfter;
                sequenceNumber = 0;

                // Read before StopService unbinds, so the reason still comes from the bound
                // connection.
                SessionStopReasons? stopReason = bluetoothDataServiceConnection.StopReason;

                StopService();

                // When the after-sequence has no applicable step, the activity closes at once.
                // Otherwise OnActivityResult drives the rest and closes it when the steps run out.
                if (!ShowNextActivity(stopReason))
                {
                    this.Finish();
                }
            }
        }

        private void InitiatePrecedingDialogSequence()
        {
            // Starts from the first step every time it is called, whatever sequence was running
            // before.
            sequenceNumber = 0;
            dialogSequence = dialogSequenceBefore;

            // If no before-form applies, the position goes back to -1 so a later finishing
            // sequence can start.
            if (!ShowNextActivity())
            {
                sequenceNumber = -1;
            }
        }

        /// <summary>
        /// Tries entries from sequenceNumber onward until one opens an activity or the array runs
        /// out. It returns true when a form was opened, leaving sequenceNumber just past it. For
        /// example, in the after-sequence with Borg off and a course status other than 5: index 0
        /// opens the summary and returns true with sequenceNumber 1. The next call skips indices 1
        /// and 2, reaches 3 and returns false.
        /// </summary>
        private bool ShowNextActivity(SessionStopReasons? stopReason = null)
        {
            // An out-of-range or unset position means there is nothing to show.
            if (sequenceNumber >= dialogSequence.Length || sequenceNumber < 0)
                return false;

            bool isSuccess;

            do
            {
                isSuccess = true;

                switch (dialogSequence[sequenceNumber])
                {
                    case REQUEST_SHOW_FINISHED:
                        Intent intent = new Intent(Android.App.Application.Context, typeof(TrainingFinishedActivity));

                        Training training = Course.ActiveTraining;
                        int finishState;
                        // DateStart and DateEnd must both be set, or .Value throws. The duration
                        // is sent as seconds in a double.
                        intent.PutExtra(FINISH_EXTRA_ACTUAL_DURATION, (training.DateEnd.Value - training.DateStart.Value).TotalSeconds);
                        if (training.HeartRateMin != null || training.HeartRateMax != null)
                        {
                            // Only sent if either heart-rate limit is set. The fraction becomes a
                            // truncated percentage, so 0.756 gives 75, and a null efficiency gives
                            // -10.
                            intent.PutExtra("efficiency", (int)((double)(training.TrainingEfficiency ?? -0.1) * 100));
                        }
                        // With no target duration the result is FINISH_STATE_UNKNOWN, unless a
                        // stop reason below overrides it.
                        if (training.Duration.HasValue)
                        {
                            bool accomplished;
                            intent.PutExtra(FINISH_EXTRA_TARGET_DURATION, training.Duration.Value);

                            // In a six-minute walk only the walking interval counts. A walk from
                            // 10:00:00 to 10:06:05 is 6.08 minutes, which meets a target of 6. If
                            // either timestamp is missing, the walk is marked failed.
                            if (Course.ActiveTrainingIs6MWT() == 1)
                            {
                                intent.PutExtra("is_smwt", true);

                                if (bluetoothDataServiceConnection.StopWalking != null &&
                                    bluetoothDataServiceConnection.StartWalking != null)
                                {
                                    TimeSpan time = bluetoothDataServiceConnection.StopWalking.Value.Subtract(bluetoothDataServiceConnection.StartWalking.Value);
                                    accomplished = (time.TotalMinutes >= training.Duration.Value);
                                    intent.PutExtra("smwt_time", time.TotalSeconds);
                                }
                                else
                                {
                                    accomplished = false;
                                }
                            }
                            else
                            {
                                // Other trainings compare the whole session length in minutes with
                                // the target.
                                accomplished = (training.DateEnd.Value - training.DateStart.Value).TotalMinutes >= training.Duration.Value;
                            }

                            finishState = accomplished ? FINISH_STATE_ACCOMPLISHED : FINISH_STATE_FAILED;
                        }
                        else
                        {
                            finishState = FINISH_STATE_UNKNOWN;
                        }

                        // Any stop reason replaces the state computed above. Reasons other than
                        // AUTO_STOP and STORAGE_SPACE_RAN_OUT map to UNKNOWN, so ACCOMPLISHED or
                        // FAILED is sent only when StopReason is null.
                        if (stopReason != null)
                        {
                            switch (stopReason)
                            {
                                case SessionStopReasons.AUTO_STOP:
                                    finishState = FINISH_STATE_AUTOSTOPPED;
                                    break;
                                case SessionStopReasons.STORAGE_SPACE_RAN_OUT:
                                    finishState = FINISH_STATE_SPACE_RUNNING_OUT;
                                    break;
                                default:
                                    finishState = FINISH_STATE_UNKNOWN;
                                    break;
                            }
                        }

                        if (Course.ActiveTrainingIs6MWT() == 1)
                        {
                            if (Course.ActiveTraining.Distance != null)
                            {
                                // The stored distance is sent only for six-minute walks that
                                // already have one.
                                intent.PutExtra("smwt_distance", (int)Course.ActiveTraining.Distance);
                            }
                        }

                        intent.SetFlags(ActivityFlags.SingleTop);
                        intent.PutExtra(FINISH_EXTRA_STATE, finishState);

                        // The result returns to OnActivityResult under the same code, and that
                        // code is also the step's entry in dialogSequence.
                        StartActivityForResult(intent, REQUEST_SHOW_FINISHED);
                        break;

                    case REQUEST_BORG_SCALE_AFTER_WALKING:
                        // This Borg step applies only to six-minute walks. Other trainings skip
                        // it.
                        if (Course.ActiveTrainingIs6MWT() == 1)
                        {
                            intent = new Intent(Android.App.Application.Context, typeof(BorgScaleActivity));
                            intent.SetFlags(ActivityFlags.SingleTop);
                            StartActivityForResult(intent, REQUEST_BORG_SCALE_AFTER_WALKING);
                        }
                        else
                        {
                            isSuccess = false;
                        }
                        break;

                    case REQUEST_BORG_SCALE:
                        // Skipped if a Borg value already exists, the course setting is off, or
                        // the training is a six-minute walk. The walk records its Borg value in
                        // the stop-walking sequence instead.
                        bool alreadySet = Course.ActiveTraining.BorgScale != null;

                        if (Repository.GetCourseSettings().Borg == 1 && !alreadySet && Course.ActiveTrainingIs6MWT() != 1)
                        {
                            intent = new Intent(Android.App.Application.Context, typeof(BorgScaleActivity));
                            intent.SetFlags(ActivityFlags.SingleTop);
                            StartActivityForResult(intent, REQUEST_BORG_SCALE);
                        }
                        else
                        {
                            isSuccess = false;
                        }
                        break;

                    case REQUEST_COURSE_CLOSED:
                        // The course-closed notice opens only when the course settings status
                        // equals 5.
                        if (Repository.GetCourseSettings().Status == 5)
                        {
                            intent = new Intent(Android.App.Application.Context, typeof(CourseClosedActivity));
                            intent.SetFlags(ActivityFlags.SingleTop);
                            StartActivityForResult(intent, REQUEST_COURSE_CLOSED);
                        }
                        else
                        {
                            isSuccess = false;
                        }
                        break;

                    case REQUEST_BORG_SCALE_BEFORE:
                        // Depends on the BorgStart course setting and on the server API version
                        // being 9 or higher.
                        if (Repository.GetCourseSettings().BorgStart == 1 && Course.ServerApiVersion >= 9)
                        {
                            intent = new Intent(Android.App.Application.Context, typeof(BorgScaleActivity));
                            intent.SetFlags(ActivityFlags.SingleTop);
                            StartActivityForResult(intent, REQUEST_BORG_SCALE_BEFORE);
                        }
                        else
                        {
                            isSuccess = false;
                        }
                        break;

                    case REQUEST_BP_SPO2_BEFORE:
                        // The before-form asks only for pressure and SpO2. "request_distance" is
                        // false here.
                        if (Course.ActiveTrainingIs6MWT() == 1 && Course.ServerApiVersion >= 9)
                        {
                            intent = new Intent(Android.App.Application.Context, typeof(BPSpO2DistanceActivity));
                            intent.SetFlags(ActivityFlags.SingleTop);
                            intent.PutExtra("request_distance", false);
                            StartActivityForResult(intent, REQUEST_BP_SPO2_BEFORE);
                        }
                        else
                        {
                            isSuccess = false;
                        }
                        break;

                    case REQUEST_BP_SPO2_DISTANCE_AFTER:
                        if (Course.ActiveTrainingIs6MWT() == 1 && Course.ServerApiVersion >= 9)
                        {
                            intent = new Intent(Android.App.Application.Context, typeof(BPSpO2DistanceActivity));
                            intent.SetFlags(ActivityFlags.SingleTop);
                            intent.PutExtra("request_distance", true);
                            // A step count is sent only while the service connection is up.
                            // Otherwise the extra is left out.
                            if (bluetoothDataServiceConnection != null &&
                                bluetoothDataServiceConnection.IsConnected)
                            {
                                intent.PutExtra("steps_number", bluetoothDataServiceConnection.Binder.GetStepsNumber());
                            }
                            StartActivityForResult(intent, REQUEST_BP_SPO2_DISTANCE_AFTER);
                        }
                        else
                        {
                            isSuccess = false;
                        }
                        break;
                }

                // The position advances after every attempt, whether the form opened or was
                // skipped.
                sequenceNumber++;
            }
            while (!isSuccess && sequenceNumber < dialogSequence.Length);

            return isSuccess;
        }

        private void ServiceMessageHandler_onChangeServiceState(BluetoothDataServiceState oldState, BluetoothDataServiceState newState)
        {
            // Each change into RECORDING schedules the preceding forms on the UI thread one second
            // later, and that call restarts the before-sequence from its first step.
            if(newState == BluetoothDataServiceState.RECORDING)
            {
                Task.Delay(1000).ContinueWith(t =>
                {
                    RunOnUiThread(() =>
                    {
                        InitiatePrecedingDialogSequence();
                    });
                });
            }

            // A direct change from RECORDING to FINISHED disconnects the device and starts the
            // closing forms without the delay used by onSessionStopped.
            if (oldState == BluetoothDataServiceState.RECORDING && newState == BluetoothDataServiceState.FINISHED)
            {
                bluetoothDataServiceConnection.RunCommand(BluetoothDataServiceCommand.DISCONNECT);
                InitiateFinishingDialogSequence();
            }
        }

        /// <summary>
        /// Each OK result is copied onto Course.ActiveTraining and saved through
        /// Repository.SaveTraining. Changesets are recorded and queued only when the course link
        /// status is not Offline. Afterwards, the request code's place in the current sequence
        /// decides whether to show the next form, show the same one again, or close the activity.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // True means that running out of steps closes the activity. The before and
            // stop-walking steps set it to false, so the training screen stays open after those
            // sequences. The after-sequence steps leave it true.
            bool isSequenceNumberRowValid = true; // Последовательность
            bool changelogEnabled = Course.GetCourseLinkStatus().Equals(CourseLinkStatus.Offline);
                        

            switch (requestCode)
            {
                case REQUEST_BORG_SCALE_BEFORE:
                    if (resultCode == Result.Ok)
                    {
                        // Start runs before the field changes and Commit after, so the builder
                        // sees the training on both sides of the change. The committed changeset's
                        // Id is queued for ChangelogWorker.
                        ChangesetBuilder csBuilder = new ChangesetBuilder();

                        if (!changelogEnabled)
                            csBuilder.Start(Course.ActiveTraining);

                        // A missing "value" extra stores 0.
                        Course.ActiveTraining.BorgScaleBefore = data.GetIntExtra("value", 0);

                        if (!changelogEnabled)
                            ChangelogWorker.EnqueueWorker(csBuilder.Commit(Course.ActiveTraining.TrainingId, Course.ActiveTraining.Guid, Course.APIKey, null).Id);

                        Repository.SaveTraining(Course.ActiveTraining);
                    }
                    isSequenceNumberRowValid = false;
                    break;

                case REQUEST_BP_SPO2_BEFORE:
                    if (resultCode == Result.Ok)
                    {
                        ChangesetBuilder csBuilder = new ChangesetBuilder();

                        if (!changelogEnabled)
                            csBuilder.Start(Course.ActiveTraining);

                        Course.ActiveTraining.BloodPressureBefore = data.GetStringExtra("value_bp");

                        // -1 is used as the "not given" marker. Only non-negative readings
                        // overwrite the stored SpO2.
                        double spo2 = data.GetDoubleExtra("value_spo2", -1);
                        if (spo2 >= 0) Course.ActiveTraining.SaturationBefore = spo2;

                        if (!changelogEnabled)
                            ChangelogWorker.EnqueueWorker(csBuilder.Commit(Course.ActiveTraining.TrainingId, Course.ActiveTraining.Guid, Course.APIKey, null).Id);
                        
                        Repository.SaveTraining(Course.ActiveTraining);
                    }
                    isSequenceNumberRowValid = false;
                    break;

                case REQUEST_BP_SPO2_DISTANCE_AFTER:
                    if (resultCode == Result.Ok)
                    {
                        ChangesetBuilder csBuilder = new ChangesetBuilder();

                        if (!changelogEnabled)
                            csBuilder.Start(Course.ActiveTraining);

                        Course.ActiveTraining.BloodPressureAfter = data.GetStringExtra("value_bp");

                        double spo2 = data.GetDoubleExtra("value_spo2", -1);
                        if (spo2 >= 0) Course.ActiveTraining.SaturationAfter = spo2;

                        int outVal;
                        // The distance arrives as a string. A null or non-numeric value leaves
                        // Distance as it was.
                        if(Int32.TryParse(data.GetStringExtra("distance"), out outVal))
                        {
                            Course.ActiveTraining.Distance = outVal;
                        }

                        if (!changelogEnabled)
                            ChangelogWorker.EnqueueWorker(csBuilder.Commit(Course.ActiveTraining.TrainingId, Course.ActiveTraining.Guid, Course.APIKey, null).Id);
                       
                        Repository.SaveTraining(Course.ActiveTraining);
                    }
                    isSequenceNumberRowValid = false;
                    break;

                case REQUEST_BORG_SCALE:
                case REQUEST_BORG_SCALE_AFTER_WALKING:
                    if (resultCode == Result.Ok)
                    {
                        ChangesetBuilder csBuilder = new ChangesetBuilder();

                        if (!changelogEnabled)
                            csBuilder.Start(Course.ActiveTraining);

                        Course.ActiveTraining.BorgScale = data.GetIntExtra("value", 0);

                        if (!changelogEnabled)
                            ChangelogWorker.EnqueueWorker(csBuilder.Commit(Course.ActiveTraining.TrainingId, Course.ActiveTraining.Guid, Course.APIKey, null).Id);

                        Repository.SaveTraining(Course.ActiveTraining);
                    }

                    // REQUEST_BORG_SCALE keeps the flag true, so finishing the after-sequence
                    // closes the activity. The walking variant ends the stop-walking sequence and
                    // keeps the screen open.
                    if (requestCode == REQUEST_BORG_SCALE_AFTER_WALKING)
                    {
                        isSequenceNumberRowValid = false; // Последний вопрос
                    }
                    break;

                case REQUEST_SHOW_FINISHED:
                    if (resultCode == Result.Ok)
                    {
                        string comment = data.GetStringExtra("comment");
                        // An empty or missing comment leaves the training untouched and is not
                        // saved.
                        if (!String.IsNullOrEmpty(comment))
                        {
                            ChangesetBuilder csBuilder = new ChangesetBuilder();

                            if (!changelogEnabled)
                                csBuilder.Start(Course.ActiveTraining);

                            Course.ActiveTraining.Comment = comment;

                            if (!changelogEnabled)
                                ChangelogWorker.EnqueueWorker(csBuilder.Commit(Course.ActiveTraining.TrainingId, Course.ActiveTraining.Guid, Course.APIKey, null).Id);

                            Repository.SaveTraining(Course.ActiveTraining);
                        }
                    }
                    break;

                case REQUEST_COURSE_CLOSED:
                    // The course is cleared whatever result the notice returned.
                    Course.ClearCourse(false, true);
                    break;
            }

            // Results whose code is not in the current sequence do nothing further. dialogSequence
            // must be non-null by the time this runs.
            if (dialogSequence.Contains(requestCode))
            {
                // A cancelled form is shown again. The position is reset to that form's index, so
                // cancelling the starting Borg scale (index 1 of the before-sequence) reopens it,
                // as long as its condition still holds.
                if (resultCode == Result.Canceled)
                {
                    //Обрыв
                    sequenceNumber = Array.IndexOf(dialogSequence, requestCode);
                    ShowNextActivity();
                }
                else
                {
                    // Moves to the next applicable step. If there is none, the position returns to
                    // -1, and for after-sequence steps the activity closes.
                    bool isSuccess = ShowNextActivity();
                    if (!isSuccess)
                        sequenceNumber = -1;
                    if (!isSuccess && isSequenceNumberRowValid)
                        this.Finish();
                }
            }
        }

        /// <summary>
        /// Builds and shows a non-cancelable dialog with the progress layout. The caller gets it
        /// back and must dismiss it.
        /// </summary>
        private AndroidX.AppCompat.App.AlertDialog createProgressDialog()
        {
            var dialogBuilder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
            dialogBuilder.SetCancelable(false);
            dialogBuilder.SetView(Resource.Layout.progress_dialog);
            var dialog = dialogBuilder.Create();
            dialog.Show();
            return dialog;
        }

        /// <summary>
        /// Wired to the fragment's stop button and called on EMULATION_FINISHED and
        /// RECONNECT_STOPPED. The closing forms follow later, once the service reports FINISHED or
        /// a session stop.
        /// </summary>
        public void RunStop(object sender = null, EventArgs e = null)
        {
            bluetoothDataServiceConnection.RunCommand(BluetoothDataServiceCommand.STOP_RECORDING);
        }

        private void TrainingFragment_SMWTEnded(object sender, EventArgs e)
        {
            // The local stop time is set before the event is logged and the forms open, so
            // GetDurationSpan and the finished summary can use it.
            bluetoothDataServiceConnection.StopWalking = DateTime.Now;
            bluetoothDataServiceConnection.Binder.EnterEvent(ECGMomentTypeEnum.eventStopWalking, DateTime.Now.ToString());
            InitiateStopWalkingDialogSequence();
        }

        private void ResponseHandler_onDurationUpdateMessage(int trainingDurationInSeconds, int durationInMinutesTotal)
        {
            TimeSpan? durationTotalSpan;
            TimeSpan durationSpan = new TimeSpan();

            // Minutes are converted to seconds, so 30 becomes 1800 and shows as 30:00.
            durationInMinutesTotal *= 60; // dirty, but почти у всех тренировок duration это кол-во секунд.

            if (Course.ActiveTraining != null)
            {
                bool is6MWT = Course.ActiveTrainingIs6MWT() == 1;
                // Whenever an active training exists, its DateStart must be set. It is converted
                // to local time to match StartWalking and StopWalking, which are compared with
                // DateTime.Now.
                DateTime startTraining = Course.ActiveTraining.DateStart.Value.ToLocalTime();

                durationTotalSpan = GetDurationTotalSpan(durationInMinutesTotal, is6MWT);
                durationSpan = GetDurationSpan(trainingDurationInSeconds, is6MWT, startTraining);

                if (bluetoothDataServiceConnection.IsConnected)
                {
                    // For a six-minute walk the start-walking button shows once more than 30
                    // seconds have passed and walking has not started. At 31 s it appears; at 30 s
                    // it does not.
                    bool isStartWalkingBtnWasShownPreviously = is6MWT && !bluetoothDataServiceConnection.StartWalking.HasValue && (trainingDurationInSeconds > 30);
                    trainingFragment.SetStartWalkingBtnVisibility(isStartWalkingBtnWasShownPreviously);
                }
            }
            else
            {
                durationTotalSpan = GetDurationTotalSpan(durationInMinutesTotal, false);
                durationSpan = GetDurationSpan(trainingDurationInSeconds);
            }

            if (bluetoothDataServiceConnection.IsConnected)
            {
                if (bluetoothDataServiceConnection.StartWalking.HasValue)
                {
                    // This handler runs on every duration update. The flag, also set inside
                    // InitiateStopWalkingDialogSequence, makes the stop-walking forms start only
                    // once, as soon as six minutes have passed since walking began.
                    if ((DateTime.Now - bluetoothDataServiceConnection.StartWalking.Value).TotalMinutes >= 6 && !bluetoothDataServiceConnection.StopWalkingDialogsStarted)
                    {
                        bluetoothDataServiceConnection.StopWalkingDialogsStarted = true;
                        InitiateStopWalkingDialogSequence();
                    }
                }
            }

            // Reads the phone battery level when the elapsed seconds are a multiple of 60,
            // starting at 0.
            if (trainingDurationInSeconds % 60 == 0) // Every minute
            {
                UpdateBatteryLevel();
            }

            // The third value is the raw elapsed time, without the six-minute-walk adjustments
            // applied to durationSpan.
            RunOnUiThread(() => trainingFragment.UpdateDuration(durationSpan, durationTotalSpan, GetDurationSpan(trainingDurationInSeconds)));
        }

        /// <summary>
        /// Total time shown on screen. For a six-minute walk it is 6 minutes while a walk is under
        /// way and under six minutes old, and 30 seconds otherwise. Other trainings use the given
        /// seconds, or null when they are not positive.
        /// </summary>
        public TimeSpan? GetDurationTotalSpan(int durationTotal, bool is6MWT)
        {
            if (is6MWT)
            {
                if (bluetoothDataServiceConnection.IsConnected && bluetoothDataServiceConnection.StartWalking != null 
                    && (DateTime.Now - bluetoothDataServiceConnection.StartWalking.Value).TotalMinutes < 6 
                    && bluetoothDataServiceConnection.StopWalking == null)
                {
                    return new TimeSpan(0, 6, 0);
                }
                return new TimeSpan(0, 0, 30);
            }
            else if (durationTotal > 0)
            {
                return TimeSpan.FromSeconds(durationTotal);
            }

            return null;
        }

        /// <summary>
        /// For a six-minute walk, the time before walking (and after six minutes of walking) is
        /// taken off the elapsed time. Example: training started 10:00:00 and walking 10:00:40. At
        /// 100 s this gives 60 s. At 430 s with no stop it gives 430 − 40 − 360 = 30 s. After a
        /// stop at 10:06:40, at 420 s it gives 420 − 400 = 20 s.
        /// </summary>
        public TimeSpan GetDurationSpan(int duration, bool is6MWT, DateTime startTraining)
        {
            TimeSpan durationSpan = TimeSpan.FromSeconds(duration);

            if (is6MWT && bluetoothDataServiceConnection.IsConnected)
            {
                if (bluetoothDataServiceConnection.StartWalking != null)
                {
                    DateTime startWalking = bluetoothDataServiceConnection.StartWalking.Value;

                    if (bluetoothDataServiceConnection.StopWalking != null)
                    {
                        TimeSpan whileResting = bluetoothDataServiceConnection.StopWalking.Value.Subtract(startTraining);
                        return durationSpan.Subtract(whileResting);
                    }

                    TimeSpan whileResting2 = startWalking.Subtract(startTraining);

                    if ((DateTime.Now - startWalking).TotalMinutes < 6)
                    {
                        return durationSpan.Subtract(whileResting2);
                    }
                    else
                    {
                        return durationSpan.Subtract(whileResting2).Subtract(TimeSpan.FromMinutes(6));
                    }
                }
            }

            return durationSpan;
        }

        /// <summary>
        /// Elapsed seconds as a TimeSpan with no adjustment.
        /// </summary>
        public TimeSpan GetDurationSpan(int duration)
        {
            return TimeSpan.FromSeconds(duration);
        }

        void InitiateStopWalkingDialogSequence()
        {
            // Setting the flag here keeps the duration handler from starting the same sequence
            // again, whether this call came from the walk-ended button or from the six-minute
            // check.
            bluetoothDataServiceConnection.StopWalkingDialogsStarted = true;
            sequenceNumber = 0;
            dialogSequence = dialogSequenceStopWalking;

            if (!ShowNextActivity())
            {
                sequenceNumber = -1;
            }
        }

        private void ServiceMessageHandler_onHRCalcMessage(int hrValue)
        {
            // Unlike the other handlers, this one calls the fragment directly, on whatever thread
            // raised the event.
            trainingFragment.OnCalcHR(hrValue);
        }

        private void ResponseHandler_onStepCountUpdated(int stepCount)
        {
            RunOnUiThread(() => trainingFragment.UpdateStepCount(stepCount));
        }

        private void ResponseHandler_onStepRateCalculated(int stepRate)
        {
            RunOnUiThread(() => trainingFragment.UpdateStepRate(stepRate));
        }

        private void ResponseHandler_onBatteryChargeRecdMessage(int chargeLevel)
        {
            RunOnUiThread(() => trainingFragment.UpdateDeviceChargeLevel(chargeLevel));
        }

        private void UpdateBatteryLevel()
        {
            // The 0–1 charge fraction becomes a truncated percentage, so 0.874 gives 87.
            int batteryLevel = (int)(Battery.ChargeLevel * 100);
            RunOnUiThread(() => trainingFragment.UpdatePhoneChargeLevel(batteryLevel));
        }

        private void ResponseHandler_onTrainingEventHappened(TrainingEvent trainingEvent, string data)
        {
            // Event kinds not listed here are ignored.
            switch (trainingEvent)
            {
                case TrainingEvent.RECONNECT_TRIAL_FAILED:
                    onReconnectTrialFailed();
                    break;
                case TrainingEvent.RECONNECT_STOPPED:
                    onReconnectStopped();
                    break;
                case TrainingEvent.EPISODE_DETECTED:
                    onEpisodeDetected(data);
                    break;
                case TrainingEvent.HR_TOO_LOW:
                    onLowHR();
                    break;
                case TrainingEvent.HR_TOO_HIGH:
                    onHighHR();
                    break;
                case TrainingEvent.HIGH_LOAD:
                    onHighLoad();
                    break;
                case TrainingEvent.ELECTRODE_BREAK:
                    onElectrodeBreak(data);
                    break;
                case TrainingEvent.ELECTRODE_BREAK_RESOLVED:
                    onElectrodeBreakResolved(data);
                    break;
                case TrainingEvent.DEVICE_DISCONNECTED:
                    onDeviceBreak();
                    break;
                case TrainingEvent.DEVICE_RECONNECTED:
                    onDeviceReconnected();
                    break;
                case TrainingEvent.EMULATION_FINISHED:
                    RunStop();
                    break;
                default:
                    break;
            }
        }
        void onReconnectTrialFailed()
        {
            var textReconnF = Resources.GetText(Resource.String.ErrorTextReconnF);
        }

        void onReconnectStopped()
        {
            RunStop();
        }

        void onEpisodeDetected(string data)
        {
            var textEpisodeDetected = Resources.GetText(Resource.String.EventDescriptionEpisodeDetected);
            // The null-conditional calls here and below skip the update if the fragment reference
            // is null.
            RunOnUiThread(() => trainingFragment?.ShowRedEvent(data));
        }

        void onLowHR()
        {
            var textLowHR = Resources.GetText(Resource.String.EventDescriptionHRTooLow);
            RunOnUiThread(() => trainingFragment?.ShowIncreaseRate());
        }

        void onHighHR()
        {
            var textHighHR = Resources.GetText(Resource.String.EventDescriptionHRTooHigh);
            RunOnUiThread(() => trainingFragment?.ShowHighLoad());
        }

        void onHighLoad()
        {
            var textHighLoad = Resources.GetText(Resource.String.EventDescriptionEpisodeDetected);
            RunOnUiThread(() => trainingFragment?.ShowHighLoad());
        }

        void onElectrodeBreak(string data)
        {
            RunOnUiThread(() => trainingFragment?.ShowElectrodeBreak(data));
        }

        void onElectrodeBreakResolved(string data)
        {
            RunOnUiThread(() => trainingFragment?.ShowElectrodeBreak(data));
        }

        void onDeviceBreak()
        {
            RunOnUiThread(() => trainingFragment?.ShowDeviceDisconnected());
        }

        void onDeviceReconnected()
        {
            RunOnUiThread(() => trainingFragment?.ShowDeviceReconnected());
        }

        protected override void OnPause()
        {
            // The receiver registered in OnResume is released here and the field cleared, so the
            // next OnResume registers a fresh one.
            base.OnPause();
            Log.Debug(TAG, "Activity has been paused");

            if (firebaseBroadcastReceiver != null)
            {
                BaseContext.UnregisterReceiver(firebaseBroadcastReceiver);
                firebaseBroadcastReceiver = null;
            }

            // The finishing cleanup runs only when the activity is actually being closed, not when
            // it is just paused.
            if (IsFinishing)
            {
                ProcessFinishing();
            }
        }

        /// <summary>
        /// If the service is still recording when the screen closes, a preference flag records
        /// that. The connection is then unbound. Because OnStop and StopService also unbind, this
        /// call may find nothing registered, and its exception is ignored.
        /// </summary>
        private void ProcessFinishing()
        {
            Log.Debug(TAG, "ProcessFinishing");

            if (bluetoothDataServiceConnection != null && bluetoothDataServiceConnection.IsConnected)
            {
                Log.Debug(TAG, string.Format("before unbind, service state {0}", bluetoothDataServiceConnection.GetServiceState().ToString()));

                if (bluetoothDataServiceConnection.GetServiceState() == BluetoothDataServiceState.RECORDING)
                {
                    Preferences.Set(Resources.GetString(Resource.String.bleservice_isrecording), true);
                }
                try
                {
                    ApplicationContext.UnbindService(bluetoothDataServiceConnection);
                }
                catch (Exception)
                {
                    //Eat
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Detaches the handlers OnCreate attached to this fragment instance.
            trainingFragment.OnStopBtnClick -= RunStop;
            trainingFragment.SMWTEnded -= TrainingFragment_SMWTEnded;
            Log.Debug(TAG, "Activity has been destroyed");
        }

        /// <summary>
        /// Unbinds first and then stops the service, both through ApplicationContext. If unbinding
        /// throws, StopService is not called and the message is only logged.
        /// </summary>
        void StopService()
        {
            try
            {
                ApplicationContext.UnbindService(bluetoothDataServiceConnection);
                ApplicationContext.StopService(regService);
            }
            catch (Exception e)
            {
                Log.Debug(TAG, "In TrainingActivity.StopService: " + e.Message);
            }
        }

        /// <summary>
        /// Asks the bound connection for the service state. The connection must already exist,
        /// which OnStart ensures.
        /// </summary>
        public bool isRecordingNow()
        {
            return bluetoothDataServiceConnection.GetServiceState() == BluetoothDataServiceState.RECORDING;
        }

        public bool FocusInChat()
        {
            // False when the fragment is not set. Otherwise the answer comes from the fragment.
            return trainingFragment != null && trainingFragment.FocusInChat();
        }

        public void RenewChat()
        {
            // Chat refreshes are posted to the UI thread and skipped when the fragment is null.
            RunOnUiThread(() => trainingFragment?.UpdateChat());
        }
    }
}
