/*
 * Runs as an Android foreground service that connects to the ECG device chosen in preferences, or
 * builds an emulator from a recorded file, and moves it through a state machine driven by
 * RunCommand. The shown paths into recording are connect or emulation, which create _device and a
 * TrainingController, then StartRecord from CONNECTED; preparing, which runs from CONNECTED or
 * RECONNECTED, subscribes to device events and starts a timer that watches for silence. Each
 * transition goes through ChangeState, which posts CHANGE_STATE through a Messenger wrapped around
 * the static ResponseHandler. Events from that handler refresh the foreground notification, end
 * the session on auto-stop or low storage, and start or stop location updates. A ping receiver
 * answers with the current state.
 */
using Microcharts;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using Xamarin.Essentials;
using static ECGSmartTrainer.ServiceMessageHandler;

namespace ECGSmartTrainer
{
    [Service(
        Name = "com.melravex.ecgsmarttrainer.BluetoothDataService",
        ForegroundServiceType = ForegroundService.ConnectedDevice | ForegroundService.Location,
        Exported = false)]
    public class BluetoothDataService : Service, IBluetoothDataService, ITrainingMessenger, ILocationListener
    {
        #region helper classes
        /// <summary>
        /// Answers ping broadcasts with a pong that reports the owning service's state.
        /// </summary>
        [BroadcastReceiver(Enabled = true, Exported = false)]
        [IntentFilter(new[] { ACTION_PING })]
        private class PingBroadcastReceiver : BroadcastReceiver
        {
            private BluetoothDataService _service;
            // Instances made through this constructor have no service, so OnReceive logs the ping
            // and returns without replying.
            public PingBroadcastReceiver() { }
            public PingBroadcastReceiver(BluetoothDataService service)
            {
                _service = service;
            }
            public override void OnReceive(Context context, Intent intent)
            {
                Log.Debug("BDS", "Ping");
                if (_service == null)
                    return;

                // The reply is limited to this app's package and carries the state's enum name in
                // the "state" extra.
                Intent pongIntent = new Intent(BluetoothDataService.ACTION_PONG);
                pongIntent.SetPackage(_service.BaseContext.PackageName);
                pongIntent.PutExtra("state", _service.GetServiceState().ToString());
                _service.BaseContext.SendBroadcast(pongIntent);
            }
        }
        #endregion

        public const string REG_CHANNEL_ID = "REG_CHANNEL_ID";
        /// <summary>
        /// Every foreground notification of the service uses this one id, so each StartForeground
        /// call replaces the content shown before it.
        /// </summary>
        public const int REG_SERVICE_NOTIFICATION_ID = 31716;
        public const string MESSENGER_OBJECT = "MESSENGER_OBJECT";

        private readonly string TAG = "BluetoothDataService";
        private PowerManager.WakeLock _wakeLock;
        private BluetoothDataServiceState _state = BluetoothDataServiceState.JUST_STARTED;
        private ECGDevice _device;
        private TrainingController _trainingController;

        private LocationManager _locationManager;
        private string _locationProvider;

        /// <summary>
        /// Static and bound to the main looper, so it outlives each service instance. It receives
        /// every message this service posts through _messenger and exposes the events subscribed in
        /// OnCreate; its SecondsWithoutUpdate counter is shared the same way.
        /// </summary>
        public static ServiceMessageHandler ResponseHandler = new ServiceMessageHandler(Looper.MainLooper);
        /// <summary>
        /// The last heart rate and duration texts are cached so that a notification rebuilt for one
        /// of them keeps the other; "-" and "" show before any update arrives.
        /// </summary>
        private string lastHRVal = "-";
        private string lastDurationVal = "";
        private const int DEVICE_RECONNECTIONG_TIME = 100;
        private const string SERVICE_STATE_PREF = "service_is_running";

        /// <summary>
        /// Set only by the auto-stop and storage handlers before they stop recording; StopRecord
        /// itself never sets it.
        /// </summary>
        private SessionStopReasons? _stopReason = null;
        private bool _timeLimitReached = false;
        public SessionStopReasons? StopReason => _stopReason;
        public bool TimeLimitReached => _timeLimitReached;

        private Messenger _messenger;
        private System.Timers.Timer _timer;
        private bool _trackLocation = false;
        public BluetoothDataBinder Binder { get; private set; }
        /// <summary>
        /// Forwards to the training controller. Before a controller exists the getter yields null
        /// and the setter does nothing; StopWalkingTime below works the same way.
        /// </summary>
        public DateTime? StartWalkingTime
        {
            get => _trainingController?.StartWalkingTime;
            set
            {
                if (_trainingController != null)
                    _trainingController.StartWalkingTime = value;
            }
        }
        public DateTime? StopWalkingTime
        {
            get => _trainingController?.StopWalkingTime;
            set
            {
                if (_trainingController != null)
                    _trainingController.StopWalkingTime = value;
            }
        }
        public bool StopWalkingDialogsStarted { get; set; } = false;

