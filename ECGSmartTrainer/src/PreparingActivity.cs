/*
 * Runs the screen shown before training. It hosts a PreparingFragment, starts and binds
 * BluetoothDataService, and turns the service's static ResponseHandler events (state changes,
 * battery charge, impedance, decoded signal) into fragment updates. OnStart subscribes to those
 * events and, when sound is enabled, prepares the beep players; OnStop unsubscribes and releases
 * them. The service is started through RunService once Bluetooth is on, either directly or after
 * the enable-Bluetooth request returns Ok. The state handler sends CONNECT after the service goes
 * idle, START_PREPARING once connected and DISCONNECT when the link drops. Leaving the screen
 * either unbinds and opens TrainingActivity, or stops preparing, disconnects and stops the
 * service.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Google.Android.Material.Tabs;
using Xamarin.Essentials;
using AndroidX.ViewPager2.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ECGSmartTrainer
{
    [Activity(Label = "PreparingActivity",
              Name ="com.melravex.ecgsmarttrainer.PreparingActivity",
              ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PreparingActivity : AppCompatActivity
    {
        /// <summary>
        /// Request code that OnActivityResult matches to recognise the answer to the
        /// enable-Bluetooth prompt.
        /// </summary>
        private const int TURN_ON_BLUETOOTH_CODE = 0;
        /// <summary>
        /// Charge values at or above this set BatteryCharged; for example 30 counts as charged and
        /// 29 does not.
        /// </summary>
        private const int ACCEPTABLE_BATTERY_LEVEL = 30;
        private const string TAG = "PreparingActivity";
        private BluetoothDataServiceConnection bluetoothDataServiceConnection;
        private PreparingFragment preparingFragment;

        /// <summary>
        /// Created and prepared in OnStart only when sound is enabled; the Play methods and OnStop
        /// check the same flag before touching them.
        /// </summary>
        private MediaPlayer player_single_beep, player_double_beep;
        private Intent serviceToStart;
        /// <summary>
        /// Set after BindService and cleared by each UnbindService call, so the connection is bound
        /// at most once and unbound at most once.
        /// </summary>
        private bool _isServiceBound = false;

        public bool DeviceConnected { get; private set; }
        public int BatteryLevel { get; private set; }
        public bool BatteryCharged { get; private set; }
        public bool ElectrodesConnected { get; private set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PreparingActivity);
            preparingFragment = new PreparingFragment();
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.layoutTrainingParent, preparingFragment).Commit();

            DeviceConnected = false;
            BatteryCharged = false;
            ElectrodesConnected = false;
        }

        /// <summary>
        /// Time each beep last played; null until its first play, which lets the first call through
        /// regardless of throttleMs.
        /// </summary>
        private DateTime? lastNormalSoundTime;
        private DateTime? lastFailSoundTime;
        /// <summary>
        /// Plays the single beep only if more than throttleMs has passed since the last one; with
        /// throttleMs 500 and a beep 300 ms ago the call is skipped, and at 600 ms it plays and
        /// resets the timestamp.
        /// </summary>
        public void PlayNormalSound(int throttleMs = 0)
        {
            if (Course.IsSoundEnabled())
            {
                if (lastNormalSoundTime == null
                    || (DateTime.Now - lastNormalSoundTime.Value).TotalMilliseconds > throttleMs)
                {
                    player_single_beep.Start();
                    lastNormalSoundTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Same throttle as PlayNormalSound but with its own timestamp, so a recent normal beep
        /// never suppresses a fail beep.
        /// </summary>
        public void PlayFailSound(int throttleMs = 0)
        {
            if (Course.IsSoundEnabled())
            {
                if (lastFailSoundTime == null
                    || (DateTime.Now - lastFailSoundTime.Value).TotalMilliseconds > throttleMs)
                {
                    player_double_beep.Start();
                    lastFailSoundTime = DateTime.Now;
                }
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // These events are static, so each handler added here must be removed in OnStop;
            // otherwise the static event would keep a reference to this activity and update its
            // fragment after it has stopped.
            BluetoothDataService.ResponseHandler.onChangeServiceState += ResponseHandler_onChangeServiceState;
            BluetoothDataService.ResponseHandler.onBatteryChargeRecdMessage += ResponseHandler_onBatteryChargeRecdMessage;
            BluetoothDataService.ResponseHandler.onImpedanceChanged += ResponseHandler_onImpedanceChanged;
            BluetoothDataService.ResponseHandler.onDataDecodedMessage += ResponseHandler_onDataDecodedMessage;

            if (Course.IsSoundEnabled())
            {
                // Prepare runs synchronously, so the player is ready before PlayNormalSound calls
                // Start right below.
                var single_beep = Assets.OpenFd("beep_single.mp3");
                player_single_beep = new MediaPlayer(); //create player
                player_single_beep.SetDataSource(single_beep);
                player_single_beep.Prepare();

                // Comes after the single-beep player is prepared; the double-beep player does not
                // exist yet at this point.
                PlayNormalSound(0);

                var double_beep = Assets.OpenFd("beep_double.mp3");
                player_double_beep = new MediaPlayer(); //create player
                player_double_beep.SetDataSource(double_beep);
                player_double_beep.Prepare();
            }

            // With no adapter the method returns without starting the service; with Bluetooth off
            // the service is started later from OnActivityResult, and only if the user agrees.
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (bluetoothAdapter == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }
            else if (!bluetoothAdapter.IsEnabled)
            {
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, TURN_ON_BLUETOOTH_CODE);
            }
            else
            {
                RunService(null);
            }
        }

        private void ResponseHandler_onDataDecodedMessage(float[][] data)
        {
            preparingFragment.UpdateCurves(data);
        }

        /// <summary>
        /// Starts the service (as a foreground service from Android O) and binds it once;
        /// _isServiceBound keeps a repeated call, as from OnStart and then OnActivityResult, from
        /// replacing the bound connection.
        /// </summary>
        private void RunService(Bundle savedInstanceState)
        {
            if (_isServiceBound)
                return;

            bluetoothDataServiceConnection = new BluetoothDataServiceConnection();
            bluetoothDataServiceConnection.OnConnected += BluetoothDataServiceConnection_OnConnected;

            serviceToStart = new Intent(ApplicationContext, typeof(BluetoothDataService));
            serviceToStart.SetPackage(ApplicationContext.PackageName);

            // Every caller shown passes null, so the service is always started before it is bound.
            if (savedInstanceState == null)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    ApplicationContext.StartForegroundService(serviceToStart);
                else ApplicationContext.StartService(serviceToStart);
            }

            if (!_isServiceBound)
            {
                ApplicationContext.BindService(serviceToStart, bluetoothDataServiceConnection, Bind.AutoCreate);
                _isServiceBound = true;
            }
        }

        /// <summary>
        /// Raised when the binding completes; reads the channel count and sampling frequency from
        /// the binder for the fragment.
        /// </summary>
        private void BluetoothDataServiceConnection_OnConnected(object sender, EventArgs e)
        {
            preparingFragment.UpdateDeviceInfo(bluetoothDataServiceConnection.Binder.GetECGChannelsCount(), bluetoothDataServiceConnection.Binder.GetSamplingFrequency());
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == TURN_ON_BLUETOOTH_CODE)
            {
                // Any result other than Ok only shows a toast; the service is then never started
                // and the Connect calls do nothing, because the connection is still null.
                if (resultCode == Result.Ok)
                {
                    RunService(null);
                } else Toast.MakeText(this, "Bluetooth is not active", ToastLength.Long).Show();
            }
        }

        private void ResponseHandler_onChangeServiceState(BluetoothDataServiceState oldState, BluetoothDataServiceState newState)
        {
            Android.Util.Log.Debug(TAG, $"onChangeServiceState from {oldState} to {newState}");

            // A freshly started service that turns IDLE is ready to connect; connecting is deferred
            // 250 ms on a pool thread.
            if (oldState == BluetoothDataServiceState.JUST_STARTED && newState == BluetoothDataServiceState.IDLE)
            {
                Task.Delay(250).ContinueWith(t => Connect());
            }
            else if (oldState == BluetoothDataServiceState.CONNECTING && newState == BluetoothDataServiceState.CONNECTED
        || (oldState == BluetoothDataServiceState.DISCONNECTED && newState == BluetoothDataServiceState.RECONNECTED)
        || (oldState == BluetoothDataServiceState.DISCONNECTED && newState == BluetoothDataServiceState.CONNECTED))
            {
                DeviceConnected = true;
                preparingFragment.UpdateConnectionState(true);
                preparingFragment.SetElementsVisibilityDueToDeviceConnection(true);
                bluetoothDataServiceConnection?.RunCommand(BluetoothDataServiceCommand.START_PREPARING);
            }
            else if (oldState == BluetoothDataServiceState.CONNECTING && newState == BluetoothDataServiceState.IDLE
        || newState == BluetoothDataServiceState.DISCONNECTED)
            {
                DeviceConnected = false;
                preparingFragment.UpdateConnectionState(false);
                preparingFragment.UpdateStartState();
                preparingFragment.SetElementsVisibilityDueToDeviceConnection(false);
                bluetoothDataServiceConnection?.RunCommand(BluetoothDataServiceCommand.DISCONNECT);
            }
        }

        private void ResponseHandler_onBatteryChargeRecdMessage(int chargeValue)
        {
            BatteryLevel = chargeValue;
            // Sets or clears the flag from the latest reading, so a later low value turns
            // BatteryCharged back off.
            if (chargeValue >= ACCEPTABLE_BATTERY_LEVEL)
                BatteryCharged = true;
            else BatteryCharged = false;
            preparingFragment.UpdateBatteryState(BatteryCharged, chargeValue);
        }

        private void ResponseHandler_onImpedanceChanged(ImpedanceDataArgs impedanceData)
        {
            Android.Util.Log.Debug(TAG, $"ImpedanceData Electrodes {String.Join(",", impedanceData.Data.Keys)}, Values {String.Join(",", impedanceData.Data.Values)}");
            preparingFragment.UpdateImpedance(impedanceData);
        }

        /// <summary>
        /// The null check makes this a no-op when RunService has not run yet, for example when
        /// Bluetooth is off or unavailable.
        /// </summary>
        private  void Connect()
        {
            bluetoothDataServiceConnection?.RunCommand(BluetoothDataServiceCommand.CONNECT);
        }

        public void BtStartTraining_Click(object sender, EventArgs e)
        {
            // When not connected the button retries: the fragment is reset and CONNECT follows 250
            // ms later on a pool thread.
            if (!DeviceConnected)
            {
                preparingFragment.Reset();
                Task.Delay(250).ContinueWith(t => Connect());
            }
            else
            {
                // When connected, preparing stops and the connection is unbound without stopping
                // the service before TrainingActivity opens and this activity finishes.
                bluetoothDataServiceConnection?.RunCommand(BluetoothDataServiceCommand.STOP_PREPARING);
                if (_isServiceBound)
                {
                    ApplicationContext.UnbindService(bluetoothDataServiceConnection);
                    _isServiceBound = false;
                }
                Intent intent = new Intent(this, typeof(TrainingActivity));
                StartActivity(intent);
                Finish();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            Android.Util.Log.Debug(TAG, "Activity has been paused");
            // OnPause runs before OnStop, so a finishing activity is torn down here, and OnStop
            // skips its own teardown when IsFinishing is true.
            if (IsFinishing)
                ProcessFinishing();
        }

        protected override void OnStop()
        {
            base.OnStop();
            BluetoothDataService.ResponseHandler.onChangeServiceState -= ResponseHandler_onChangeServiceState;
            BluetoothDataService.ResponseHandler.onBatteryChargeRecdMessage -= ResponseHandler_onBatteryChargeRecdMessage;
            BluetoothDataService.ResponseHandler.onImpedanceChanged -= ResponseHandler_onImpedanceChanged;
            BluetoothDataService.ResponseHandler.onDataDecodedMessage -= ResponseHandler_onDataDecodedMessage;

            if (Course.IsSoundEnabled())
            {
                player_single_beep.Stop(); //stop playing
                player_single_beep.Release(); //clean up
                player_double_beep.Stop(); //stop playing
                player_double_beep.Release(); //clean up
            }

            // Not finishing means the screen was only hidden: preparing stops, then 100 ms later
            // the device is disconnected and the service stopped.
            if (!IsFinishing)
            {
                bluetoothDataServiceConnection?.RunCommand(BluetoothDataServiceCommand.STOP_PREPARING);
                Task.Delay(100).ContinueWith(t => DisconnectAndStopService());
            }
        }

        /// <summary>
        /// Picks the teardown from the service state. PREPARING stops preparing, then disconnects
        /// and stops the service 100 ms later; CONNECTED leaves the service running; any other
        /// state, or no live binding, unbinds and stops it at once.
        /// </summary>
        private void ProcessFinishing()
        {
            Android.Util.Log.Debug(TAG, "ProcessFinishing");
            if (bluetoothDataServiceConnection != null
                && bluetoothDataServiceConnection.IsConnected)
            {
                var serviceState = bluetoothDataServiceConnection.GetServiceState();
                if (serviceState == BluetoothDataServiceState.PREPARING)
                {
                    bluetoothDataServiceConnection?.RunCommand(BluetoothDataServiceCommand.STOP_PREPARING);
                    Task.Delay(100).ContinueWith(t => DisconnectAndStopService());
                }
                else if (serviceState != BluetoothDataServiceState.CONNECTED)
                {
                    StopRegService();
                }
            }
            else StopRegService();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Android.Util.Log.Debug(TAG, "Activity has been destroyed");
        }

        /// <summary>
        /// Called from ContinueWith, so it runs on a pool thread after the delay.
        /// </summary>
        private void DisconnectAndStopService()
        {
            bluetoothDataServiceConnection?.RunCommand(BluetoothDataServiceCommand.DISCONNECT);
            StopRegService();
        }

        /// <summary>
        /// Unbinds only while still bound, so a second call skips the unbind; StopService is sent
        /// whenever RunService has built the intent.
        /// </summary>
        private void StopRegService()
        {
            if (bluetoothDataServiceConnection != null && _isServiceBound)
            {
                ApplicationContext.UnbindService(bluetoothDataServiceConnection);
                _isServiceBound = false;
            }
            if (serviceToStart != null)
            {
                ApplicationContext.StopService(serviceToStart);
            }
        }

        /// <summary>
        /// Switches the service to ECG monitoring; does nothing before RunService has created the
        /// connection.
        /// </summary>
        public void ShowECGPage()
        {
            bluetoothDataServiceConnection?.RunCommand(BluetoothDataServiceCommand.SET_MONITORING_ECG_STATE);
        }
        public void ShowImpedancePage()
        {
            bluetoothDataServiceConnection?.RunCommand(BluetoothDataServiceCommand.SET_MONITORING_IMPEDANCE_STATE);
        }
    }
}
