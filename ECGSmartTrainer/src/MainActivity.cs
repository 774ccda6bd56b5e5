/*
 * Hosts the main screen: a bottom navigation bar switches between four fragments that are created
 * once in OnCreate and swapped in a single frame, while DoTransition slides a weighted indicator
 * under the selected item. On start it sends a PING broadcast and waits two seconds for a PONG. A
 * PONG that reports RECORDING jumps to TrainingActivity; if none arrives, unfinished trainings are
 * committed and the user may be prompted about an uncommitted EDF file. Receivers are registered
 * and unregistered in matching lifecycle pairs: the PONG receiver in OnStart and OnStop, the
 * Firebase receiver in OnResume and OnPause. Course link status decides which navigation items are
 * enabled or visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Android.App; 
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using Android.OS;
using Android.Content.PM;
using Android.Widget;
using Android.Content;
using Android.Gms.Common;
using AndroidX.Fragment.App;
using Google.Android.Material.BottomNavigation;
using Android.Content.Res;
using Android.Graphics;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Net;
using Android.Util;
using Android.Transitions;
using AndroidX.Work;
using static Android.Gms.Common.Apis.GoogleApiClient;
using static Android.Icu.Text.ListFormatter;
using Google.Android.Material.Navigation;
using Android.Provider;

using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;
using MelraVex.Components.Converters.EdfClasses;
using MelraVex.DataMgr.FileClasses;

using SQLite;
using Android.Text;
using Android.Preferences;
using Android.Text.Format;
using DateFormat = Android.Text.Format.DateFormat;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Fragment = AndroidX.Fragment.App.Fragment;
using Android.Bluetooth;

namespace ECGSmartTrainer
{
    [Activity(Label = "@string/app_name", Name = "com.melravex.ecgsmarttrainer.MainActivity", Theme = "@style/AppTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Locale)]
    [IntentFilter(new[] { INCOMING_MESSAGE_ACTION }, Categories = new[] { Intent.CategoryDefault })]
    public class MainActivity : AppCompatActivity, BottomNavigationView.IOnNavigationItemSelectedListener,
                                                NavigationBarView.IOnItemSelectedListener, ISupportChatUpdate
    {
        const string TAG = "MainActivity";
        // Request code for the storage manager screen; OnActivityResult matches it to run the
        // unsaved EDF check again.
        public const int MANAGE_STORAGE_ACTIVITY_RESULT = 6060;
        // Set when the course PIN should be entered. It is saved in OnSaveInstanceState and
        // restored in OnCreate, so it survives recreation such as a locale change.
        public bool enterPin;
        // One-shot guard for EnterCoursePin. It is not saved, so it resets when the activity
        // instance is recreated.
        public bool pinRequested;
        // The four tab fragments are kept for the activity's lifetime and reused on every switch,
        // so each tab keeps its own fragment object.
        Fragment homeFragment;
        Fragment courseFragment;
        Fragment preferencesFragment;
        Fragment chatFragment;

        bool batteryOptimizationRequested;

        public const int SELECT_DEVICE_CODE = 0;
        public const string NOTIFICATION_CHANNEL_ID = "DALNODEX_NOTIF";
        public const string INCOMING_MESSAGE_ACTION = "com.melravex.ecgsmarttrainer.IncomingMessage";
        public const string TRAINING_REMINDER_ACTION = "com.melravex.ecgsmarttrainer.TrainingReminder";


        ConnectivityManager connectivityManager;

        // Created and registered in OnResume and unregistered and cleared in OnPause, so it is
        // only live while the activity is in the foreground.
        FirebaseBroadcastReceiver? fbReceiver;
        IntentFilter? fbIntentFilter;

        private PongBroadcastReceiver? _pongReceiver;

        // Tag for the only back stack entry LoadFragment ever adds. Popping inclusively by this
        // tag before each switch keeps the back stack at most one entry deep.
        private static string BACK_STACK_ROOT_TAG = "root_fragment";

        // The fragment currently shown in fragment_frame. LoadFragment, OnBackPressed and
        // FocusInChat compare it against the tab fields by reference.
        Fragment? selectedFragment;
        public bool exitingApp = false;

        // Set by PongBroadcastReceiver only when the service reports RECORDING. The delayed check
        // in OnCreate reads it to decide whether cleanup runs.
        private bool pongReceived = false;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            NotificationHelper.Instance.InitNotificationChannels();

            if (savedInstanceState != null)
            {
                // Restores the PIN flag written by OnSaveInstanceState when the activity is
                // rebuilt.
                enterPin = savedInstanceState.GetBoolean("enter_pin", false);
            }

            // If the stored istraining preference is true, TrainingActivity is started right away.
            // SingleTop avoids stacking a second copy if it is already on top.
            if (Xamarin.Essentials.Preferences.Get(Resources.GetString(Resource.String.istraining), false))
            {
                Intent trainingIntent = new Intent(Android.App.Application.Context, typeof(TrainingActivity));
                trainingIntent.SetFlags(ActivityFlags.SingleTop);
                StartActivity(trainingIntent);
            }

            // The result is not used here. On a device with a non-resolvable Play Services error,
            // the call finishes the activity.
            IsPlayServicesAvailable();
            CreateNotificationChannel();
            AlarmReceiver.ScheduleAlarms(this, debug: false);

            SetContentView(Resource.Layout.activity_main);

            homeFragment = new HomeFragment();
            courseFragment = new CourseFragment();
            chatFragment = new ChatFragment();
            preferencesFragment = new PreferencesFragmentDesign();

            BottomNavigationView navigation = FindViewById<BottomNavigationView>(Resource.Id.navigation);
            navigation.SetOnNavigationItemSelectedListener(this);
            // The initial home fragment is added without a back stack entry. When LoadFragment's
            // single entry is popped, home is what the frame shows again.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_frame, homeFragment).Commit();
            selectedFragment = homeFragment;

            // When the back stack empties, the handler moves the selection and the indicator back
            // to home.
            SupportFragmentManager.BackStackChanged += SupportFragmentManager_BackStackChanged;

            // Waits two seconds for the PONG reply to the PING sent in OnStart. The continuation
            // runs off the UI thread, which is why CheckUnsavedEDF shows its dialog through
            // RunOnUiThread. If no recording service answered, each unfinished training has its
            // worker cleared and its session committed.
            Task.Delay(2000).ContinueWith(t =>
            {
                if (!pongReceived)
                {
                    // If there was a unfinished training, but there is no service running, finalize it in "shutdown" mode

                    List<Training>? trainings = Repository.GetUnfinishedTrainings();
                    if (trainings.Count > 0)
                    {
                        foreach (Training unfinishedTraining in trainings)
                        {
                            AutosaveRestoreWorker.ClearWorkerForTraining(unfinishedTraining.Id);
                            AutosaveRestoreWorker.CommitUnfinishedSession(unfinishedTraining.Id);
                        }
                    }

                    CheckUnsavedEDF();
                }
            });

            // The request asks for an internet-capable network over cellular or Wi-Fi.
            // AppNetworkCallback receives the network changes from then on.
            NetworkRequest.Builder requestBuilder = new NetworkRequest.Builder()
                .AddCapability(NetCapability.Internet)
                .AddTransportType(Android.Net.TransportType.Cellular)
                .AddTransportType(Android.Net.TransportType.Wifi);

            NetworkRequest request = requestBuilder.Build();

            AppNetworkCallback callback = new AppNetworkCallback(BaseContext);

            connectivityManager = (ConnectivityManager)GetSystemService(ConnectivityService);
            connectivityManager.RequestNetwork(request, callback);

            // Seeds the connectivity preference with the current state, so readers have a value
            // before the first callback arrives.
            Xamarin.Essentials.Preferences.Set(Resources.GetString(Resource.String.connectivity), WebHelper.IsNetworkConnected());

            // Subscribed here and removed in OnDestroy, so a destroyed instance is not recreated
            // on a locale change.
            LocaleChangeReceiver.localeChangeHandler += Locale_onChange;
        }

        // Finds the most recently ended Completed training whose Filename is an empty string. It
        // first tries CommitUnfinishedSession on it. Only when that returns false does it offer a
        // dialog that opens the storage manager. Because OnActivityResult calls this method again,
        // the prompt repeats until the commit succeeds or the user cancels.
        protected void CheckUnsavedEDF()
        {
            // check the last training, if the edf file was committed
            Training? lastTraining = Repository.GetTrainings().OrderByDescending(t => t.DateEnd).Where(t => t.Status == TrainingStatus.Completed && t.Filename == "").FirstOrDefault();
            if (lastTraining != null)
            {
                if (AutosaveRestoreWorker.CommitUnfinishedSession(lastTraining.Id))
                {
                    return;
                }

                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle(Resources.GetText(Resource.String.save_session_title));
                builder.SetMessage(Resources.GetText(Resource.String.save_session_content));
                builder.SetPositiveButton(Resources.GetText(Resource.String.save_session_storage_settings), (senderAlert, args) =>
                {
                    StorageManager_Run();
                });
                builder.SetNegativeButton(Resources.GetText(Resource.String.cancel_button), (senderAlert, args) => { });
                // The builder may be prepared on the background thread from OnCreate's delayed
                // task, but the dialog is created and shown on the UI thread.
                RunOnUiThread(() =>
                {
                    AlertDialog dialog = builder.Create();
                    Android.Util.Log.Info(TAG, "dialog created");
                    dialog.Show();
                });
            }
        }
        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The key must match the one read in OnCreate.
            outState.PutBoolean("enter_pin", enterPin);
            base.OnSaveInstanceState(outState);
        }

        private void SupportFragmentManager_BackStackChanged(object sender, EventArgs e)
        {
            // A count of zero means LoadFragment's single entry was popped, for example by Back,
            // so the indicator is reset to the home slot.
            if (SupportFragmentManager.BackStackEntryCount == 0)
            {
                selectedFragment = homeFragment;
                DoTransition(Resource.Id.navigation_home);
            }
        }

        private void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26. On older versions nothing is created.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                NotificationChannel notificationChannel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, Resources.GetString(Resource.String.notification_channel_name), NotificationImportance.High);
                // Light indication in color "green_primary"
                notificationChannel.EnableLights(true);
                // The color is parsed from a string resource, then cast to the int that LightColor
                // expects.
                notificationChannel.LightColor = ((int)Color.ParseColor(Resources.GetString(Resource.Color.green_primary)));

                NotificationManager? notificationManager = (NotificationManager?)GetSystemService(Context.NotificationService);
                notificationManager?.CreateNotificationChannel(notificationChannel);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            _pongReceiver = new PongBroadcastReceiver(this);

            // From Android 13 (Tiramisu) a runtime receiver must state whether it is exported. It
            // is registered as not exported, so only broadcasts from inside the app reach it.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                ContextCompat.RegisterReceiver(BaseContext, _pongReceiver, new IntentFilter("DalnodexService.PONG"), ContextCompat.ReceiverNotExported);
            }
            else
            {
                RegisterReceiver(_pongReceiver, new IntentFilter("DalnodexService.PONG"));
            }

            // The receiver is registered before the PING goes out, so the reply cannot arrive
            // unheard. SetPackage restricts the broadcast to this app's own components.
            Intent intent = new Intent("DalnodexService.PING");
            intent.SetPackage(BaseContext.PackageName);
            BaseContext.SendBroadcast(intent);
            Log.Debug(TAG, "send Ping");
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Handles a launch intent carrying INCOMING_MESSAGE_ACTION the same way as a later
            // one. Setting Intent to null stops the next resume from handling it again.
            if (Intent != null && Intent.Action == MainActivity.INCOMING_MESSAGE_ACTION)
            {
                OnNewIntent(Intent);
                Intent = null;
            }

            // Rebuilds the preferences fragment if the field is null; UpdatePreferences and
            // LoadFragment rely on it.
            if (preferencesFragment == null)
            {
                preferencesFragment = new PreferencesFragmentDesign();
            }

            fbReceiver = new FirebaseBroadcastReceiver(this);
            fbIntentFilter = new IntentFilter("FIREBASE_MESSAGE_RECEIVED");

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                ContextCompat.RegisterReceiver(BaseContext, fbReceiver, fbIntentFilter, ContextCompat.ReceiverNotExported);
            }
            else
            {
                RegisterReceiver(fbReceiver, fbIntentFilter);
            }

            // When no course is linked, the navigation items are refreshed on each resume so the
            // disabled state stays current.
            if (!Course.CheckIsCourseLinked())
                UpdateNavigation();

            // Re-applies the home indicator position, since the chat item's visibility, and with
            // it the slot width, may have changed through UpdateNavigation.
            if (selectedFragment != null && selectedFragment == homeFragment)
            {
                DoTransition(Resource.Id.navigation_home);
            }
        }

        protected override void OnPause()
        {

            // Pairs with the registration in OnResume. Clearing the field keeps the null check
            // meaningful if OnPause runs again.
            if (fbReceiver != null)
            {
                BaseContext.UnregisterReceiver(fbReceiver);
                fbReceiver = null;
            }

            base.OnPause();
        }


        protected override void OnStop()
        {
            if (_pongReceiver != null)
            {
                BaseContext.UnregisterReceiver(_pongReceiver);
            }

            base.OnStop();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // An intent with the action_update extra refreshes the enabled and visible navigation
            // items.
            if (intent.GetBooleanExtra("action_update", false))
            {
                UpdateNavigation();
            }

            Log.Debug(TAG, "Incoming intent action: " + intent.Action);
            // Incoming messages open the chat tab unless TrainingActivity is in front and
            // recording. Any exception during that check is swallowed, and the chat still opens.
            if (intent.Action == MainActivity.INCOMING_MESSAGE_ACTION)
            {
                try
                {
                    if (Xamarin.Essentials.Platform.CurrentActivity != null && Xamarin.Essentials.Platform.CurrentActivity is TrainingActivity &&
                        (Xamarin.Essentials.Platform.CurrentActivity as TrainingActivity).isRecordingNow())
                    {
                        return;
                    }
                }
                catch (Exception) { }

                // The indicator is moved before the fragment is swapped, matching the order in
                // OnNavigationItemSelected.
                DoTransition(Resource.Id.navigation_chat);
                LoadFragment(Resource.Id.navigation_chat);
            }
        }

        // Runs only once per activity instance. It marks the PIN as needed, refreshes the
        // navigation items and switches to the settings tab.
        public void EnterCoursePin()
        {
            if (pinRequested)
                return;

            pinRequested = true;
            enterPin = true;
            UpdateNavigation();

            DoTransition(Resource.Id.navigation_settings);
            LoadFragment(Resource.Id.navigation_settings);
        }

        // Assumes preferencesFragment is a PreferencesFragmentDesign. If it is not, the cast
        // yields null and the call throws.
        public void UpdatePreferences()
        {
            (preferencesFragment as PreferencesFragmentDesign).UpdateLinkSection();
        }

        // Maps the course link status onto the menu. NotLinked disables everything and hides chat.
        // Linked enables home and course, and shows chat only when ServerApiVersion is 5 or
        // higher. Offline enables home and course but hides chat. Any other status leaves the
        // items unchanged.
        public void UpdateNavigation()
        {
            BottomNavigationView navigation = FindViewById<BottomNavigationView>(Resource.Id.navigation);
            IMenuItem homeItem = navigation.Menu.FindItem(Resource.Id.navigation_home);
            IMenuItem courseItem = navigation.Menu.FindItem(Resource.Id.navigation_course);
            IMenuItem chatItem = navigation.Menu.FindItem(Resource.Id.navigation_chat);
            switch (Course.GetCourseLinkStatus())
            {
                case CourseLinkStatus.NotLinked:
                    homeItem.SetEnabled(false);
                    courseItem.SetEnabled(false);
                    chatItem.SetEnabled(false);
                    chatItem.SetVisible(false);
                    break;
                case CourseLinkStatus.Linked:
                    homeItem.SetEnabled(true);
                    courseItem.SetEnabled(true);
                    bool showChat = Course.ServerApiVersion >= 5;
                    chatItem.SetEnabled(showChat);
                    chatItem.SetVisible(showChat);
                    break;
                case CourseLinkStatus.Offline:
                    homeItem.SetEnabled(true);
                    courseItem.SetEnabled(true);
                    chatItem.SetEnabled(false);
                    chatItem.SetVisible(false);
                    break;
            }
        }


        public override void OnTrimMemory(TrimMemory level)
        {
            Log.Debug(TAG, "Activity has been trimmed");
            base.OnTrimMemory(level);
        }

        protected override void OnDestroy()
        {
            Log.Debug(TAG, "Activity has been destroyed");
            LocaleChangeReceiver.localeChangeHandler -= Locale_onChange;
            base.OnDestroy();
        }

        // Moves the indicator to the settings slot without changing the shown fragment.
        public void UpdateNavSwitch()
        {
            DoTransition(Resource.Id.navigation_settings);
        }

        // Moves the selection indicator by rebalancing three weighted spacer views. The middle
        // view always takes one slot, the home spacer takes one slot per position before the
        // selected item, and the nav spacer takes the rest. With chat visible, a slot is 25: home
        // gives 0/25/75, course 25/25/50, settings 50/25/25 and chat 75/25/0. Without chat, a slot
        // is 33.3: home gives 0/33.3/66.6 and settings 66.6/33.3/0. BeginDelayedTransition
        // animates the change.
        void DoTransition(int itemId)
        {
            TransitionManager.BeginDelayedTransition(FindViewById<ViewGroup>(Resource.Id.linearlayout_nav));
            View homeWeight = FindViewById(Resource.Id.view_navhome_weight);
            View middleWeight = FindViewById(Resource.Id.view_center_weight);
            View navWeight = FindViewById(Resource.Id.view_nav_weight);

            // The params are copied from the current layout parameters, so only the weight
            // differs. Reassigning LayoutParameters applies the new weight.
            LinearLayout.LayoutParams homeParams = new LinearLayout.LayoutParams(homeWeight.LayoutParameters);
            LinearLayout.LayoutParams middleParams = new LinearLayout.LayoutParams(middleWeight.LayoutParameters);
            LinearLayout.LayoutParams navParams = new LinearLayout.LayoutParams(navWeight.LayoutParameters);

            BottomNavigationView navigation = FindViewById<BottomNavigationView>(Resource.Id.navigation);

            float weight;
            int navItems;

            if (navigation.Menu.FindItem(Resource.Id.navigation_chat).IsVisible)
            {
                weight = 100.0f / 4;
                navItems = 4;
            } else
            {
                weight = 33.3f;
                navItems = 3;
            }

            switch (itemId)
            {

                case Resource.Id.navigation_home:
                    homeParams.Weight = 0.0f;
                    homeWeight.LayoutParameters = homeParams;

                    middleParams.Weight = weight;
                    middleWeight.LayoutParameters = middleParams;

                    navParams.Weight = weight * (navItems - 1);
                    navWeight.LayoutParameters = navParams;
                    break;

                case Resource.Id.navigation_course:
                    homeParams.Weight = weight;
                    homeWeight.LayoutParameters = homeParams;

                    middleParams.Weight = weight;
                    middleWeight.LayoutParameters = middleParams;

                    navParams.Weight = weight * (navItems - 2);
                    navWeight.LayoutParameters = navParams;
                    break;

                case Resource.Id.navigation_settings:
                    homeParams.Weight = weight * 2;
                    homeWeight.LayoutParameters = homeParams;

                    middleParams.Weight = weight;
                    middleWeight.LayoutParameters = middleParams;

                    navParams.Weight = weight * (navItems - 3);
                    navWeight.LayoutParameters = navParams;
                    break;

                case Resource.Id.navigation_chat:
                    // The chat case uses a fixed 75 for the home spacer, which equals three slots
                    // of 25 when four items are visible.
                    homeParams.Weight = 75.0f;
                    homeWeight.LayoutParameters = homeParams;

                    middleParams.Weight = weight;
                    middleWeight.LayoutParameters = middleParams;

                    navParams.Weight = 0.0f;
                    navWeight.LayoutParameters = navParams;
                    break;
            }
        }

        // The return value tells the navigation view whether to show the item as selected.
        // Re-selecting the current tab returns false.
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            DoTransition(item.ItemId);
            return LoadFragment(item.ItemId);
        }

        // Returns true only when the id maps to a tab fragment different from the one shown. An
        // unknown id or the current tab leaves everything unchanged.
        private bool LoadFragment(int id)
        {
            Fragment? fragment = null;

            switch (id)
            {
                case Resource.Id.navigation_home:
                    fragment = homeFragment;
                    break;
                case Resource.Id.navigation_course:
                    fragment = courseFragment;
                    break;
                case Resource.Id.navigation_settings:
                    fragment = preferencesFragment;
                    break;
                case Resource.Id.navigation_chat:
                    fragment = chatFragment;
                    break;
            }

            if (fragment != null && fragment != selectedFragment)
            {
                selectedFragment = fragment;

                // Pops any earlier tab entry inclusively before adding the new one. Back from any
                // tab therefore returns straight to home rather than through previously visited
                // tabs.
                SupportFragmentManager.PopBackStack(BACK_STACK_ROOT_TAG, AndroidX.Fragment.App.FragmentManager.PopBackStackInclusive);
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_frame, selectedFragment).AddToBackStack(BACK_STACK_ROOT_TAG).Commit();

                return true;
            }
            
            return false;
        }

        public override void OnBackPressed()
        {
            IMenuItem homeItem = FindViewById<BottomNavigationView>(Resource.Id.navigation).Menu.FindItem(Resource.Id.navigation_home);
            // A confirmation dialog appears on home, or on preferences while home is disabled
            // (course not linked), because there is no tab to go back to. Otherwise the default
            // Back pops the single tab entry.
            if (selectedFragment == homeFragment || (selectedFragment == preferencesFragment && !homeItem.IsEnabled))
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetMessage(AppResources.Get(this, Resource.String.main_exit_alert));
                builder.SetNegativeButton(Resources.GetText(Resource.String.cancel_button), (
                    senderAlert,
                    args) =>
                    {
                        return;
                    });
                builder.SetPositiveButton(Resources.GetText(Resource.String.exit_button), (
                    senderAlert,
                    args) =>
                    {
                        Finish();
                    });
                AlertDialog alert = builder.Create();
                alert.Show();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        // True only while this window has focus and the chat fragment is the one shown.
        public bool FocusInChat()
        {
            return HasWindowFocus && selectedFragment != null && selectedFragment is ChatFragment;
        }

        // Posts the refresh to the UI thread, so callers on any thread can use it. Assumes
        // chatFragment is a ChatFragment.
        public void RenewChat()
        {
            RunOnUiThread(() =>
            {
                (chatFragment as ChatFragment).RefreshChat();
            }
            );
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards permission results to Xamarin.Essentials so its pending permission requests
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Returns true only for ConnectionResult.Success. A resolvable error is logged with its
        // message. Any other error also finishes the activity. Every outcome, success included, is
        // written at error log level.
        public bool IsPlayServicesAvailable()
        {
            string msg;
            var code = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            bool result = false;
            if (code != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(code))
                {
                    msg = GoogleApiAvailability.Instance.GetErrorString(code);
                }
                else
                {
                    msg = "This device is not supported";
                    Finish();
                }
                result = false;
            }
            else
            {
                msg = "Google Play Services is available.";
                result = true;
            }
            if (!string.IsNullOrEmpty(msg))
                Log.Error(TAG, msg);
            return result;
        }

        // Raised through LocaleChangeReceiver. Recreate rebuilds the activity so resources reload
        // in the new locale, and enterPin is carried over through the saved state.
        public void Locale_onChange()
        {
            Recreate();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Returning from the storage manager repeats the EDF commit attempt, which may show
            // the save dialog again.
            if (requestCode == MANAGE_STORAGE_ACTIVITY_RESULT)
            {
                CheckUnsavedEDF();
            }
        }

        private void StorageManager_Run()
        {
            // Opens the system storage management screen. Its result comes back to
            // OnActivityResult under MANAGE_STORAGE_ACTIVITY_RESULT.
            Intent storageManager = new Intent(Android.OS.Storage.StorageManager.ActionManageStorage);
            StartActivityForResult(storageManager, MANAGE_STORAGE_ACTIVITY_RESULT);
        }

        // Receives the service's reply to the PING from OnStart. The parameterless constructor
        // leaves _activity null, in which case OnReceive does nothing; only the instance created
        // in OnStart can act.
        [BroadcastReceiver(Enabled = true, Exported = false)]
        [IntentFilter(new[] { "DalnodexService.PONG" })]
        class PongBroadcastReceiver : BroadcastReceiver
        {
            private MainActivity _activity;

            public PongBroadcastReceiver() { }

            public PongBroadcastReceiver(MainActivity activity)
            {
                _activity = activity;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (_activity == null)
                    return;

                // The state extra must hold a BluetoothDataServiceState member name. A missing or
                // empty extra is ignored.
                var stateString = intent.GetStringExtra("state");
                if (string.IsNullOrEmpty(stateString))
                {
                    return;
                }

                try
                {
                    // Enum.Parse throws ArgumentException for a name that matches no member. That
                    // is caught and written to the console.
                    BluetoothDataServiceState state = Enum.Parse<BluetoothDataServiceState>(stateString);

                    // Only RECORDING counts: it sets pongReceived, which stops OnCreate's cleanup,
                    // and brings TrainingActivity forward on the UI thread. Other states leave
                    // pongReceived false.
                    if (state == BluetoothDataServiceState.RECORDING)
                    {
                        _activity.pongReceived = true;
                        _activity.RunOnUiThread(() =>
                        {
                            Intent trainingIntent = new Intent(Application.Context, typeof(TrainingActivity));
                            trainingIntent.SetPackage(Application.Context.PackageName);
                            trainingIntent.SetFlags(ActivityFlags.SingleTop);
                            _activity.StartActivity(trainingIntent);
                        });
                    }
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine($"Error parsing enum: {e.Message}");
                }
            }
        }
    }
}