        public override void OnCreate()
        {
            base.OnCreate();

            _state = BluetoothDataServiceState.JUST_STARTED;
            Log.Debug(TAG, "OnCreate recording service");
            // The messenger wraps ResponseHandler, so every SendMessage call is delivered on the
            // main looper, whatever thread it was made on.
            _messenger = new Messenger(ResponseHandler);
            // The handler is static, so each subscription made here must be undone in OnDestroy,
            // or a destroyed instance would keep receiving events.
            ResponseHandler.onTrainingAutoStop += ResponseHandler_onTrainingAutoStop;
            ResponseHandler.onSessionTimeLimitReached += ResponseHandler_onSessionTimeLimitReached;
            ResponseHandler.onHRCalcMessage += ResponseHandker_onHRCalc;
            ResponseHandler.onStopWalkingEvent += ResponseHandler_onStopWalkingEvent;
            ResponseHandler.onSpaceRunningOut += ResponseHandler_onSpaceRanOut;
            ResponseHandler.onDurationUpdateMessage += ResponseHandler_onDurationUpdateMessage;
            ResponseHandler.onStartLocationTracking += ResponseHandler_onStartLocationTracking;
            ResponseHandler.onStopLocationTracking += ResponseHandler_onStopLocationTracking;

            this.btStateReceiver = new BTStateReceiver();
            var btFilter = new IntentFilter(BluetoothAdapter.ActionStateChanged);

            // From Android 13 the receiver is registered as not exported through ContextCompat;
            // older versions use the plain overload.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                ContextCompat.RegisterReceiver(this.BaseContext, this.btStateReceiver, btFilter, ContextCompat.ReceiverNotExported);
            else
                RegisterReceiver(this.btStateReceiver, btFilter);

            // Sends the first CHANGE_STATE message, from JUST_STARTED to IDLE.
            ChangeState(BluetoothDataServiceState.IDLE);
        }

        /// <summary>
        /// Rebuilds the recording notification from the cached heart rate and duration texts.
        /// Calling StartForeground again with the same id replaces the shown notification, and from
        /// Android 13 the foreground type is passed as well.
        /// </summary>
        private void UpdateNotification()
        {
            var notification = NotificationHelper.Instance.MakeRecordingNotification(lastHRVal, lastDurationVal);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                StartForeground(REG_SERVICE_NOTIFICATION_ID, notification, GetForegroundServiceType());
            else
                StartForeground(REG_SERVICE_NOTIFICATION_ID, notification);
        }

        /// <summary>
        /// Called for each duration message. It converts the raw seconds and planned minutes
        /// through GetDuration into the text shown in the notification.
        /// </summary>
        private void ResponseHandler_onDurationUpdateMessage(int durationInSec, int plannedDurationInMin)
        {
            (var actualDuration, var plannedDuration) = GetDuration(durationInSec, plannedDurationInMin);
            lastDurationVal = TrainingFragment.GetDurationText(actualDuration, plannedDuration);
            UpdateNotification();
        }

