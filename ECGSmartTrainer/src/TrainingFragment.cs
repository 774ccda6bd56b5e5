/*
 * Runs the in-session screen: a pager with live ECG curves, a training-info page holding the
 * heart-rate chart and impedance view, and a chat page for online courses, under a header that
 * shows one state at a time. The host pushes data in through the public methods. UpdateDuration
 * pulls heart-rate JSON through HrDatarequest, advances the current progress bar, redraws the
 * chart and expires timed headers. The Show methods change the header through ShowHeader, which
 * records currentHeader and lastHeaderChange. User entries go to the Bluetooth data service,
 * stopping raises OnStopBtnClick or SMWTEnded, and OnViewCreated must run before any other member.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using AndroidX.ViewPager2.Widget;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using Google.Android.Material.Dialog;
using Google.Android.Material.Tabs;
using Microcharts;
using ECGSmartTrainer.Curves;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xamarin.Essentials;
using Log = Android.Util.Log;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Fields holding views stay null until OnViewCreated binds them, and the page fragments stay
    /// null until InitFragments builds them, so the public Update and Show methods need the view
    /// created first.
    /// </summary>
    public class TrainingFragment : AndroidX.Fragment.App.Fragment
    {
        private const string TAG = "TrainingFragment";
        /// <summary>
        /// Request code for the system enable-Bluetooth prompt started in
        /// ResponseHandler_onBluetoothTurnOff; OnActivityResult compares incoming results against
        /// it.
        /// </summary>
        private const int TURN_ON_BLUETOOTH_CODE = 2012;
        /// <summary>
        /// Channel count and sampling frequency handed to ECGViewFragment in InitFragments; they
        /// start at 1 and 250 and are replaced by UpdateDeviceInfo, which rebuilds the pages with
        /// the new values.
        /// </summary>
        private int ChannelsCount = 1;
        private int SamplingFrequency = 250;
        /// <summary>
        /// Set through SetServiceConnection; the click handlers read it without a null check, so it
        /// has to be set before the buttons are used.
        /// </summary>
        private BluetoothDataServiceConnection bluetoothDataServiceConnection;

        private TextView textViewDuration;
        private TextView textViewDurationRed;
        private TextView textViewDurationRaiseRate;
        private TextView textViewDurationDecreaseRate;
        private TextView textViewDurationBreaks;
        private TextView textViewDurationDeviceBreaks;
        private TextView textViewHeader;
        private TextView textViewRaiseRateHeader;
        private TextView textViewDecreaseRateHeader;
        private TextView textViewBreakHeader;
        private TextView textViewRedHeaderReason;
        private TextView deviceBatteryLevel;
        private TextView textViewDeviceBreakTitle;
        private TextView textViewDeviceBreakSubtitle;
        private TextView phoneBatteryLevel;
        private Button stopTraining;
        private Button startWalking;
        private Button addUserEvent;
        private Button writeData;
        private Button writeSpO2Data;
        private Button writeBPData;
        private Button toogleSoundNotificationsData;
        private ImageView deviceBattery;
        private ImageView phoneBattery;
        private ImageView arcShapeDefault;
        private ImageView arcShapeBreakElectrode;
        private ImageView arcShapeIncreaseRate;
        private ImageView arcShapeDecreaseRate;
        private ImageView arcShapeRedStop;
        private ImageView arcShapeBreakDevice;
        private ProgressBar progressBar;
        private ProgressBar progressBarBreaksElectrode;
        private ProgressBar progressBarIncreaseRate;
        private ProgressBar progressBarDecreaseRate;
        private ProgressBar progressBarRedStop;
        private ProgressBar progressBarBreakDevice;
        /// <summary>
        /// Progress bar of the header currently shown; ShowHeader swaps it and carries the progress
        /// value across, and UpdateProgress writes only to this bar.
        /// </summary>
        private ProgressBar currentProgressBar;
        private ViewPager2 viewPager;
        private TabLayout tabLayout;
        private LinearLayout defaultHeader;
        private LinearLayout breaksHeader;
        private LinearLayout increaseRateHeader;
        private LinearLayout decreaseRateHeader;
        private LinearLayout redStopHeader;
        private LinearLayout breaksDevice;
        private LinearLayout chargeLevel;
        private LinearLayout sessionTime;
        private LinearLayout buttonsLayout;
        private RelativeLayout writeSpO2DataLabel;
        private RelativeLayout writeBPDataLabel;
        private RelativeLayout noConnectionLayout;

        /// <summary>
        /// Seconds subtracted from the record duration to form the last argument of
        /// CastHRDataToChartEntry in UpdateEntries.
        /// </summary>
        private const int CHART_TIME_SPAN = 300;

        /// <summary>
        /// Battery icons shared by the device and phone indicators, from empty up to full; each
        /// indicator applies its own thresholds when picking one.
        /// </summary>
        private const int BATTERY_EMPTY_ICON = Resource.Drawable.icon_battery_empty_white;
        private const int BATTERY_2_ICON = Resource.Drawable.icon_battery_2_white;
        private const int BATTERY_3_ICON = Resource.Drawable.icon_battery_3_white;
        private const int BATTERY_4_ICON = Resource.Drawable.icon_battery_4_white;
        private const int BATTERY_FULL_ICON = Resource.Drawable.icon_battery_full_white;

        /// <summary>
        /// Invoked with no argument in UpdateDuration, so offset is 0, and the returned JSON is
        /// read as HRData. With no subscriber the result is null and the chart keeps its entries;
        /// with several subscribers C# returns the last handler's value.
        /// </summary>
        public delegate string HRDataRequest(int offset = 0);
        public event HRDataRequest HrDatarequest;

        /// <summary>
        /// Chart colours parsed from app colour resources in OnViewCreated and passed to
        /// CastHRDataToChartEntry for each rebuild of the entries.
        /// </summary>
        private SKColor red;
        private SKColor colorNeutral;
        private SKColor yellow;

        /// <summary>
        /// Chart points, replaced as a whole by UpdateEntries and handed to the chart by DrawChart.
        /// </summary>
        private List<ChartEntry> entries;

        /// <summary>
        /// Heart-rate bounds set in InitOnStart from the active training or, without one, from the
        /// course settings; a missing value becomes 0. They colour the entries and become the
        /// chart's bounds when the chart is first created.
        /// </summary>
        private int RateMin;
        private int RateMax;

        //Fragment
        private ECGViewFragment ecgViewFragment;
        private TrainingInfoFragment trainingInfoFragment;
        private ChatFragment chatFragment;

        /// <summary>
        /// True while the BP and SpO2 entries of the write-data menu are shown; WriteData_Click
        /// toggles on it.
        /// </summary>
        private bool isFABOpen;

        /// <summary>
        /// Set each time ShowHeader runs; UpdateDuration measures red-stop and rate header
        /// lifetimes from it.
        /// </summary>
        private DateTime? lastHeaderChange;
        /// <summary>
        /// Starts as Default, the enum's first value, until ShowHeader or UpdateDuration changes
        /// it.
        /// </summary>
        private Header currentHeader;
        /// <summary>
        /// Latest electrode state from ShowElectrodeBreak, kept even while a red stop or device
        /// break hides it, so UpdateDuration can bring back the break header once a red stop
        /// expires.
        /// </summary>
        private bool hasBreaksNow;
        private string lastBreaks;
        /// <summary>
        /// Non-null from the moment a 500 ms electrode-break debounce starts until breaks clear or
        /// a red stop or device break takes the header; further break reports do not restart the
        /// delay while it is set.
        /// </summary>
        private DateTime? lastBreakStart;
        private CancellationTokenSource breaksDebounceCTS;

        /// <summary>
        /// Time of the last accepted user event; never null, since it is only ever set to
        /// DateTime.Now.
        /// </summary>
        private DateTime? lastUserEventTime = DateTime.Now;

        /// <summary>
        /// Values match the page order built in InitFragments: 0 ECG, 1 training info, 2 chat, the
        /// last existing only when the course is not offline.
        /// </summary>
        private enum PageNames
        {
            ECGViewPage,
            TrainingInfoPage,
            ChatPage
        }

        /// <summary>
        /// Mutually exclusive header states; ShowHeader shows exactly one header layout and selects
        /// one progress bar for each value.
        /// </summary>
        private enum Header
        {
            Default,
            ElectrodeBreak,
            DecreaseRate,
            IncreaseRate,
            RedStop,
            DeviceBreak
        }

        /// <summary>
        /// Serializes ShowElectrodeBreak, which rewrites the break fields and the debounce state
        /// together.
        /// </summary>
        private object impedanceLocker = new object();

        /// <summary>
        /// Seconds an increase-rate or decrease-rate header stays up before UpdateDuration returns
        /// to Default.
        /// </summary>
        private const int ExpandTimeout = 11;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public void SetServiceConnection(BluetoothDataServiceConnection connection) => bluetoothDataServiceConnection = connection;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            inflater.Inflate(Resource.Layout.fragment_training, container, false);

        /// <summary>
        /// Binds each view, hooks button and Bluetooth state events and builds the pages;
        /// InitFragments runs last because it needs viewPager and tabLayout already bound.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            stopTraining = (Button)view.FindViewById(Resource.Id.buttonStopTraining);
            stopTraining.Click += StopTraining_Click;
            stopTraining.LongClick += StopTraining_LongClick;
            
            startWalking = view.FindViewById<Button>(Resource.Id.buttonStartWalking);
            startWalking.Click += StartWalking_Click;
            
            addUserEvent = view.FindViewById<Button>(Resource.Id.eventBtn);
            addUserEvent.Click += AddUserEvent_Click;
            addUserEvent.LongClick += AddUserEvent_LongClick;
            
            writeData = view.FindViewById<Button>(Resource.Id.txtData);
            writeData.Click += WriteData_Click;

            writeSpO2Data = view.FindViewById<Button>(Resource.Id.txtSpO2);
            writeSpO2Data.Click += TrainingFragment_Click_SpO2;

            writeBPData = view.FindViewById<Button>(Resource.Id.txtBP);
            writeBPData.Click += TrainingFragment_Click_BP;

            toogleSoundNotificationsData = view.FindViewById<Button>(Resource.Id.soundsBtn);
            toogleSoundNotificationsData.Click += ToogleSoundNotificationsData_Click;
            // The music icon reflects the stored preference, which reads as false when never set.
            var soundNotificationsEnabled = Preferences.Get(Resources.GetString(Resource.String.SOUND_NOTIFICATIONS_ENABLED_KEY), false);
            toogleSoundNotificationsData.SetBackgroundResource(soundNotificationsEnabled ? Resource.Drawable.icon_music_on : Resource.Drawable.icon_music_off);

            // BTStateReceiver events are static and outlive this view; StopTraining removes both
            // handlers, and each handler returns early while the fragment is not added.
            BTStateReceiver.BluetoothDisabled += ResponseHandler_onBluetoothTurnOff;
            BTStateReceiver.BluetoothEnabled += BTStateReceiver_BluetoothEnabled;

            textViewDuration = view.FindViewById<TextView>(Resource.Id.textViewDuration);
            textViewDurationRed = view.FindViewById<TextView>(Resource.Id.textViewDurationRed);
            textViewDurationRaiseRate = view.FindViewById<TextView>(Resource.Id.textViewDurationRaiseRate);
            textViewDurationDecreaseRate = view.FindViewById<TextView>(Resource.Id.textViewDurationDecreaseRate);
            textViewDurationBreaks = view.FindViewById<TextView>(Resource.Id.textViewDurationBreaks);
            textViewDurationDeviceBreaks = view.FindViewById<TextView>(Resource.Id.textViewDurationDeviceBreaks);
            textViewHeader = view.FindViewById<TextView>(Resource.Id.textViewHeader);
            textViewRaiseRateHeader = view.FindViewById<TextView>(Resource.Id.textViewRaiseRateHeader);
            textViewDecreaseRateHeader = view.FindViewById<TextView>(Resource.Id.textViewDecreaseRateHeader);
            textViewBreakHeader = view.FindViewById<TextView>(Resource.Id.textViewBreakHeader);
            textViewRedHeaderReason = view.FindViewById<TextView>(Resource.Id.textViewRedHeaderReason);
            textViewDeviceBreakTitle = view.FindViewById<TextView>(Resource.Id.textViewDeviceBreakTitle);
            textViewDeviceBreakSubtitle = view.FindViewById<TextView>(Resource.Id.textViewDeviceBreakSubtitle);
            defaultHeader = view.FindViewById<LinearLayout>(Resource.Id.defaultHeader);
            breaksHeader = view.FindViewById<LinearLayout>(Resource.Id.breaksHeader);
            breaksDevice = view.FindViewById<LinearLayout>(Resource.Id.breaksDevice);
            increaseRateHeader = view.FindViewById<LinearLayout>(Resource.Id.increaseRateHeader);
            decreaseRateHeader = view.FindViewById<LinearLayout>(Resource.Id.decreaseRateHeader);
            redStopHeader = view.FindViewById<LinearLayout>(Resource.Id.redStopHeader);
            chargeLevel = view.FindViewById<LinearLayout>(Resource.Id.chargeLevel);
            sessionTime = view.FindViewById<LinearLayout>(Resource.Id.sessionTime);
            noConnectionLayout = view.FindViewById<RelativeLayout>(Resource.Id.rlNoConnection);
            writeBPDataLabel = view.FindViewById<RelativeLayout>(Resource.Id.txtBPLabel);
            writeSpO2DataLabel = view.FindViewById<RelativeLayout>(Resource.Id.txtSpO2Label);
            
            deviceBattery = view.FindViewById<ImageView>(Resource.Id.deviceBattery);
            phoneBattery = view.FindViewById<ImageView>(Resource.Id.phoneBattery);
            deviceBatteryLevel = view.FindViewById<TextView>(Resource.Id.deviceBatteryLevel);
            phoneBatteryLevel = view.FindViewById<TextView>(Resource.Id.phoneBatteryLevel);
            arcShapeDefault = view.FindViewById<ImageView>(Resource.Id.arcShapeDefault);
            arcShapeBreakElectrode = view.FindViewById<ImageView>(Resource.Id.arcShapeBreakElectrode);
            arcShapeIncreaseRate = view.FindViewById<ImageView>(Resource.Id.arcShapeIncreaseRate);
            arcShapeDecreaseRate = view.FindViewById<ImageView>(Resource.Id.arcShapeDecreaseRate);
            arcShapeRedStop = view.FindViewById<ImageView>(Resource.Id.arcShapeRedStop);
            arcShapeBreakDevice = view.FindViewById<ImageView>(Resource.Id.arcShapeBreakDevice);
            progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            progressBarBreaksElectrode = view.FindViewById<ProgressBar>(Resource.Id.progressBarBreaksElectrode);
            progressBarIncreaseRate = view.FindViewById<ProgressBar>(Resource.Id.progressBarIncreaseRate);
            progressBarDecreaseRate = view.FindViewById<ProgressBar>(Resource.Id.progressBarDecreaseRate);
            progressBarRedStop = view.FindViewById<ProgressBar>(Resource.Id.progressBarRedStop);
            progressBarBreakDevice = view.FindViewById<ProgressBar>(Resource.Id.progressBarBreakDevice);
            currentProgressBar = progressBar;
            viewPager = view.FindViewById<ViewPager2>(Resource.Id.viewPager);
            tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);
            buttonsLayout = view.FindViewById<LinearLayout>(Resource.Id.controlButtonsLayout);

            red = SKColor.Parse(AppResources.Get(Context, Resource.Color.ColorRed));
            colorNeutral = SKColor.Parse(AppResources.Get(Context, Resource.Color.ColorNeutral));
            yellow = SKColor.Parse(AppResources.Get(Context, Resource.Color.ColorYellow));
            entries = new List<ChartEntry>();
            currentProgressBar = progressBar;
            
            // Battery.ChargeLevel is a fraction from 0 to 1, so 0.57 becomes 57 before the phone
            // icon is chosen.
            var phoneChargeLevel = (int)(Battery.ChargeLevel * 100);
            UpdatePhoneChargeLevel(phoneChargeLevel);

            InitFragments();
        }

        /// <summary>
        /// Raises the music stream to half its range only when sounds were just enabled and the
        /// stream is muted or at its minimum, so enabling notifications makes them audible without
        /// overriding a level the user chose.
        /// </summary>
        private void UpVolumeIfNotificatoinsEnabled(bool soundNotificationsEnabled)
        {
            if (soundNotificationsEnabled && IsAudioNotificationsVolumeMin())
            {
                SetAudioNotificationsVolume(0.5);
            }
        }

        private void ToogleSoundNotificationsData_Click(object sender, EventArgs e)
        {
            // Flips the stored flag, saves it and updates the icon together, so the preference and
            // the icon stay in agreement.
            var soundNotificationsEnabled = !Preferences.Get(Resources.GetString(Resource.String.SOUND_NOTIFICATIONS_ENABLED_KEY), false);
            Preferences.Set(Resources.GetString(Resource.String.SOUND_NOTIFICATIONS_ENABLED_KEY), soundNotificationsEnabled);
            toogleSoundNotificationsData.SetBackgroundResource(soundNotificationsEnabled ? Resource.Drawable.icon_music_on : Resource.Drawable.icon_music_off);

            UpVolumeIfNotificatoinsEnabled(soundNotificationsEnabled);
        }
        /// <summary>
        /// Treats a muted music stream as being at minimum, as well as one whose volume equals the
        /// stream's minimum; returns false when no audio service is returned.
        /// </summary>
        private bool IsAudioNotificationsVolumeMin()
        {
            var audioManager = (Android.Media.AudioManager)Activity.GetSystemService(Context.AudioService);
            if (audioManager != null)
            {
                if(!audioManager.IsStreamMute(Android.Media.Stream.Music))
                {
                    return (audioManager.GetStreamVolume(Android.Media.Stream.Music).Equals(audioManager.GetStreamMinVolume(Android.Media.Stream.Music)));
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the music stream to a fraction of its range above the minimum: with minimum 0 and
        /// maximum 15, 0.5 gives 0 + floor(15 × 0.5) = 7; with minimum 1 the range is 14 and the
        /// result 1 + 7 = 8. Fractions outside 0 to 1 are ignored.
        /// </summary>
        private void SetAudioNotificationsVolume(double percent)
        {
            if (percent < 0 || percent > 1)
                return;

            try
            {
                var audioManager = (Android.Media.AudioManager)Activity.GetSystemService(Context.AudioService);
                if (audioManager != null)
                {
                    // A device with fixed volume cannot change it, so the call is skipped there.
                    if (!audioManager.IsVolumeFixed)
                    {
                        var minVol = audioManager.GetStreamMinVolume(Android.Media.Stream.Music);
                        var maxVol = audioManager.GetStreamMaxVolume(Android.Media.Stream.Music) - minVol;
                        int newMusicVol = minVol + (int) Math.Floor(maxVol * percent);
                        audioManager.SetStreamVolume(Android.Media.Stream.Music, newMusicVol, Android.Media.VolumeNotificationFlags.ShowUi);
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure from the audio service is logged and the volume left as it was.
                Log.Error(TAG, ex.Message);
            }
        }

        /// <summary>
        /// A long press on the event button opens the free-text comment dialog instead of sending a
        /// plain event.
        /// </summary>
        private void AddUserEvent_LongClick(object sender, View.LongClickEventArgs e)
        {
            ShowEnterCommentDialog();
        }

        /// <summary>
        /// Loads the heart-rate bounds and picks the progress display: linear bars when there is a
        /// planned duration, arc shapes otherwise.
        /// </summary>
        public void InitOnStart()
        {
            var courseSettings = Repository.GetCourseSettings();
            var activeTraining = Course.ActiveTraining;
            if (activeTraining != null)
            {
                RateMin = activeTraining.HeartRateMin.GetValueOrDefault();
                RateMax = activeTraining.HeartRateMax.GetValueOrDefault();
            }
            else
            {
                RateMin = courseSettings.MinHR.GetValueOrDefault();
                RateMax = courseSettings.MaxHR.GetValueOrDefault();
            }

            // With && binding tighter than ||, this reads as: (no active training and the course
            // sets a duration) or (an active training that has a duration or is a 6MWT training).
            if (courseSettings.TrainingDuration != null && activeTraining == null || activeTraining != null && (activeTraining.Duration != null || Course.ActiveTrainingIs6MWT()==1))
            {
                arcShapeDefault.Visibility = ViewStates.Gone;
                arcShapeBreakElectrode.Visibility = ViewStates.Gone;
                arcShapeIncreaseRate.Visibility = ViewStates.Gone;
                arcShapeDecreaseRate.Visibility = ViewStates.Gone;
                arcShapeRedStop.Visibility = ViewStates.Gone;
                arcShapeBreakDevice.Visibility = ViewStates.Gone;

                progressBar.Visibility = ViewStates.Visible;
                progressBarBreaksElectrode.Visibility = ViewStates.Visible;
                progressBarIncreaseRate.Visibility = ViewStates.Visible;
                progressBarDecreaseRate.Visibility = ViewStates.Visible;
                progressBarRedStop.Visibility = ViewStates.Visible;
                progressBarBreakDevice.Visibility = ViewStates.Visible;
            }
            else
            {
                arcShapeDefault.Visibility = ViewStates.Visible;
                arcShapeBreakElectrode.Visibility = ViewStates.Visible;
                arcShapeIncreaseRate.Visibility = ViewStates.Visible;
                arcShapeDecreaseRate.Visibility = ViewStates.Visible;
                arcShapeRedStop.Visibility = ViewStates.Visible;
                arcShapeBreakDevice.Visibility = ViewStates.Visible;

                progressBar.Visibility = ViewStates.Gone;
                progressBarBreaksElectrode.Visibility = ViewStates.Gone;
                progressBarIncreaseRate.Visibility = ViewStates.Gone;
                progressBarDecreaseRate.Visibility = ViewStates.Gone;
                progressBarRedStop.Visibility = ViewStates.Gone;
                progressBarBreakDevice.Visibility = ViewStates.Gone;
            }
        }

        private void WriteData_Click(object sender, EventArgs e)
        {
            if(isFABOpen)
            {
                HideMenu();
            }
            else
            {
                ShowMenu();
            }
        }
        
        /// <summary>
        /// Opens the write-data menu: the button turns white and both labels fade in and slide up,
        /// BP and SpO2 each by its own dimension offset.
        /// </summary>
        private void ShowMenu()
        {
            isFABOpen = true;

            writeData.SetBackgroundResource(Resource.Drawable.btn_round_white);

            writeBPDataLabel.Visibility = ViewStates.Visible;
            writeBPDataLabel.Animate().Alpha(1);
            writeBPDataLabel.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.showWriteData));

            writeSpO2DataLabel.Visibility = ViewStates.Visible;
            writeSpO2DataLabel.Animate().Alpha(1);
            writeSpO2DataLabel.Animate().TranslationY(-Resources.GetDimension(Resource.Dimension.showWriteSpO2Data));
        }

        /// <summary>
        /// Closes the menu and resets translation and alpha to their resting values, so the next
        /// ShowMenu animates from the same place; calling it when already closed just reapplies
        /// these values.
        /// </summary>
        private void HideMenu()
        {
            isFABOpen = false;
            
            writeData.SetBackgroundResource(Resource.Drawable.btn_round_red);
            
            writeBPDataLabel.Animate().TranslationY(0);
            writeBPDataLabel.Animate().Alpha(0);
            writeBPDataLabel.Visibility = ViewStates.Gone;

            writeSpO2DataLabel.Animate().TranslationY(0);
            writeSpO2DataLabel.Animate().Alpha(0);
            writeSpO2DataLabel.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Accepts at most one tap per second: shows a custom toast 380 px above the bottom edge
        /// and notifies the service, a step skipped when the binder or its service is not
        /// available.
        /// </summary>
        private void AddUserEvent_Click(object sender, EventArgs e)
        {
            if (DateTime.Now.Subtract(lastUserEventTime.Value) >= TimeSpan.FromSeconds(1))
            {
                lastUserEventTime = DateTime.Now;
                var layout = Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                var view = layout.Inflate(Resource.Layout.toast, null);

                var toastTextView = view.FindViewById<TextView>(Resource.Id.toastMessage);
                toastTextView.SetText(Resource.String.userEventSent);

                Toast toast = new Toast(Context) { Duration = ToastLength.Short, View = view };
                toast.SetGravity(GravityFlags.Bottom, 0, 380);
                toast.Show();

                bluetoothDataServiceConnection.Binder?.Service?.UserEventEmmited();
            }
        }

        /// <summary>
        /// A long press stops without the confirmation dialog.
        /// </summary>
        private void StopTraining_LongClick(object sender, View.LongClickEventArgs e)
        {
            StopTraining(sender, e);
        }

        /// <summary>
        /// Chooses the dialog by the same test StopTraining repeats: when walking has started on a
        /// connected device and the stop-walking dialogs have not begun, OK raises SMWTEnded;
        /// otherwise OK stops the training through StopTraining. Cancel does nothing.
        /// </summary>
        private void StopTraining_Click(object sender, EventArgs e)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(Context);

            if (bluetoothDataServiceConnection.IsConnected && bluetoothDataServiceConnection.StartWalking != null && !bluetoothDataServiceConnection.StopWalkingDialogsStarted)
            {
                alert.SetTitle(Resources.GetText(Resource.String.TrainingFragment_smwt_end_title));
                alert.SetMessage(Resources.GetText(Resource.String.TrainingFragment_smwt_end_body));
                alert.SetPositiveButton(Resources.GetText(Resource.String.common_ok), delegate (object senderAlert, DialogClickEventArgs args)
                {
                    SMWTEnded?.Invoke(sender, e);
                });
            }
            else
            {
                alert.SetTitle(Resources.GetText(Resource.String.TrainingFragment_stopTraining_alert_title));
                alert.SetMessage(Resources.GetText(Resource.String.TrainingFragment_stopTraining_alert_body));
                alert.SetPositiveButton(Resources.GetText(Resource.String.common_ok), delegate (object senderAlert, DialogClickEventArgs args)
                {
                    StopTraining(sender, e);
                });
            }
            alert.SetNegativeButton(Resources.GetText(Resource.String.common_cancel), delegate (object senderAlert, DialogClickEventArgs args) { });
            alert.Create().Show();
        }

        public event EventHandler OnStopBtnClick;

        public event EventHandler SMWTEnded;

        /// <summary>
        /// Ends a started walk through SMWTEnded and leaves the Bluetooth handlers attached;
        /// otherwise detaches the static Bluetooth handlers before raising OnStopBtnClick, so later
        /// Bluetooth changes no longer reach this fragment.
        /// </summary>
        private void StopTraining(object sender, EventArgs e)
        {
            if (bluetoothDataServiceConnection.IsConnected && bluetoothDataServiceConnection.StartWalking != null &&!bluetoothDataServiceConnection.StopWalkingDialogsStarted)
            {
                SMWTEnded?.Invoke(sender, e);
                return;
            }

            BTStateReceiver.BluetoothDisabled -= ResponseHandler_onBluetoothTurnOff;
            BTStateReceiver.BluetoothEnabled -= BTStateReceiver_BluetoothEnabled;
            OnStopBtnClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Builds fresh page fragments from the current ChannelsCount and SamplingFrequency,
        /// attaches them to the pager and tabs and opens the training info page. The page-change
        /// callback is registered before the adapter is set.
        /// </summary>
        private void InitFragments()
        {
            var fragmentList = new List<AndroidX.Fragment.App.Fragment>();

            ecgViewFragment = new ECGViewFragment(ChannelsCount, SamplingFrequency, true);
            fragmentList.Add(ecgViewFragment);

            trainingInfoFragment = new TrainingInfoFragment();
            fragmentList.Add(trainingInfoFragment);

            // Offline courses get no chat page, so the pager holds two pages and no chat fragment
            // is created.
            if (!Repository.GetCourseSettings().IsOffline)
            {
                chatFragment = new ChatFragment(false, false);
                fragmentList.Add(chatFragment);
            }

            var rightAdapter = new DefaultPageAdapter(this, fragmentList);
            viewPager.RegisterOnPageChangeCallback(new PageChangeCallback(OnPageChanged));
            viewPager.Adapter = rightAdapter;
            // Page 1 is TrainingInfoPage; false skips the scroll animation.
            viewPager.SetCurrentItem(1, false);
            new TabLayoutMediator(tabLayout, viewPager, true, new AppTabConfigurationStrategy()).Attach();

            ecgViewFragment.UserEventClicked += EcgViewFragment_UserEventClicked;
            ecgViewFragment.UserCommentRequested += EcgViewFragment_UserCommentRequested;
        }

        private void EcgViewFragment_UserCommentRequested(object sender, EventArgs e)
        {
            ShowEnterCommentDialog();
        }

        private void EcgViewFragment_UserEventClicked(object sender, EventArgs e)
        {
            bluetoothDataServiceConnection.Binder?.Service?.UserEventEmmited();
        }

        /// <summary>
        /// Shows the control buttons only on the training info page; the other two pages hide them
        /// and close the write-data menu. ECG monitoring runs only while its own page is shown.
        /// </summary>
        private void OnPageChanged(int position)
        {
            switch (position)
            {
                case (int)PageNames.ECGViewPage:
                    HideMenu();
                    ecgViewFragment?.SetMonitoring(true);
                    stopTraining.Visibility = ViewStates.Gone;
                    addUserEvent.Visibility = ViewStates.Gone;
                    buttonsLayout.Visibility = ViewStates.Gone;
                    toogleSoundNotificationsData.Visibility = ViewStates.Gone;
                    writeData.Visibility = ViewStates.Gone;
                    break;
                case (int)PageNames.TrainingInfoPage:
                    ecgViewFragment?.SetMonitoring(false);
                    stopTraining.Visibility = ViewStates.Visible;
                    addUserEvent.Visibility = ViewStates.Visible;
                    buttonsLayout.Visibility = ViewStates.Visible;
                    toogleSoundNotificationsData.Visibility = ViewStates.Visible;
                    // The write-data button stays hidden during a 6MWT training, through
                    // WriteDataVisibility.
                    writeData.Visibility = WriteDataVisibility;
                    break;
                case (int)PageNames.ChatPage:
                    HideMenu();
                    ecgViewFragment?.SetMonitoring(false);
                    stopTraining.Visibility = ViewStates.Gone;
                    addUserEvent.Visibility = ViewStates.Gone;
                    buttonsLayout.Visibility = ViewStates.Gone;
                    toogleSoundNotificationsData.Visibility = ViewStates.Gone;
                    writeData.Visibility = ViewStates.Gone;
                    break;
            }
        }

        /// <summary>
        /// Lets the host offer or hide the walking start button.
        /// </summary>
        internal void SetStartWalkingBtnVisibility(bool isVisible)
        {
            startWalking.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Stores the walk start on the connection, which later routes stop requests to SMWTEnded,
        /// and records a start-walking event stamped with the current time in the current culture's
        /// default format. The button is hidden so the start is recorded once.
        /// </summary>
        private void StartWalking_Click(object sender, EventArgs e)
        {
            bluetoothDataServiceConnection.StartWalking = DateTime.Now;
            bluetoothDataServiceConnection.Binder.EnterEvent(ECGMomentTypeEnum.eventStartWalking, DateTime.Now.ToString());
            startWalking.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Opens the comment dialog; OK hides the keyboard, keeps the dialog open when the text is
        /// blank, and otherwise sends the text as a text event and closes it.
        /// </summary>
        private void ShowEnterCommentDialog()
        {
            var dialogBuilder = new MaterialAlertDialogBuilder(Context, Resource.Style.ViewDropShadowStyle);

            var dialogView = LayoutInflater.Inflate(Resource.Layout.dialog_enter_comment, null);
            dialogBuilder.SetView(dialogView);

            var messageText = dialogView.FindViewById<EditText>(Resource.Id.txtMessage);

            var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            var dlg = dialogBuilder.Show();
            InitEnterValueDialog(dialogView, messageText, dlg,
                (sender, e) =>
                {
                    imm.HideSoftInputFromWindow(dialogView.WindowToken, 0);
                    if (string.IsNullOrWhiteSpace(messageText.Text))
                    {
                        return;
                    }

                    bluetoothDataServiceConnection.Binder.EnterEvent(ECGMomentTypeEnum.eventText, messageText.Text);
                    dlg?.Dismiss();
                });
        }

        /// <summary>
        /// Blood pressure dialog: both fields must parse as integers. Both blank, or either one not
        /// a whole number, leaves the dialog open and sends nothing; 120 and 80 are sent as the
        /// event text 120/80.
        /// </summary>
        private void TrainingFragment_Click_BP(object sender, EventArgs e)
        {
            HideMenu();
            var dialogBuilder = new MaterialAlertDialogBuilder(Context, Resource.Style.ViewDropShadowStyle);

            var dialogView = LayoutInflater.Inflate(Resource.Layout.dialog_enter_bp, null);
            dialogBuilder.SetView(dialogView);

            var systolicText = dialogView.FindViewById<EditText>(Resource.Id.txtSystolicBP);
            var diastolicText = dialogView.FindViewById<EditText>(Resource.Id.txtDiastolicBP);

            var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            var dlg = dialogBuilder.Show();
            InitEnterValueDialog(dialogView, systolicText, dlg,
                (dialogSender, dialogArgs) =>
                {
                    imm.HideSoftInputFromWindow(dialogView.WindowToken, 0);
                    if (string.IsNullOrWhiteSpace(systolicText.Text) && string.IsNullOrWhiteSpace(diastolicText.Text))
                    {
                        return;
                    }

                    if (!int.TryParse(systolicText.Text, out int systolicValue))
                    {
                        return;
                    }

                    if (!int.TryParse(diastolicText.Text, out int diastolicValue))
                    {
                        return;
                    }

                    bluetoothDataServiceConnection.Binder.EnterEvent(ECGMomentTypeEnum.eventBP, string.Format("{0}/{1}", systolicValue, diastolicValue));
                    dlg?.Dismiss();
                });
        }

        /// <summary>
        /// SpO2 dialog: entry is limited by DecimalDigitsInputFilter, and a parsed reading such as
        /// 97,5 reaches the service as 97.5 through EnterSpO2 rather than as a text event.
        /// </summary>
        private void TrainingFragment_Click_SpO2(object sender, EventArgs e)
        {
            HideMenu();
            var dialogBuilder = new MaterialAlertDialogBuilder(Context, Resource.Style.ViewDropShadowStyle);

            var dialogView = LayoutInflater.Inflate(Resource.Layout.dialog_enter_spo2, null);
            dialogBuilder.SetView(dialogView);

            var captionText = dialogView.FindViewById<TextView>(Resource.Id.tvSpO2Title);
            captionText.SetText(Resource.String.SpO2Title);

            var spo2Text = dialogView.FindViewById<EditText>(Resource.Id.txtSpO2);
            spo2Text.SetFilters(new IInputFilter[] { new DecimalDigitsInputFilter(2, 1) });

            var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            var dlg = dialogBuilder.Show();
            InitEnterValueDialog(dialogView, spo2Text, dlg,
                (dialogSender, dialogArgs) =>
                {
                    imm.HideSoftInputFromWindow(dialogView.WindowToken, 0);
                    if (string.IsNullOrWhiteSpace(spo2Text.Text))
                    {
                        return;
                    }

                    // A comma is read as the decimal point, as a dot is, in every culture. The
                    // filter allows at most 2 integer digits and 1 decimal.
                    if (!double.TryParse(spo2Text.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double spo2Value))
                    {
                        return;
                    }

                    bluetoothDataServiceConnection.Binder.EnterSpO2(spo2Value);
                    dlg?.Dismiss();
                });
        }

        /// <summary>
        /// Shared dialog setup: OK runs positiveAction, the keyboard hides whenever the dialog is
        /// dismissed, and the edit field gets focus with the keyboard shown after a 200 ms delay,
        /// giving the just-shown dialog time to take window focus.
        /// </summary>
        private void InitEnterValueDialog(View dialogView,
            EditText editTextView,
            AlertDialog dlg,
            EventHandler positiveAction)
        {
            var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            var sendButton = dialogView.FindViewById<Button>(Resource.Id.btnOk);
            sendButton.Click += positiveAction;
            dlg.DismissEvent += (sender, e) =>
            {
                imm.HideSoftInputFromWindow(editTextView.WindowToken, HideSoftInputFlags.NotAlways);
            };

            editTextView.FocusableInTouchMode = true;
            editTextView.RequestFocus();
            editTextView.PostDelayed(() => { imm.ShowSoftInput(editTextView, 0); }, 200);
        }

        /// <summary>
        /// Closes the hosting activity.
        /// </summary>
        private void DestroyActivity_Click(object sender, EventArgs e)
        {
            Activity.Finish();
        }

        /// <summary>
        /// Writes the heart rate into the info page's text view, skipping it while that view is not
        /// yet created.
        /// </summary>
        public void OnCalcHR(int hrValue)
        {
            var textView = trainingInfoFragment.textViewHR;
            if (textView != null)
            {
                textView.Text = hrValue.ToString();
            }
        }

        /// <summary>
        /// Replaces the chart entries from heart-rate JSON; null or empty JSON, or fewer than three
        /// values, keeps the current entries. The last argument is the record duration minus
        /// CHART_TIME_SPAN: a 420 s record gives 120, and a record shorter than 300 s gives a
        /// negative number.
        /// </summary>
        public void UpdateEntries(string hrData, TimeSpan duration)
        {
            if (hrData != null && hrData != "")
            {
                var hRData = JsonConvert.DeserializeObject<HRData>(hrData);
                if (hRData.hrValues.Count > 2)
                {
                    entries.Clear();
                    entries = ECGLineChart.CastHRDataToChartEntry(hRData, red, yellow, colorNeutral, RateMax, RateMin, true, (int)(duration.TotalSeconds - CHART_TIME_SPAN));
                }
            }
        }

        /// <summary>
        /// Creates the chart on first use with the heart-rate bounds current at that moment, then
        /// hands it the entries. Nothing is drawn until there are more than two entries and the
        /// info page's chart view exists. An ObjectDisposedException, raised when the underlying
        /// native view is gone, is logged and ignored.
        /// </summary>
        private void DrawChart()
        {
            try
            {
                if (entries.Count > 2 && trainingInfoFragment.chartView != null)
                {
                    if (trainingInfoFragment.chartView.Chart == null)
                    {
                        trainingInfoFragment.chartView.Chart = new ECGLineChart()
                        {
                            LineMode = LineMode.Straight,
                            PointMode = PointMode.None,
                            IsAnimated = false,
                            LowerHRBound = RateMin,
                            UpperHRBound = RateMax,
                            LabelTextSize = 36,
                            RangeTextColor = SKColor.Parse(AppResources.Get(Context, Resource.Color.ColorTextPrimary)),
                            BoundaryLinesColor = SKColor.Parse("#D9D9D9"),
                            LineAreaAlpha = 10,
                            ReferenceValues = new int[] { 60, 100, 140 },
                            MaxValue = 170,
                            MinValue = 30,
                            Margin = 1f,
                        };
                    }

                    trainingInfoFragment.chartView.Chart.Entries = entries;
                }
            }
            catch (ObjectDisposedException ex)
            {
                Log.Error(TAG, ex.Message);
            }
        }

        /// <summary>
        /// Formats elapsed time as mm:ss, or hh:mm:ss when the hour component is non-zero, and
        /// appends the planned time after a slash: 75 s alone is 01:15, 3725 s is 01:02:05, and 75
        /// s of a 600 s plan is 01:15/10:00.
        /// </summary>
        public static string GetDurationText(TimeSpan duration, TimeSpan? fullDuration)
        {
            string actualDuration;
            if (duration.Hours > 0)
            {
                actualDuration = duration.ToString(@"hh\:mm\:ss");
            }
            else
            {
                actualDuration = duration.ToString(@"mm\:ss"); 
            }
            string full;
            if (fullDuration != null)
            {
                if (fullDuration.Value.Hours > 0)
                {
                    full = fullDuration.Value.ToString(@"hh\:mm\:ss");
                }
                else
                {
                    full = fullDuration.Value.ToString(@"mm\:ss");
                }
                return actualDuration + "/" + full;
            }
            else return actualDuration;
        }

        /// <summary>
        /// Refreshes progress and chart, then writes the elapsed text into the visible header's own
        /// duration field. Break headers return early; a red stop keeps its field until
        /// TrainingController.RedStopTimeout seconds have passed since it appeared, a rate header
        /// until ExpandTimeout, after which it gives way and control falls through to the default
        /// text.
        /// </summary>
        public void UpdateDuration(TimeSpan trainingDuration, TimeSpan? plannedDuration, TimeSpan recordDuration)
        {
            var hrData = HrDatarequest?.Invoke();

            UpdateProgress(trainingDuration, plannedDuration);

            UpdateEntries(hrData, recordDuration);
            DrawChart();
            switch (currentHeader)
            {
                case Header.ElectrodeBreak:
                    textViewDurationBreaks.Text = GetDurationText(trainingDuration, plannedDuration);
                    return;
                case Header.DeviceBreak:
                    textViewDurationDeviceBreaks.Text = GetDurationText(trainingDuration, plannedDuration);
                    return;
                case Header.RedStop:
                    // lastHeaderChange is set here, because ShowHeader stored it when the red stop
                    // appeared.
                    if ((DateTime.Now - lastHeaderChange.Value).TotalSeconds < TrainingController.RedStopTimeout)
                    {
                        textViewDurationRed.Text = GetDurationText(trainingDuration, plannedDuration);
                        return;
                    }
                    else
                    {
                        // currentHeader becomes ElectrodeBreak first so ShowElectrodeBreak passes
                        // its red-stop check; the break layout itself appears after the 500 ms
                        // debounce, since showing the red stop cleared lastBreakStart.
                        if (hasBreaksNow)
                        {
                            currentHeader = Header.ElectrodeBreak;
                            ShowElectrodeBreak(lastBreaks);
                        }
                        else
                        {
                            ShowHeader(Header.Default);
                        }
                    }
                    break;
                case Header.IncreaseRate:
                case Header.DecreaseRate:
                    if ((DateTime.Now - lastHeaderChange.Value).TotalSeconds < ExpandTimeout)
                    {
                        var data = GetDurationText(trainingDuration, plannedDuration);
                        // Both rate headers share one value, as only one of them is visible at a
                        // time.
                        textViewDurationDecreaseRate.Text = data;
                        textViewDurationRaiseRate.Text = data;
                        return;
                    }
                    else
                    {
                        ShowHeader(Header.Default);
                    }
                    break;
                case Header.Default:
                    break;
            }

            // Reached for Default and after an expired red-stop or rate header.
            textViewDuration.Text = GetDurationText(trainingDuration, plannedDuration);
        }

        /// <summary>
        /// Leaves the bar alone without a planned duration. Progress is elapsed over planned as a
        /// percentage: 300 s of a 600 s plan is 50.
        /// </summary>
        public void UpdateProgress(TimeSpan trainingDuration, TimeSpan? plannedDuration)
        {
            if (plannedDuration != null)
            {
                // ProgressBar.Min can only be set from API 26, so older devices keep the default
                // range.
                if ((int)Build.VERSION.SdkInt >= 26)
                {
                    // Widens the range by 40 dp on each side, expressed as a percent of the bar
                    // width: 40 dp at density 2.75 is 110 px, and on a 1000 px bar 110 × 100 /
                    // 1000 = 11 gives a range from -11 to 111. A bar not yet laid out has width 0
                    // and gets no widening.
                    var expandDistance = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 40f, Context.Resources.DisplayMetrics);
                    var pbWidth = currentProgressBar.Width;
                    var expandPercent = pbWidth > 0 ? expandDistance * 100 / pbWidth : 0;
                    currentProgressBar.Min = 0 - expandPercent;
                    currentProgressBar.Max = 100 + expandPercent;
                }
                var progress = (trainingDuration.TotalSeconds / plannedDuration.Value.TotalSeconds) * 100;
                currentProgressBar.Progress = (int)progress;
            }
        }

        public void UpdateStepCount(int stepCount)
        {
        }

        public void UpdateStepRate(int stepRate)
        {
        }

        /// <summary>
        /// Device thresholds: above 85 full, above 70 four bars, above 45 three, above 20 two,
        /// otherwise the empty icon with the percentage shown; 50 gives three bars and 15 shows
        /// 15%. The last two branches produce the same display.
        /// </summary>
        public void UpdateDeviceChargeLevel(int chargeLevel)
        {
            if (chargeLevel > 85)
            {
                deviceBattery.Background = Context.GetDrawable(BATTERY_FULL_ICON);
                deviceBatteryLevel.Visibility = ViewStates.Gone;
                return;
            }
            if (chargeLevel > 70)
            {
                deviceBattery.Background = Context.GetDrawable(BATTERY_4_ICON);
                deviceBatteryLevel.Visibility = ViewStates.Gone;
                return;
            }
            if (chargeLevel > 45)
            {
                deviceBattery.Background = Context.GetDrawable(BATTERY_3_ICON);
                deviceBatteryLevel.Visibility = ViewStates.Gone;
                return;
            }
            if (chargeLevel > 20)
            {
                deviceBattery.Background = Context.GetDrawable(BATTERY_2_ICON);
                deviceBatteryLevel.Visibility = ViewStates.Gone;
                return;
            }
            if (chargeLevel > 9)
            {
                deviceBattery.Background = Context.GetDrawable(BATTERY_EMPTY_ICON);
                deviceBatteryLevel.Visibility = ViewStates.Visible;
                deviceBatteryLevel.Text = string.Format("{0}%", chargeLevel);
                return;
            }

            deviceBattery.Background = Context.GetDrawable(BATTERY_EMPTY_ICON);
            deviceBatteryLevel.Visibility = ViewStates.Visible;
            deviceBatteryLevel.Text = string.Format("{0}%", chargeLevel);
        }

        /// <summary>
        /// Phone thresholds sit lower than the device ones: above 80 full, 60 four bars, 40 three,
        /// 20 two; a reading of 82 shows full here but four bars on the device indicator.
        /// </summary>
        public void UpdatePhoneChargeLevel(int chargeLevel)
        {
            if (chargeLevel > 80)
            {
                phoneBattery.Background = Context.GetDrawable(BATTERY_FULL_ICON);
                phoneBatteryLevel.Visibility = ViewStates.Gone;
                return;
            }
            if (chargeLevel > 60)
            {
                phoneBattery.Background = Context.GetDrawable(BATTERY_4_ICON);
                phoneBatteryLevel.Visibility = ViewStates.Gone;
                return;
            }
            if (chargeLevel > 40)
            {
                phoneBattery.Background = Context.GetDrawable(BATTERY_3_ICON);
                phoneBatteryLevel.Visibility = ViewStates.Gone;
                return;
            }
            if (chargeLevel > 20)
            {
                phoneBattery.Background = Context.GetDrawable(BATTERY_2_ICON);
                phoneBatteryLevel.Visibility = ViewStates.Gone;
                return;
            }
            if (chargeLevel > 9)
            {
                phoneBattery.Background = Context.GetDrawable(BATTERY_EMPTY_ICON);
                phoneBatteryLevel.Visibility = ViewStates.Visible;
                phoneBatteryLevel.Text = string.Format("{0}%", chargeLevel);
                return;
            }

            phoneBattery.Background = Context.GetDrawable(BATTERY_EMPTY_ICON);
            phoneBatteryLevel.Visibility = ViewStates.Visible;
            phoneBatteryLevel.Text = string.Format("{0}%", chargeLevel);
        }

        /// <summary>
        /// Forwards ECG samples to the ECG page; ignored while that page does not exist.
        /// </summary>
        public void UpdateCurves(float[][] data)
        {
            ecgViewFragment?.UpdateCurves(data);
        }

        /// <summary>
        /// The only button, OK, closes the hosting activity.
        /// </summary>
        public void DisplayFinishMessage()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(Context);
            alert.SetTitle(Resources.GetText(Resource.String.TrainingFragment_stopTraining_alert_title));
            alert.SetMessage(Resources.GetText(Resource.String.TrainingFragment_training_end_alert_body));
            alert.SetPositiveButton(Resources.GetText(Resource.String.common_ok), delegate (object senderAlert, DialogClickEventArgs args)
            {
                Activity.Finish();
            });
            alert.Create().Show();
        }

        /// <summary>
        /// Replaces the header titles with the time-limit text and reweights the charge and
        /// session-time columns 4 to 3. GetText throws IllegalStateException when the fragment is
        /// not attached to a context, and the update is then skipped.
        /// </summary>
        public void DisplayTimeLimitReachedMessage()
        {
            try
            {
                var holdOnColor = GetText(Resource.String.time_limit_reached);
                textViewHeader.Text = holdOnColor;
                textViewRaiseRateHeader.Text = holdOnColor;
                textViewDecreaseRateHeader.Text = holdOnColor;
                chargeLevel.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 4f);
                sessionTime.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 3f);
                textViewBreakHeader.Text = holdOnColor + "\r\n" + GetText(Resource.String.electrodes_are_switched_off);
            }
            catch (Java.Lang.IllegalStateException)
            {
                return;
            }
        }

        private void ShowImpedances()
        {
            ShowHeader(Header.ElectrodeBreak);
        }

        /// <summary>
        /// Reads a JSON object mapping electrode names to numbers: 0 marks a break (-1), any other
        /// value contact (1). Only electrodes enabled in the montage are kept, and a name that is
        /// not an ECGElectrode member makes Enum.Parse throw. Null or empty input changes nothing.
        /// </summary>
        public void ShowElectrodeBreak(string breaksInJSON)
        {
            if (string.IsNullOrEmpty(breaksInJSON))
            {
                return;
            }

            lock (impedanceLocker)
            {
                lastBreaks = breaksInJSON;

                var ecgBreaks = JObject.Parse(breaksInJSON);
                var ecgElectrodeList = new List<ECGElectrode>();
                var breaksList = new List<float>();

                foreach (var electrode in ecgBreaks.Properties())
                {
                    var electrodeName = Enum.Parse<ECGElectrode>(electrode.Name);
                    if (Course.GetMontageEnabledElectodes().Contains(electrodeName))
                    {
                        ecgElectrodeList.Add(electrodeName);
                        breaksList.Add(electrode.Value.Value<int>() == 0 ? -1 : 1);
                    }
                }

                // Recorded before the precedence check, so a later red-stop expiry in
                // UpdateDuration sees the latest state even though the header and impedance view
                // are left unchanged now.
                hasBreaksNow = breaksList.Any(val => val == -1);
                if (currentHeader == Header.RedStop || currentHeader == Header.DeviceBreak)
                {
                    return;
                }

                if (hasBreaksNow)
                {
                    // Debounce: the first break report starts a 500 ms delay, and if breaks clear
                    // within it the else branch cancels the delay so the header never shows.
                    // Reports arriving during the delay do not restart it.
                    if (lastBreakStart == null)
                    {
                        lastBreakStart = DateTime.Now;
                        breaksDebounceCTS = new CancellationTokenSource();
                        var token = breaksDebounceCTS.Token;

                        // The continuation runs on a pool thread after the delay, so the header
                        // change is posted to the UI thread; NotOnCanceled skips it once the token
                        // is cancelled.
                        var tmp = Task.Delay(500, token).ContinueWith(t =>
                        {
                            Activity.RunOnUiThread(() =>
                            {
                                ShowImpedances();
                            });
                        }, TaskContinuationOptions.NotOnCanceled);
                    }
                }
                else
                {
                    // Clearing lastBreakStart lets the next break start a fresh debounce. Only the
                    // electrode-break header gives way; a rate header keeps its timeout.
                    breaksDebounceCTS?.Cancel();
                    breaksDebounceCTS?.Dispose();
                    breaksDebounceCTS = null;
                    lastBreakStart = null;
                    if (currentHeader == Header.ElectrodeBreak)
                        ShowHeader(Header.Default);
                }

                // Each kept electrode maps to its -1 or 1 value and a flag that is true for a
                // break, the form ImpedanceDataArgs takes.
                var breaks = new Dictionary<ECGElectrode, (double, bool)>();
                for (var i = 0; i < ecgElectrodeList.Count; i++)
                {
                    breaks[ecgElectrodeList[i]] = (breaksList[i], breaksList[i] == -1);
                }

                var impedances = new ImpedanceDataArgs(breaks);
                trainingInfoFragment.impedanceView?.SetImpedances(impedances);
            }
        }

        private void ShowHeader(Header h)
        {
            // Red stop and device break outrank electrode breaks, so a pending debounced electrode
            // header is cancelled here rather than allowed to replace them after its delay. Breaks
            // still present afterwards start a fresh debounce.
            if(h == Header.RedStop || h == Header.DeviceBreak)
            {
                breaksDebounceCTS?.Cancel();
                lastBreakStart = null;
            }

            // Exactly one header layout is visible for any value of h.
            defaultHeader.Visibility = h == Header.Default ? ViewStates.Visible : ViewStates.Gone;
            breaksHeader.Visibility = h == Header.ElectrodeBreak ? ViewStates.Visible : ViewStates.Gone;
            decreaseRateHeader.Visibility = h == Header.DecreaseRate ? ViewStates.Visible : ViewStates.Gone;
            increaseRateHeader.Visibility = h == Header.IncreaseRate ? ViewStates.Visible : ViewStates.Gone;
            redStopHeader.Visibility = h == Header.RedStop ? ViewStates.Visible : ViewStates.Gone;
            breaksDevice.Visibility = h == Header.DeviceBreak ? ViewStates.Visible : ViewStates.Gone;
            
            // The impedance view takes the chart's place while the electrode-break header is
            // shown.
            if (trainingInfoFragment.chartView != null)
            {
                trainingInfoFragment.chartView.Visibility = h == Header.ElectrodeBreak ? ViewStates.Gone : ViewStates.Visible;
            }
            if (trainingInfoFragment.impedanceView != null)
            {
                trainingInfoFragment.impedanceView.Visibility = h == Header.ElectrodeBreak ? ViewStates.Visible : ViewStates.Gone;
            }

            // The red-stop reason text shows only when the course settings have ShowEvents equal
            // to 1.
            textViewRedHeaderReason.Visibility = Repository.GetCourseSettings().ShowEvents == 1 ? ViewStates.Visible : ViewStates.Gone;
            lastHeaderChange = DateTime.Now;
            currentHeader = h;

            // Status bar colour and heart-rate text colour for each header; headers that do not
            // set fontColorId2 keep its starting value.
            var fontColorId1 = Resource.Color.ColorWhite;
            var fontColorId2 = Resource.Color.MaskedEditText_TextPrimaryUnderline;
            // Read from the outgoing bar and written to the incoming one below, so switching
            // headers does not reset the visible progress.
            var progress = currentProgressBar.Progress;
            switch (h)
            {
                case Header.DecreaseRate:
                    fontColorId1 = Resource.Color.ColorNigthMain;
                    fontColorId2 = Resource.Color.MaskedEditText_TextPrimaryUnderline;
                    currentProgressBar = progressBarDecreaseRate;
                    break;
                case Header.ElectrodeBreak:
                    fontColorId1 = Resource.Color.ColorNigthOrange;
                    currentProgressBar = progressBarBreaksElectrode;
                    break;
                case Header.Default:
                    fontColorId1 = Resource.Color.ColorWhite;
                    fontColorId2 = Resource.Color.MaskedEditText_TextPrimaryUnderline;
                    currentProgressBar = progressBar;
                    break;
                case Header.IncreaseRate:
                    fontColorId1 = Resource.Color.ColorWhite;
                    fontColorId2 = Resource.Color.ColorYellow;
                    currentProgressBar = progressBarIncreaseRate;
                    break;
                case Header.RedStop:
                    fontColorId1 = Resource.Color.ColorNigthRed;
                    currentProgressBar = progressBarRedStop;
                    break;
                case Header.DeviceBreak:
                    fontColorId1 = Resource.Color.ColorNigthRed;
                    currentProgressBar = progressBarBreakDevice;
                    break;

            }

            currentProgressBar.Progress = progress;
            
            // Activity is null while the fragment is detached, and the colours are then skipped.
            if (Activity != null)
            {
                Activity.Window.SetStatusBarColor(new Color(Context.GetColor(fontColorId1)));
                trainingInfoFragment.textViewHR?.SetTextColor(new Color(Context.GetColor(fontColorId2)));
            }
        }

        /// <summary>
        /// High load shows the DecreaseRate header unless a red stop or an electrode-break header
        /// is current; a device-break header can be replaced.
        /// </summary>
        public void ShowHighLoad()
        {
            if (currentHeader == Header.RedStop || currentHeader == Header.ElectrodeBreak)
            {
                return;
            }

            ShowHeader(Header.DecreaseRate);
        }

        /// <summary>
        /// Moves to the info page and covers the pager with the no-connection layout; the
        /// device-break header with disconnection texts follows unless a red stop holds the header.
        /// </summary>
        public void ShowDeviceDisconnected()
        {
            viewPager.SetCurrentItem(1, false);
            noConnectionLayout.Visibility = ViewStates.Visible;
            tabLayout.Visibility = ViewStates.Gone;
            viewPager.Visibility = ViewStates.Gone;

            if (currentHeader == Header.RedStop)
            {
                return;
            }

            textViewDeviceBreakTitle.Text = GetText(Resource.String.breakdevice_title_disconnected);
            textViewDeviceBreakSubtitle.Text = GetText(Resource.String.breakdevice_subtitle_disconnected);
            ShowHeader(Header.DeviceBreak);
        }

        /// <summary>
        /// Reverses ShowDeviceDisconnected; a red stop keeps its header, otherwise Default replaces
        /// whatever was shown.
        /// </summary>
        public void ShowDeviceReconnected()
        {
            noConnectionLayout.Visibility = ViewStates.Gone;
            tabLayout.Visibility = ViewStates.Visible;
            viewPager.Visibility = ViewStates.Visible;

            if (currentHeader == Header.RedStop)
            {
                return;
            }

            ShowHeader(Header.Default);
        }

        /// <summary>
        /// Same precedence as ShowHighLoad: blocked only by a red stop or an electrode-break
        /// header.
        /// </summary>
        public void ShowIncreaseRate()
        {
            if (currentHeader == Header.RedStop || currentHeader == Header.ElectrodeBreak)
            {
                return;
            }

            ShowHeader(Header.IncreaseRate);
        }

        /// <summary>
        /// A red stop already shown keeps its first reason and start time, so a repeated event
        /// neither extends it nor changes the text.
        /// </summary>
        public void ShowRedEvent(string data)
        {
            if (currentHeader == Header.RedStop)
            {
                return;
            }

            textViewRedHeaderReason.Text = data;
            ShowHeader(Header.RedStop);
        }

        /// <summary>
        /// Rebuilds every page with the device's channel count and sampling frequency.
        /// </summary>
        public void UpdateDeviceInfo(int count, int samplingFrequency)
        {
            ChannelsCount = count;
            SamplingFrequency = samplingFrequency;
            InitFragments();
        }

        /// <summary>
        /// Handles a static event, so it first checks that the fragment is attached. Shows the
        /// no-connection overlay and asks the system to enable Bluetooth, then shows the
        /// device-break header with Bluetooth texts unless a red stop holds it.
        /// </summary>
        private void ResponseHandler_onBluetoothTurnOff()
        {
            if (!IsAdded) return;

            viewPager.SetCurrentItem(1, false);
            noConnectionLayout.Visibility = ViewStates.Visible;
            tabLayout.Visibility = ViewStates.Gone;
            viewPager.Visibility = ViewStates.Gone;
            var enableBluetoothIntent = new Intent(Android.Bluetooth.BluetoothAdapter.ActionRequestEnable);
            StartActivityForResult(enableBluetoothIntent, TURN_ON_BLUETOOTH_CODE);

            if (currentHeader == Header.RedStop)
            {
                return;
            }

            textViewDeviceBreakTitle.Text = GetText(Resource.String.breakdevice_title_bluetooth_disabled);
            textViewDeviceBreakSubtitle.Text = GetText(Resource.String.breakdevice_subtitle_bluetooth_disabled);
            ShowHeader(Header.DeviceBreak);
        }

        /// <summary>
        /// Mirrors the turn-off handler: restores the pager and returns to Default unless a red
        /// stop is current.
        /// </summary>
        private void BTStateReceiver_BluetoothEnabled()
        {
            if (!IsAdded) return;

            noConnectionLayout.Visibility = ViewStates.Gone;
            tabLayout.Visibility = ViewStates.Visible;
            viewPager.Visibility = ViewStates.Visible;

            if (currentHeader == Header.RedStop)
            {
                return;
            }

            ShowHeader(Header.Default);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == TURN_ON_BLUETOOTH_CODE)
            {
            }

        }

        /// <summary>
        /// Does nothing when no chat page was created for an offline course.
        /// </summary>
        public void UpdateChat()
        {
            chatFragment?.RefreshChat();
        }

        /// <summary>
        /// Index 2 is ChatPage; without a chat page the pager never reaches it, so the result is
        /// false.
        /// </summary>
        public bool FocusInChat()
        {
            return viewPager.CurrentItem.Equals(2);
        }

        /// <summary>
        /// Hides the write-data button while the active training is a 6MWT training.
        /// </summary>
        private ViewStates WriteDataVisibility => Course.ActiveTrainingIs6MWT()==1 ? ViewStates.Gone : ViewStates.Visible;
    }
}