        /// <summary>
        /// Requests updates from the GPS provider every 1 s and from the network and passive
        /// providers every 5 s, each with a 1 m minimum distance and this service as listener. Each
        /// request sits in its own try, so one failing provider does not stop the others. If the
        /// device has no GPS provider, none is requested and a toast is shown instead.
        /// </summary>
        private void ResponseHandler_onStartLocationTracking(object sender, EventArgs e)
        {
            _trackLocation = true;
            this._locationManager = (LocationManager)GetSystemService(LocationService);
            this._locationProvider = LocationManager.GpsProvider;
            if (this._locationManager.AllProviders.Contains(_locationProvider))
            {
                try
                {
                    this._locationManager.RequestLocationUpdates(_locationProvider, 1 * 1000, 1, this);
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, ex.Message);
                }
                try
                {
                    this._locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 5 * 1000, 1, this);
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, ex.Message);
                }
                try
                {
                    this._locationManager.RequestLocationUpdates(LocationManager.PassiveProvider, 5 * 1000, 1, this);
                }
                catch (Exception ex)
                {
                    Log.Error(TAG, ex.Message);
                }
            }
            else
            {
                Toast.MakeText(this, Resources.GetString(Resource.String.AccessProvider), ToastLength.Long).Show();
            }
        }

        private void ResponseHandler_onStopLocationTracking(object sender, EventArgs e)
        {
            // With no location manager yet, the call is skipped.
            this._locationManager?.RemoveUpdates(this);
        }

        /// <summary>
        /// Returns the elapsed time and optional target shown in the notification. For 6MWT
        /// trainings both depend on the walking times read through Binder and on
        /// Course.ActiveTraining.DateStart, which those times are measured against after conversion
        /// to UTC. Other trainings show the raw duration and the planned minutes.
        /// </summary>
        private (TimeSpan actual, TimeSpan? planned) GetDuration(int durationInSec, int plannedDurationInMin)
        {
            TimeSpan? planned = null;
            TimeSpan trainingDurationInSecs = TimeSpan.FromSeconds(durationInSec);
            TimeSpan actual;
            if (Course.ActiveTrainingIs6MWT() == 1)
            {
                // Planned is 6 minutes while walking has started, has not stopped and began under
                // 6 minutes ago. In every other case, including before walking starts, it is 30
                // seconds.
                if (Binder?.StartWalkingTime != null && Binder.StopWalkingTime == null && (DateTime.Now - Binder.StartWalkingTime.Value).TotalMinutes < 6.0)
                    planned = new TimeSpan(0, 6, 0);
                else
                    planned = new TimeSpan(0, 0, 30);

                if (Binder?.StartWalkingTime != null)
                {
                    DateTime startWalkingTime = Binder.StartWalkingTime.Value;
                    if (Binder.StopWalkingTime != null)
                    {
                        DateTime stopWalkingTime = Binder.StopWalkingTime.Value;
                        stopWalkingTime = stopWalkingTime.ToUniversalTime();
                        // Actual becomes the time since walking stopped. Example: DateStart at
                        // 10:00, stop at 10:08, training duration 8 min 30 s: 8:30 minus 8:00
                        // gives 30 s.
                        var testDuration = (stopWalkingTime - Course.ActiveTraining.DateStart.Value);
                        actual = trainingDurationInSecs.Subtract(testDuration);                        
                    }                        
                    else
                    {
                        // walkTime is the gap from DateStart to the start of walking. Example:
                        // walking starts at 2 min and the duration is 5 min, so actual is 3 min
                        // against a planned 6. After 6 minutes of walking, at a duration of 8 min
                        // 10 s, 8:10 minus 2:00 minus 6:00 gives 10 s against a planned 30 s.
                        DateTime currTime = startWalkingTime.ToUniversalTime();
                        var walkTime = currTime.Subtract(Course.ActiveTraining.DateStart.Value);
                        actual = (DateTime.Now - startWalkingTime).TotalMinutes < 6.0 ?
                            trainingDurationInSecs.Subtract(walkTime) :
                            trainingDurationInSecs.Subtract(walkTime).Subtract(TimeSpan.FromMinutes(6));
                    }
                }
                else    // StartWalkingTime == null
                {
                    actual = TimeSpan.FromSeconds(durationInSec);
                }
            }
            else
            {
                // Example: 125 s with 10 planned minutes gives 2:05 of 10:00. Zero or negative
                // planned minutes leave planned null.
                if (plannedDurationInMin > 0)
                {
                    planned = TimeSpan.FromMinutes(plannedDurationInMin);
                }
                actual = TimeSpan.FromSeconds(durationInSec);
            }
                

            return (actual, planned);
        }

        #region ITrainingController implementation
        public int GetECGChannelsCount()
        {
            return TrainingController.GetECGChannelsCount(_device);
        }

        public int GetSamplingFrequency()
        {
            // Callers may ask before any device exists; 250 is returned until connect or emulation
            // creates one.
            if (_device == null)
                return 250;

            return (int)_device.SamplingFrequency;
        }

        /// <summary>
        /// Low storage ends the session. The stop reason is recorded before StopRecord, so
        /// StopReason is already set when SESSION_STOPPED is sent, and the foreground notification
        /// is swapped for the finished one. StopRecord is async void, so SESSION_STOPPED can go out
        /// before the FINISHED state change.
        /// </summary>
        private void ResponseHandler_onSpaceRanOut(object sender, EventArgs e)
        {
            _stopReason = SessionStopReasons.STORAGE_SPACE_RAN_OUT;
            StopRecord();
            SendMessage(TrainingMessage.SESSION_STOPPED, (int)SessionStopReasons.STORAGE_SPACE_RAN_OUT);

            var notification = NotificationHelper.Instance.MakeRecordingFinishedNotification();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                StartForeground(REG_SERVICE_NOTIFICATION_ID, notification, GetForegroundServiceType());
            else
                StartForeground(REG_SERVICE_NOTIFICATION_ID, notification);
        }

        /// <summary>
        /// Needs Binder, which exists only after OnBind. The stop time is stored through
        /// StopWalkingTime, which drops it when there is no training controller.
        /// </summary>
        private void ResponseHandler_onStopWalkingEvent(object sender, EventArgs e)
        {
            StopWalkingTime = DateTime.Now;
            Binder.EnterEvent(ECGMomentTypeEnum.eventStopWalking, DateTime.Now.ToString());
            MakeNotificationStopWalking();
        }

        /// <summary>
        /// Only flags the limit and warns the user; recording is not stopped here.
        /// </summary>
        private void ResponseHandler_onSessionTimeLimitReached(int timeLimitInSeconds)
        {
            _timeLimitReached = true;
            MakeNotificationTimeLimitReached();
        }

        /// <summary>
        /// Same sequence as the storage handler, with AUTO_STOP as the reason.
        /// </summary>
        private void ResponseHandler_onTrainingAutoStop(object sender, EventArgs e)
        {
            _stopReason = SessionStopReasons.AUTO_STOP;
            StopRecord();
            SendMessage(TrainingMessage.SESSION_STOPPED, (int)SessionStopReasons.AUTO_STOP);

            var notification = NotificationHelper.Instance.MakeRecordingFinishedNotification();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                StartForeground(REG_SERVICE_NOTIFICATION_ID, notification, GetForegroundServiceType());
            else
                StartForeground(REG_SERVICE_NOTIFICATION_ID, notification);
        }

        /// <summary>
        /// Each heart-rate value refreshes the notification and keeps the latest duration text.
        /// </summary>
        private void ResponseHandker_onHRCalc(int hrVal)
        {
            lastHRVal = hrVal.ToString();
            UpdateNotification();
        }

        /// <summary>
        /// EnterSpO2 and EnterEvent need a training controller, which ConnectAsync or
        /// InitEmulationAsync creates. Unlike the getters below, they do not check for null.
        /// </summary>
        public void EnterSpO2(double value)
        {
            _trainingController.EnterSpO2(value);
        }

        public void EnterEvent(ECGMomentTypeEnum eventType, string value)
        {
            _trainingController.EnterEvent(eventType, value);
        }

        /// <summary>
        /// Before a controller exists these return an empty string and zero.
        /// </summary>
        public string GetHRData(int offset = 0)
        {
            return _trainingController?.GetHRData(offset) ?? "";
        }

        public int GetStepsNumber()
        {
            return _trainingController?.GetStepsNumber() ?? 0;
        }
        #endregion

        /// <summary>
        /// Each start command resets the state to JUST_STARTED and then reports a change to IDLE,
        /// whatever the state was before. It returns Sticky so the system may recreate the service
        /// after killing it.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            _state = BluetoothDataServiceState.JUST_STARTED;
            var notification = NotificationHelper.Instance.MakeRegNotification();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                StartForeground(REG_SERVICE_NOTIFICATION_ID, notification, GetForegroundServiceType());
            else
                StartForeground(REG_SERVICE_NOTIFICATION_ID, notification);

            // A new ping receiver is registered on each start command, so the one from an earlier
            // start is unregistered first; OnDestroy unregisters the last one stored here.
            if (pingReceiver != null)
                this.BaseContext.UnregisterReceiver(pingReceiver);
            pingReceiver = new PingBroadcastReceiver(this);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                ContextCompat.RegisterReceiver(this.BaseContext, pingReceiver, new IntentFilter(ACTION_PING), ContextCompat.ReceiverNotExported);
            else
                RegisterReceiver(pingReceiver, new IntentFilter(ACTION_PING));

            ChangeState(BluetoothDataServiceState.IDLE);
            // The partial wake lock keeps the CPU running while the screen is off. It is created
            // once and reused by later start commands.
            PowerManager powerManager = (PowerManager)GetSystemService(PowerService);
            _wakeLock ??= powerManager.NewWakeLock(WakeLockFlags.Partial, "BluetoothDataServiceWakeLock");
            // One lock serves every start command. It is not reference counted, so repeated start
            // commands that call Acquire are all undone by the single Release in OnDestroy.
            _wakeLock?.SetReferenceCounted(false);
            _wakeLock?.Acquire();

            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// ConnectedDevice is always claimed. Location is added only with location permission, so
        /// the declared type never asks for location without it.
        /// </summary>
        private ForegroundService GetForegroundServiceType()
        {
            var foregroundServiceType = ForegroundService.ConnectedDevice;
            if (PermissionUtils.HasLocationPermissions(this))
                foregroundServiceType |= ForegroundService.Location;

            return foregroundServiceType;
        }

        internal void UserEventEmmited()
        {
            _trainingController?.AddUserEvent();
        }

        /// <summary>
        /// Each bind makes a new binder, and OnRebind does the same. OnUnbind returning true makes
        /// the system call OnRebind rather than OnBind for later binds.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            Log.Debug(TAG, "OnBind recording service");
            Binder = new BluetoothDataBinder(this);
            return Binder;
        }

        public override void OnRebind(Intent intent)
        {
            Log.Debug(TAG, "OnRebind recording service");
            base.OnRebind(intent);
            Binder = new BluetoothDataBinder(this);
        }

        public override bool OnUnbind(Intent intent)
        {
            Log.Debug(TAG, "OnUnbind recording service");
            return true;
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            // Removes the foreground notification when the app's task is removed; the service
            // itself is not stopped here.
            StopForeground(StopForegroundFlags.Remove);
            Log.Debug(TAG, "OnTaskRemoved for recording service");
            base.OnTaskRemoved(rootIntent);
        }

        public override void OnTrimMemory([GeneratedEnum] TrimMemory level)
        {
            Log.Debug(TAG, "OnTrim memory recording service");
            base.OnTrimMemory(level);
        }

        /// <summary>
        /// Undoes what OnCreate and OnStartCommand set up: the wake lock, the timer, both
        /// receivers, every handler subscription and the location updates.
        /// </summary>
        public override void OnDestroy()
        {
            if (_wakeLock != null && _wakeLock.IsHeld)
                _wakeLock.Release();
            _timer?.Dispose();

            if (pingReceiver != null)
                this.BaseContext.UnregisterReceiver(pingReceiver);

            if (btStateReceiver != null)
                this.BaseContext.UnregisterReceiver(btStateReceiver);

            ResponseHandler.onTrainingAutoStop -= ResponseHandler_onTrainingAutoStop;
            ResponseHandler.onSessionTimeLimitReached -= ResponseHandler_onSessionTimeLimitReached;
            ResponseHandler.onHRCalcMessage -= ResponseHandker_onHRCalc;
            ResponseHandler.onSpaceRunningOut -= ResponseHandler_onSpaceRanOut;
            ResponseHandler.onStopWalkingEvent -= ResponseHandler_onStopWalkingEvent;
            ResponseHandler.onDurationUpdateMessage -= ResponseHandler_onDurationUpdateMessage;
            ResponseHandler.onStartLocationTracking -= ResponseHandler_onStartLocationTracking;
            ResponseHandler.onStopLocationTracking -= ResponseHandler_onStopLocationTracking;
            this._locationManager?.RemoveUpdates(this);

            Log.Debug(TAG, "OnDestroy recording service");
            base.OnDestroy();
        }

        #region background service commands implementation
        /// <summary>
        /// Every transition passes through here. It writes true to the service state preference,
        /// logs, and sends CHANGE_STATE with the old state in Arg1 and the new one in Arg2.
        /// </summary>
        private void ChangeState(BluetoothDataServiceState newState)
        {
            var oldState = _state;
            _state = newState;
            Log.Debug(TAG, $"Change state from {oldState} to {newState}");
            Preferences.Set(Resources.GetString(Resource.String.SERVICE_STATE_PREF), true);
            SendMessage(TrainingMessage.CHANGE_STATE, (int)oldState, (int)newState);
        }

        public BluetoothDataServiceState GetServiceState()
        {
            return _state;
        }

        public int GetDeviceBatteryCharge()
        {
            return _device.BatteryCharge;
        }

        /// <summary>
        /// Entry point for commands. States are checked inside each handler, and a command not
        /// listed here is ignored. STOP_SERVICE removes the foreground notification and calls
        /// StopSelf, which leads to OnDestroy.
        /// </summary>
        public void RunCommand(BluetoothDataServiceCommand command)
        {
            Log.Debug(TAG, $"RunCommand {command}");
            switch (command)
            {
                case BluetoothDataServiceCommand.CONNECT:
                    ConnectAsync();
                    break;
                case BluetoothDataServiceCommand.DISCONNECT:
                    Disconnect();
                    break;
                case BluetoothDataServiceCommand.START_PREPARING:
                    StartPreparing();
                    break;
                case BluetoothDataServiceCommand.STOP_PREPARING:
                    StopPreparing();
                    break;
                case BluetoothDataServiceCommand.START_RECORDING:
                    StartRecord();
                    break;
                case BluetoothDataServiceCommand.STOP_RECORDING:
                    StopRecord();
                    break;
                case BluetoothDataServiceCommand.INIT_EMULATION:
                    InitEmulationAsync();
                    break;
                case BluetoothDataServiceCommand.SET_MONITORING_ECG_STATE:
                    ChangeDeviceMonitoringMode(ECGDeviceMonitoringMode.ECG);
                    break;
                case BluetoothDataServiceCommand.SET_MONITORING_IMPEDANCE_STATE:
                    ChangeDeviceMonitoringMode(ECGDeviceMonitoringMode.Impedance);
                    break;
                case BluetoothDataServiceCommand.STOP_SERVICE:
                    StopForeground(StopForegroundFlags.Remove);
                    StopSelf();
                    break;
            }
        }

        /// <summary>
        /// Because this is async void, RunCommand returns before the connection finishes, and the
        /// outcome is known only from the CHANGE_STATE messages. Without a stored device address it
        /// falls back to IDLE without connecting.
        /// </summary>
        private async void ConnectAsync()
        {
            ResponseHandler.SecondsWithoutUpdate = 0;

            // A connect is only accepted from IDLE or DISCONNECTED. Other states are
            // logged and ignored.
            if (_state == BluetoothDataServiceState.IDLE || _state == BluetoothDataServiceState.DISCONNECTED)
            {
                ChangeState(BluetoothDataServiceState.CONNECTING);
                string deviceAddress = Preferences.Get(Resources.GetText(Resource.String.DEVICE_ADDRESS_PREF), "");
                if (deviceAddress != "")
                {
                    InitDevice(deviceAddress);
                    InitRecordObjects(_device);
                }
                else
                {
                    ChangeState(BluetoothDataServiceState.IDLE);
                    return;
                }

                // Any result other than 0 returns to IDLE rather than DISCONNECTED.
                int connectResult = await _device.ConnectAsync();
                ResponseHandler.SecondsWithoutUpdate = 0; //чтобы избежать записи DISCONNECTED после подключения к девайсу
                if (connectResult == 0) //success
                {
                    ChangeState(BluetoothDataServiceState.CONNECTED);
                }
                else
                {
                    ChangeState(BluetoothDataServiceState.IDLE);
                }
            }
            else
            {
                Log.Error(TAG, $"Invalid state change from {_state} to {BluetoothDataServiceState.CONNECTING}");
            }
        }

        /// <summary>
        /// Picks the device class by searching the stored type string for each class name, and
        /// throws ECGDeviceException for an unsupported type. HardShell's second argument is true
        /// only for the CR2_6_Leads montage.
        /// </summary>
        private void InitDevice(string deviceAddress)
        {
            string deviceType = Preferences.Get(Resources.GetText(Resource.String.DEVICE_TYPE_PREF), "");
            if (!ECGDevice.IsSupportedDevice(deviceType))
                throw new ECGDeviceException("Unknown device");

            if (deviceType.Contains(PolySpectrum8EX.GetName()))
            {
                _device = new PolySpectrum8EX(deviceAddress);
            }
            else if (deviceType.Contains(HardShell.GetName()))
            {
                bool minimonitoringAvailabled = Course.GetCurrentMontage() == ECGMontages.CR2_6_Leads;
                _device = new HardShell(deviceAddress, minimonitoringAvailabled);
            }

        }

        /// <summary>
        /// Each connect builds a new TrainingController without EDF data, replacing any earlier
        /// one.
        /// </summary>
        private void InitRecordObjects(ECGDevice device)
        {
            _trainingController = new TrainingController(device, this, null);
        }

        /// <summary>
        /// From FINISHED or CONNECTED the device is disconnected and the state becomes
        /// FINISHED_DISCONNECTED. From DISCONNECTED the device is disconnected as well, but the
        /// state is kept and the invalid-change message is still logged. Other states only log.
        /// </summary>
        private void Disconnect()
        {
            if (_state == BluetoothDataServiceState.DISCONNECTED)
            {
                // Подобный фикс сделан для случая, если пациент отключился из-за плохого контакта
                // электродов, затем отсоединил разъём, отправил тренировку и далее старый раундев не
                // разорвал соединение, а просто завершил тренировку (чтобы не ждать таймаута). В этом
                // случае новый раунд не завершался, пока старый не разорвет соединение. В связи с тем,
                // что новый раунд детектит отключение пациента и после его завершения переходит в 
                // состояние DISCONNECTED, то получается, что с момента входа в состояние DISCONNECTED
                // и до нормального завершения нового раунда проходоит некоторое время (обычно, около минуты).
                // В связи с этим, перешли к следующему варианту: при этом обязательно надо отслеживать
                // состояния, чтобы не отключить новый раунд в момент продакта. Т.о. устройство будет
                // отключено от приложения в состоянии DISCONNECTED в любом случае.
                _device.Disconnect();
            }
            if (_state == BluetoothDataServiceState.FINISHED || _state == BluetoothDataServiceState.CONNECTED)
            {
                _device.Disconnect();
                ChangeState(BluetoothDataServiceState.FINISHED_DISCONNECTED);
            }
            else
            {
                Log.Error(TAG, $"Invalid state change from {_state} to {BluetoothDataServiceState.IDLE}");
            }
        }

        /// <summary>
        /// Rolling text of recent impedance readings, built during preparing and handed to
        /// TrainingController.Start. It is null until the first StartPreparing.
        /// </summary>
        private StringBuilder impedancesJournal;
        /// <summary>
        /// Accepted from CONNECTED or RECONNECTED. It subscribes to battery, impedance and
        /// decoded-data events, switches a HardShell to impedance mode, starts transmission and
        /// starts the disconnect-watch timer. StopPreparing undoes the three subscriptions.
        /// </summary>
        private void StartPreparing()
        {
            if (_state == BluetoothDataServiceState.CONNECTED || _state == BluetoothDataServiceState.RECONNECTED)
            {
                impedancesJournal = new StringBuilder(512);
                ChangeState(BluetoothDataServiceState.PREPARING);
                _device.onBatteryChargeRecd += Device_onBatteryChargeRecd;
                _device.ImpedanceDataEvent += Device_onImpedanceChanged;
                _device.onDataParsed += Device_onDataParsed;

                ChangeDeviceMonitoringMode(ECGDeviceMonitoringMode.Impedance);
                _device.BeginTransmit();

                InitTimer();
            }
            else
            {
                Log.Error(TAG, $"Invalid state change from {_state} to {BluetoothDataServiceState.PREPARING}");
            }
        }

        private void Device_onDataParsed(float[][] data, uint lostPackets, uint lastPacketBeforeBreak, uint firstPacketAfterBreak)
        {
            // Each callback's channel arrays are sent as JSON under DATA_DECODED; the string
            // overload of SendMessage is chosen here.
            string channelsData = JsonConvert.SerializeObject(data);
            SendMessage(TrainingMessage.DATA_DECODED, channelsData);
        }

        /// <summary>
        /// Applies only to an active HardShell; other devices keep their mode. Transmission is
        /// paused around the change, and a device error is logged rather than thrown.
        /// </summary>
        private void ChangeDeviceMonitoringMode(ECGDeviceMonitoringMode mode)
        {
            if (_device != null && _device.Active && _device is HardShell)
            {
                try
                {
                    _device.StopTransmit();
                    _device.MonitoringMode = mode;
                    _device.BeginTransmit();
                }
                catch (ECGDeviceException e)
                {
                    Log.Error(TAG, e.Message);
                }
            }
        }

        private void InitTimer() // таймер для слежения за состоянием устройства в процессе регистрации
        {
            // The timer ticks every 100 ms, so despite its name SecondsWithoutUpdate counts ticks.
            // The limit of 100 ticks is about 10 s without an update.
            // A timer from an earlier preparing is disposed, so only one counts the silence.
            _timer?.Dispose();
            _timer = new System.Timers.Timer { Interval = 100 };
            ResponseHandler.SecondsWithoutUpdate = 0;
            _timer.Elapsed += CheckIfDeviceIsDisconnected;
            _timer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread, since the timer has no synchronizing object. Above the
        /// limit, any state other than DISCONNECTED becomes DISCONNECTED. RECONNECTED is reached
        /// only when the counter is set back below the limit while DISCONNECTED; in this class,
        /// ConnectAsync and InitTimer reset it. A count exactly equal to the limit changes nothing.
        /// </summary>
        private void CheckIfDeviceIsDisconnected(object sender, ElapsedEventArgs e)
        {
            ResponseHandler.SecondsWithoutUpdate++;
            if (ResponseHandler.SecondsWithoutUpdate > DEVICE_RECONNECTIONG_TIME && _state != BluetoothDataServiceState.DISCONNECTED)
            {
                ChangeState(BluetoothDataServiceState.DISCONNECTED);
            }
            if (ResponseHandler.SecondsWithoutUpdate < DEVICE_RECONNECTIONG_TIME && _state == BluetoothDataServiceState.DISCONNECTED)
            {
                ChangeState(BluetoothDataServiceState.RECONNECTED);
            }
        }

        /// <summary>
        /// Each reading is encoded two ways. The full object goes as JSON to IMPEDANCE_LEVEL, and a
        /// compact form joins the journal. Each compact entry is {key:"value",...} followed by a
        /// space, with values in three significant digits, so 4.567 becomes "4.57".
        /// </summary>
        private void Device_onImpedanceChanged(ImpedanceDataArgs impedanceData)
        {
            string impedanceLevels = JsonConvert.SerializeObject(impedanceData);

            var jsonBuilder = new StringBuilder("{");
            foreach (var key in impedanceData.Data.Keys)
            {
                // не используем StringWriter для экономии
                jsonBuilder.Append(key.ToString());
                jsonBuilder.Append(':');
                jsonBuilder.Append('\"');
                jsonBuilder.Append(impedanceData.Data[key].Item1.ToString("g3"));
                jsonBuilder.Append('\"');
                jsonBuilder.Append(',');
            }
            // Drops the trailing comma. With no keys it drops the opening brace instead, leaving
            // "} ".
            jsonBuilder.Remove(jsonBuilder.Length - 1, 1);
            jsonBuilder.Append('}');
            jsonBuilder.Append(' ');

            // Once the journal exceeds 128 characters, the oldest entry, up to and including its
            // first closing brace, is cut before the new one is added, so only the latest few
            // readings remain.
            if (impedancesJournal.Length > 128)
            {
                impedancesJournal.Remove(0, impedancesJournal.ToString().IndexOf('}')+1);
            }
            impedancesJournal.Append(jsonBuilder.ToString());

            SendMessage(TrainingMessage.IMPEDANCE_LEVEL, impedanceLevels);
        }

        /// <summary>
        /// The int overload of SendMessage carries the charge in Arg1.
        /// </summary>
        private void Device_onBatteryChargeRecd(int chargeValue)
        {
            SendMessage(TrainingMessage.BATTERY_CHARGE, chargeValue);
        }

        /// <summary>
        /// Accepted only in PREPARING. It stops transmission, drops the three subscriptions made by
        /// StartPreparing and returns to CONNECTED. The disconnect-watch timer is left running.
        /// </summary>
        private void StopPreparing()
        {
            Log.Debug(TAG, "Entered stopPreparing");
            if (_state == BluetoothDataServiceState.PREPARING)
            {
                _device.StopTransmit();

                _device.onBatteryChargeRecd -= Device_onBatteryChargeRecd;
                _device.ImpedanceDataEvent -= Device_onImpedanceChanged;
                _device.onDataParsed -= Device_onDataParsed;

                ChangeState(BluetoothDataServiceState.CONNECTED);
            }
            else
            {
                Log.Error(TAG, $"Invalid state change from {_state} to {BluetoothDataServiceState.CONNECTED}");
            }
        }

        /// <summary>
        /// Builds an ECGEmulator from the file path stored in preferences and deletes that file
        /// right after. The training controller takes the emulator's EDF object. The state goes
        /// through CONNECTING straight to CONNECTED with no connection step.
        /// </summary>
        private async void InitEmulationAsync()
        {
            string filePath = Preferences.Get(Resources.GetText(Resource.String.EMULATION_RECORD_FILE_PATH_PREF), "");
            Log.Debug(TAG, "init emulation from " + filePath);

            // Emulation can only start from IDLE.
            if (_state == BluetoothDataServiceState.IDLE)
            {
                ChangeState(BluetoothDataServiceState.CONNECTING);
                _device = new ECGEmulator(filePath);
                File.Delete(filePath);

                _trainingController = new TrainingController(_device, this, ((ECGEmulator)_device).EDFObject);
                ChangeState(BluetoothDataServiceState.CONNECTED);
            }
            else
            {
                Log.Error(TAG, $"Invalid state change from {_state} to {BluetoothDataServiceState.CONNECTING}");
            }

        }

        /// <summary>
        /// Accepted only from CONNECTED. The impedance journal, or an empty string if preparing
        /// never ran, is passed to the controller before the device is switched to ECG mode and
        /// transmission begins.
        /// </summary>
        private void StartRecord()
        {
            Log.Debug(TAG, "Entered startRecord");
            if (_state == BluetoothDataServiceState.CONNECTED)
            {
                ChangeState(BluetoothDataServiceState.RECORDING);
                var notification = NotificationHelper.Instance.MakeRecordingNotification("-", "");
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
                    StartForeground(REG_SERVICE_NOTIFICATION_ID, notification, GetForegroundServiceType());
                else
                    StartForeground(REG_SERVICE_NOTIFICATION_ID, notification);

                Log.Debug(TAG, "Before trainingController.Start");
                _trainingController.Start(impedancesJournal?.ToString() ?? "");
                Log.Debug(TAG, "After trainingController.Start");

                _device.onBatteryChargeRecd += Device_onBatteryChargeRecd;

                ChangeDeviceMonitoringMode(ECGDeviceMonitoringMode.ECG);
                Log.Debug(TAG, "before Device.BeginTransmit");
                _device.BeginTransmit();
                Log.Debug(TAG, "after Device.BeginTransmit");
            }
            else
            {
                Log.Error(TAG, $"Invalid state change from {_state} to {BluetoothDataServiceState.RECORDING}");
            }

        }

        /// <summary>
        /// Runs while RECORDING, or with any active device, so a session still in preparing can be
        /// ended too. The timer stops first, so no DISCONNECTED change is raised during shutdown.
        /// The device then stops transmitting, is powered off if it supports that and the course
        /// allows it, and is disconnected before the controller's Stop is awaited. Only then does
        /// the state become FINISHED and the warning notifications are cancelled.
        /// </summary>
        private async void StopRecord()
        {
            if (_state == BluetoothDataServiceState.RECORDING || (_device != null && _device.Active)) // force stopping on stop service for preparing mode
            {
                _timer?.Stop();
                _device.onBatteryChargeRecd -= Device_onBatteryChargeRecd;

                _device.StopTransmit();
                if (_device is IPowerOffDevice && Course.IsPowerOffOnSessionFinishEnabled())
                {
                    var poweroffDevice = _device as IPowerOffDevice;
                    poweroffDevice.PowerOff();
                }
                _device.Disconnect();

                await _trainingController.Stop();


                ChangeState(BluetoothDataServiceState.FINISHED);
                RemoveNotifications();
            }
            else
            {
                Log.Error(TAG, $"Invalid state change from {_state} to {BluetoothDataServiceState.FINISHED}");
            }

        }
        #endregion

        #region messages to main thrain thread
        /// <summary>
        /// int.MinValue marks an argument as absent, so that exact value cannot be sent in Arg1 or
        /// Arg2. Nothing is sent before OnCreate has made the messenger.
        /// </summary>
        public void SendMessage(TrainingMessage trainingMessage, int messageArg1 = int.MinValue, int messageArg2 = int.MinValue, string data = null)
        {
            if (_messenger == null)
                return;
            Message msg = Message.Obtain();
            msg.What = (int)trainingMessage;
            if (messageArg1 != int.MinValue)
                msg.Arg1 = messageArg1;
            if (messageArg2 != int.MinValue)
                msg.Arg2 = messageArg2;
            if (data != null)
                msg.Data.PutString(MESSENGER_OBJECT, data);

            InnerSendMessage(msg);
        }

        /// <summary>
        /// An empty objParam sends no payload. objParam must not be null, since Equals is called on
        /// it.
        /// </summary>
        public void SendMessage(TrainingMessage trainingMessage, string objParam = "")
        {
            if (_messenger == null)
                return;
            Message msg = Message.Obtain();
            msg.What = (int)trainingMessage;
            if (!objParam.Equals(""))
                msg.Data.PutString(MESSENGER_OBJECT, objParam);

            InnerSendMessage(msg);
        }

        /// <summary>
        /// A RemoteException from the messenger is logged and swallowed, so a failed delivery never
        /// reaches the caller.
        /// </summary>
        private void InnerSendMessage(Message message)
        {
            try
            {
                _messenger?.Send(message);
            }
            catch (RemoteException ex)
            {
                Log.Error(TAG, "error while send message: " + ex.ToString() + " " + ex.StackTrace);
            }
        }
        #endregion

        #region notification making
        private const string NOTIFICATION_TAG_TIME_LIMIT_REACHED = "dalnodex.time_limit_reached";
        /// <summary>
        /// Posts a warning on the DALNODEX_NOTIF channel that opens TrainingActivity when tapped
        /// and is removed after the tap.
        /// </summary>
        private void MakeNotificationTimeLimitReached()
        {
            var backIntent = new Intent(this, typeof(TrainingActivity));
            var backPendingIntent = PendingIntent.GetActivity(this, 0, backIntent, NotificationHelper.GetImmutableFlagIfItNeeded());

            var notification = new NotificationCompat.Builder(this.ApplicationContext, "DALNODEX_NOTIF")
                .SetSmallIcon(Resource.Drawable.ic_stat_notification_ecg)
                .SetColor(this.ApplicationContext.GetColor(Resource.Color.colorPrimary))
                .SetContentTitle(AppResources.Get(this.ApplicationContext, Resource.String.WARNING))
                .SetContentText(AppResources.Get(this.ApplicationContext, Resource.String.training_time_limit_reached))
                .SetContentIntent(backPendingIntent)
                .SetAutoCancel(true);

            var notificationManager = NotificationManagerCompat.From(this);

            notificationManager.Notify(NOTIFICATION_TAG_TIME_LIMIT_REACHED, 0, notification.Build());
        }

        /// <summary>
        /// Uses the same tag and id as the time-limit warning, so each replaces the other, and
        /// RemoveNotifications cancels whichever one is shown.
        /// </summary>
        private void MakeNotificationStopWalking()
        {
            var backIntent = new Intent(this, typeof(TrainingActivity));
            var backPendingIntent = PendingIntent.GetActivity(this, 0, backIntent, NotificationHelper.GetImmutableFlagIfItNeeded());

            var notification = new NotificationCompat.Builder(this.ApplicationContext, "DALNODEX_NOTIF")
                .SetSmallIcon(Resource.Drawable.ic_stat_notification_ecg)
                .SetColor(this.ApplicationContext.GetColor(Resource.Color.colorPrimary))
                .SetContentTitle(AppResources.Get(this.ApplicationContext, Resource.String.WARNING))
                .SetContentText(AppResources.Get(this.ApplicationContext, Resource.String.SixMWT_STOP_WALKING))
                .SetContentIntent(backPendingIntent)
                .SetAutoCancel(true);

            var notificationManager = NotificationManagerCompat.From(this);

            notificationManager.Notify(NOTIFICATION_TAG_TIME_LIMIT_REACHED, 0, notification.Build());
        }

        private void RemoveNotifications()
        {
            NotificationManagerCompat.From(this).Cancel(NOTIFICATION_TAG_TIME_LIMIT_REACHED, 0);
        }

        #endregion

        #region ECGService notifications (Pings)
        public const string ACTION_PING = "DalnodexService.PING";
        public const string ACTION_PONG = "DalnodexService.PONG";
        /// <summary>
        /// Replaced on each start command and unregistered in OnDestroy.
        /// </summary>
        private PingBroadcastReceiver pingReceiver;
        private BTStateReceiver btStateReceiver;
        #endregion

        #region ILocationListener implementation
        /// <summary>
        /// Location fixes from every requested provider go to the training controller; they are
        /// dropped while no controller exists.
        /// </summary>
        public void OnLocationChanged(Android.Locations.Location location)
        {
            this._trainingController?.GeolocationUpdated(location);
        }

        /// <summary>
        /// Only the loss of the GPS provider is reported to the user.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {
            if (provider.Equals(LocationManager.GpsProvider))
                Toast.MakeText(this, Resources.GetString(Resource.String.AccessProvider), ToastLength.Long).Show();
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }
        #endregion
    }

    

}
