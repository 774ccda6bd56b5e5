/*
 * Builds the app's settings screen and handles its actions: choosing a Bluetooth ECG device and
 * its electrode montage, linking a course by PIN or QR code, unlinking or clearing it, creating an
 * offline course, location sending and a password-gated extended-settings flag. Values are stored
 * through Xamarin.Essentials Preferences, and the fragment also listens to default
 * shared-preference changes and to a unique WorkManager job, so that UpdateLinkSection can refresh
 * summaries and enabled states. Actions that open other activities (Bluetooth enabling, the device
 * list, the QR scanner) come back through OnActivityResult, keyed by the request-code constants,
 * and permission answers come back through OnRequestPermissionsResult. Before a course is left or
 * replaced, a dialog asks what to do with data that has not been uploaded, and the caller awaits
 * the choice through a TaskCompletionSource. Course settings and trainings are downloaded with
 * WebHelper, and a course is unlinked by posting a PIN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Lifecycle;
using AndroidX.Preference;
using AndroidX.Work;
using Google.Android.Material.Dialog;
using Java.Util;
using Microcharts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Preferences = Xamarin.Essentials.Preferences;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace ECGSmartTrainer
{
    public partial class PreferencesFragment : PreferenceFragmentCompat, ISharedPreferencesOnSharedPreferenceChangeListener
    {

        private const string TAG = "PreferencesFragment";
        /// <summary>
        /// Request codes passed to StartActivityForResult and RequestPermissions. OnActivityResult
        /// and OnRequestPermissionsResult switch on these values, so each one must stay distinct
        /// within its own callback.
        /// </summary>
        private const int TURN_ON_BLUETOOTH_CODE = 0;
        private const int REQUEST_SELECT_DEVICE = 1;
        private const int REQUEST_EXT_PREFERENCES = 1002;
        private const int REQUEST_QR_SCAN = 1003;
        private const int REQUEST_LOCATION_PERMISSIONS_FOR_SEND_LOCATION = 1004;
                
        /// <summary>
        /// Preference rows looked up once in OnCreatePreferences. UpdateLinkSection and
        /// OnConnectionStatusChaged change their summaries and enabled states, so they must not be
        /// used before OnCreatePreferences has run.
        /// </summary>
        private Preference _linkedCoursePref, _unlinkCoursePref, _clearCoursePref, _montagePref, _extPref,  _selectedDevicePref, _createOfflineCoursePref;
        private CheckBoxPreference _sendLocationPref;

        /// <summary>
        /// Optional owner whose UpdateLinkSection is also called after a course is cleared. It is
        /// null when the parameterless constructor was used.
        /// </summary>
        private PreferencesFragmentDesign _parent;
        /// <summary>
        /// Forwards successful runs of the unique changelog work to Observer_workFinished.
        /// OnDestroy detaches the handler.
        /// </summary>
        private ChangelogWorkerObserver _changelogObserver;
  

        /// <summary>
        /// Keeps a reference to the owning design fragment so that ClearCourse can refresh it as
        /// well.
        /// </summary>
        public PreferencesFragment(PreferencesFragmentDesign parent) : base()
        {
            _parent = parent;
        }

        /// <summary>
        /// Parameterless constructor that Android uses when it recreates the fragment itself. In
        /// that case _parent stays null, which is why every use of it is null-conditional.
        /// </summary>
        public PreferencesFragment() : base()
        {
            
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Turns off the over-scroll effect on the preference list.
            ListView.OverScrollMode = OverScrollMode.Never;                      
        }


        /// <summary>
        /// Inflates the preference XML and caches its rows. It then repairs stored device and
        /// montage values, fills the summaries and applies the disconnect rule. It may also open
        /// the PIN dialog and asks for app permissions. UpdateLinkSection runs before
        /// OnConnectionStatusChaged, so the disconnect setting has the last word over which course
        /// rows are enabled.
        /// </summary>
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.preferences);
                      
            _extPref = FindPreference(Resources.GetText(Resource.String.extPrefKey));
            _linkedCoursePref = FindPreference(Resources.GetText(Resource.String.coursePrefKey));            
            _montagePref = FindPreference(Resources.GetText(Resource.String.montagePrefKey));
            _unlinkCoursePref = FindPreference(Resources.GetText(Resource.String.unlinkCoursePrefKey));
            _clearCoursePref = FindPreference(Resources.GetText(Resource.String.clearCoursePrefKey));
            _createOfflineCoursePref = FindPreference(Resources.GetText(Resource.String.createOfflineCoursePrefKey));
            _sendLocationPref = (CheckBoxPreference)FindPreference(Resources.GetText(Resource.String.sendLocationPrefKey));

            // Listens to the default shared preferences, which Xamarin.Essentials Preferences also
            // writes to when no shared name is given. The Preferences.Set calls in this class
            // therefore reach OnSharedPreferenceChanged. OnDestroy unregisters the listener.
            PreferenceManager.GetDefaultSharedPreferences(Context).RegisterOnSharedPreferenceChangeListener(this);

            _changelogObserver = new ChangelogWorkerObserver();
            _changelogObserver.workFinishedSuccessfully += Observer_workFinished;
            // The LiveData observation is bound to this fragment's lifecycle, so updates stop once
            // the fragment is destroyed.
            WorkManager.GetInstance(Context).GetWorkInfosForUniqueWorkLiveData("dalnodex_changelog").Observe(this, _changelogObserver);

            // Clears the extended-settings flag each time the screen is built, so the password has
            // to be entered again in every new settings session.
            Preferences.Set(Resources.GetString(Resource.String.extPrefKey), false);

            var selectedDevice = Preferences.Get(Resources.GetText(Resource.String.selectedDevicePrefKey), "");
            var bondedDevice = Preferences.Get(Resources.GetText(Resource.String.bondedDeviceDisplayNamePrefKey), "");

            // Handles a device name that is stored without its display name and serial. The
            // display name and serial are derived from the stored name, and the device preference
            // is then rewritten in the subscriberStringFormat form.
            if ((selectedDevice!="") && string.IsNullOrEmpty(bondedDevice))
            {
                var (displayName, displaySerial) = ECGDevice.GetDeviceDisplayName(Resources, selectedDevice);
                Preferences.Set(Resources.GetText(Resource.String.bondedDeviceDisplayNamePrefKey), displayName);
                Preferences.Set(Resources.GetText(Resource.String.bondedDeviceDisplaySerialPrefKey), displaySerial);
                var selectedDeviceString = string.Format(Resources.GetText(Resource.String.subscriberStringFormat), displayName, displaySerial);
                Preferences.Set(Resources.GetText(Resource.String.selectedDevicePrefKey), selectedDeviceString);
            }

            // -1 means that no montage is stored. In that case the default for the connected
            // device kind is picked.
            var montage = Preferences.Get(Resources.GetText(Resource.String.montagePrefKey), -1);
            if (montage == -1)
            {
                montage = ResetMontage(montage);
            }
            else
            {
                try
                {
                    _montagePref.Summary = Course.GetMontageName((ECGMontages)montage);
                    _montagePref.Enabled = true;
                }
                catch (NotImplementedException)
                {
                    // A stored montage value that GetMontageName rejects with
                    // NotImplementedException is replaced by the default for the device kind.
                    ResetMontage(montage);
                }
            }
            

            _selectedDevicePref = FindPreference(Resources.GetText(Resource.String.selectedDevicePrefKey));
            _selectedDevicePref.Summary = Preferences.Get(Resources.GetText(Resource.String.selectedDevicePrefKey), Resources.GetText(Resource.String.subscriber_none_selected));
                     
            UpdateLinkSection();
          
            Preference appVersionPref = FindPreference(Resources.GetText(Resource.String.appVersionPrefKey));
            // On Android 13 (Tiramisu) and later, the flags overload of GetPackageInfo is used;
            // older versions use the integer-flags overload.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                appVersionPref.Summary = Context.PackageManager.GetPackageInfo(Context.ApplicationContext.PackageName, PackageManager.PackageInfoFlags.Of(0)).VersionName;
            }
            else
            {
                appVersionPref.Summary = Context.PackageManager.GetPackageInfo(Context.ApplicationContext.PackageName, 0).VersionName;
            }
          
            OnConnectionStatusChaged();

            // MainActivity can ask for the PIN dialog to open as soon as settings are shown. The
            // flag is cleared first so that it fires only once, and the dialog opens only while a
            // network connection exists.
            if ((Activity as MainActivity).enterPin)
            {
                (Activity as MainActivity).enterPin = false;
                if (WebHelper.IsNetworkConnected())
                {
                    GetCoursePincodeOrQR(SendLinkPincodeAsync);
                }
            }

            PermissionUtils.RequestPermissionsForApp(this);
        }

        /// <summary>
        /// Runs when the changelog work succeeds. The link section is refreshed only when course
        /// settings exist, because the Linked branch of UpdateLinkSection reads them.
        /// </summary>
        private void Observer_workFinished(object sender, EventArgs e)
        {
            if (Repository.GetCourseSettings() != null)
            {
                UpdateLinkSection();
            }
          
        }

        /// <summary>
        /// Builds the upload-progress suffix for the course summary, and returns an empty string
        /// when every session is uploaded. Example: 10 completed trainings with 2 not uploaded
        /// format the string with 8 and 10.
        /// </summary>
        private string GetSessionInfo()
        {
            var notUploadedCount = Repository.GetNotUploadedSessionsCount();
            if (notUploadedCount > 0)
            {
                var allCount = Repository.GetCompletedTrainingsCount();
                return string.Format(Resources.GetString(Resource.String.sessionInfoFormat), allCount - notUploadedCount, allCount);
            }
            return "";
        }

        /// <summary>
        /// Picks the default montage value for the current device kind: 1 for CR2 and 3 for PS8EX.
        /// For any other kind the input is kept. The result is stored and shown through SetMontage.
        /// Example: ResetMontage(-1) with an unknown device kind stores -1, and the montage row
        /// becomes disabled.
        /// </summary>
        private int ResetMontage(int montage)
        {
            switch (Course.GetKindOfDevice(Context))
            {
                case ImpedanceView.DeviceKind.CR2:
                    montage = 1;
                    break;
                case ImpedanceView.DeviceKind.PS8EX:
                    montage = 3;
                    break;
                default:
                    break;
            }

            SetMontage(montage);
            return montage;
        }

        /// <summary>
        /// Stores the montage value and updates its row. A value of -1 shows the "none selected"
        /// text and disables the row. Any other value is cast to ECGMontages and shown by name, so
        /// a value that GetMontageName cannot map throws here.
        /// </summary>
        private void SetMontage(int montage)
        {
            Preferences.Set(Resources.GetText(Resource.String.montagePrefKey), montage);
            var montagePref = FindPreference(Resources.GetText(Resource.String.montagePrefKey));
            if (montage == -1)
            {
                montagePref.Summary = Resources.GetText(Resource.String.subscriber_none_selected);
                montagePref.Enabled = false;
            }
            else
            {
                montagePref.Summary = Course.GetMontageName((ECGMontages)montage);
                montagePref.Enabled = true;
            }
        }

        /// <summary>
        /// Shows a password dialog only while the extended-settings flag is false. A correct entry
        /// sets the flag, and the extPrefKey branch of OnSharedPreferenceChanged then updates the
        /// row's summary. A wrong entry just closes the dialog.
        /// </summary>
        private void OpenExtendedSettings()
        {
            if (!Preferences.Get(_extPref.Key, false))
            {
                MaterialAlertDialogBuilder dialog = new MaterialAlertDialogBuilder(Context, Resource.Style.ThemeOverlay_App_MaterialAlertDialog);
                View dialogView = LayoutInflater.Inflate(Resource.Layout.enter_simple_password, null);
                dialog.SetView(dialogView);
                dialogView.FindViewById<TextView>(Resource.Id.ePasswordText).SetText(Resource.String.extPrefEnterPassword);
                var passwordText = dialogView.FindViewById<EditText>(Resource.Id.eEnteredPassword);
                passwordText.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
                // Declared before the click handler so the lambda can capture it. The variable is
                // assigned by dialog.Show() further down, before any click can happen.
                AlertDialog dlg = null;

                dialogView.FindViewById<Button>(Resource.Id.eOKButton).Click += (sender, e) =>
                {
                    // The entered text must equal this fixed string exactly (case-sensitive).
                    if (passwordText.Text.Equals("EXT_SETTINGS_PASSWORD_PLACEHOLDER"))
                    {
                        Preferences.Set(Resources.GetString(Resource.String.extPrefKey), true);
                    }
                    dlg?.Dismiss();
                };

                dlg = dialog.Show();
                // Hides the soft keyboard whenever the dialog closes, whether through OK, back or
                // a tap outside.
                dlg.DismissEvent += (sender, e) => {
                    var inputManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                    inputManager.HideSoftInputFromWindow(passwordText.WindowToken, HideSoftInputFlags.NotAlways);
                };
                passwordText.FocusableInTouchMode = true;
                passwordText.RequestFocus();
                // The keyboard is requested 200 ms later so the password field is attached and
                // focused by the time ShowSoftInput runs.
                passwordText.PostDelayed(() => {
                    var inputManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                    inputManager.ShowSoftInput(passwordText, 0);
                }, 200);
            }
        }

        /// <summary>
        /// Sends clicks on known preference keys to their handlers and returns true for them, so
        /// the default handling is skipped. Any other key goes to the base implementation.
        /// </summary>
        public override bool OnPreferenceTreeClick(Preference preference)
        {
            if (preference.Key == Resources.GetText(Resource.String.selectedDevicePrefKey))
            {
                SelectBluetoothDevice();
                return true;
            }
            else if (preference.Key == Resources.GetText(Resource.String.montagePrefKey))
            {
                SelectMontage();
                return true;
            }
            else if (preference.Key == Resources.GetText(Resource.String.coursePrefKey))
            {
                ChangeCourse();
                return true;
            }
            else if (preference.Key == Resources.GetText(Resource.String.createOfflineCoursePrefKey))
            {
                CreateOfflineCourse();
                return true;
            }
            else if (preference.Key == Resources.GetText(Resource.String.unlinkCoursePrefKey))
            {
                UnlinkCourse();
                return true;
            }
            else if (preference.Key == Resources.GetText(Resource.String.clearCoursePrefKey))
            {
                ClearCourse();
                return true;
            }
            else if (preference.Key == Resources.GetText(Resource.String.sendLocationPrefKey))
            {
                OnPrefSendGeolocationClick();
                return true;
            }
            else if (preference.Key == Resources.GetText(Resource.String.extPrefKey))
            {
                OpenExtendedSettings();
                return true;
            }

            return base.OnPreferenceTreeClick(preference);
        }

        /// <summary>
        /// Unlinking requires a PIN through GetCoursePincode, which offers no QR option. It goes
        /// ahead only when there are no pending changesets or the user chose to discard them.
        /// Leaving them stops the flow.
        /// </summary>
        private async void UnlinkCourse()
        {
            var changesetResult = await CheckUploadedChangesets(Context);
            if (changesetResult == ChangesetCheckResult.NoChangesets || changesetResult == ChangesetCheckResult.DiscardChangesets)
            {
                GetCoursePincode(SendUnlinkPincodeAsync);
            }
        }

        /// <summary>
        /// Stops if the user chose to keep pending changesets. Otherwise it asks for confirmation,
        /// and only the OK button clears the course and refreshes the link section, navigation and
        /// switch.
        /// </summary>
        private async void ClearCourse()
        {
            if (await CheckUploadedChangesets(Context) == ChangesetCheckResult.LeaveChangesets)
            {
                return;
            }

            AlertDialog.Builder dialog = new AlertDialog.Builder(Context);
            dialog.SetTitle(Resource.String.confirmation);
            dialog.SetMessage(Resource.String.deleteSelectedCourse);
            dialog.SetPositiveButton(Resource.String.actionOk, delegate (object senderAlert, DialogClickEventArgs args)
            {
                Course.ClearCourse(true, true);
                _parent?.UpdateLinkSection();
                (Activity as MainActivity).UpdateNavigation();
                (Activity as MainActivity).UpdateNavSwitch();
                // Sets the activity's result to Ok when a course is cleared.
                Activity.SetResult(Result.Ok);
            });
            dialog.SetNegativeButton(Resource.String.cancelButtonCaption, delegate (object senderAlert, DialogClickEventArgs args) {
            });
            dialog.Create().Show();
        }

        /// <summary>
        /// Runs after the checkbox has been toggled. If location sending is now on but location
        /// permissions are missing, it requests them and turns sending off until the
        /// REQUEST_LOCATION_PERMISSIONS_FOR_SEND_LOCATION answer turns it back on.
        /// </summary>
        private void OnPrefSendGeolocationClick()
        {
            if (Course.SendLocationEnabled && !PermissionUtils.HasLocationPermissions(this.Context))
            {
                RequestPermissions(PermissionUtils.LOCATION_PERMISSIONS, REQUEST_LOCATION_PERMISSIONS_FOR_SEND_LOCATION);
                Course.SendLocationEnabled = false;
                if (_sendLocationPref != null)
                {
                    _sendLocationPref.Checked = false;
                }
            }
        }

        /// <summary>
        /// The user's answer about pending data. NoChangesets means no dialog was needed.
        /// LeaveChangesets means cancel, back or a tap outside. DiscardChangesets means the red
        /// positive button.
        /// </summary>
        public enum ChangesetCheckResult
        {
            NoChangesets,
            LeaveChangesets,
            DiscardChangesets
        }

        /// <summary>
        /// Returns NoChangesets at once when the repository holds no changeset ids. Otherwise it
        /// shows a dialog and completes a TaskCompletionSource from the button or cancel handlers.
        /// TrySetResult keeps the first answer and ignores any later one. The awaited task finishes
        /// only when the user responds.
        /// </summary>
        public static async Task<ChangesetCheckResult> CheckUploadedChangesets(Context Context)
        {

            List<int> changesetIds = Repository.GetChangesetIds();
            if (changesetIds.Count > 0)
            {
                var tcs = new TaskCompletionSource<ChangesetCheckResult>();
                AlertDialog.Builder ad1Builder = new AlertDialog.Builder(Context);
                ad1Builder.SetMessage(Resource.String.messageNotUploadedCS);
                ad1Builder.SetPositiveButton(Resource.String.butonDiscardCS, delegate (object sender, DialogClickEventArgs e) {
                    tcs.TrySetResult(ChangesetCheckResult.DiscardChangesets);
                });
                ad1Builder.SetNegativeButton(Resource.String.cancelButtonCaption, delegate (object sender, DialogClickEventArgs e) {
                    tcs.TrySetResult(ChangesetCheckResult.LeaveChangesets);
                });
                var alertDialog = ad1Builder.Show();
                alertDialog.CancelEvent += (sender, e) => {
                    tcs.TrySetResult(ChangesetCheckResult.LeaveChangesets);
                };
                // The discard button is coloured red. GetButton returns it only after Show, so
                // this line has to follow Show.
                var btncolor = alertDialog.GetButton((int)DialogButtonType.Positive);
                btncolor.SetTextColor(Android.Graphics.Color.Red);

                return await tcs.Task;
            }
            return ChangesetCheckResult.NoChangesets;
        }

        /// <summary>
        /// Same dialog flow as CheckUploadedChangesets, used for offline courses. It asks whenever
        /// any trainings are stored and uses the not-uploaded-trainings message.
        /// </summary>
        public static async Task<ChangesetCheckResult> CheckUnuploadedTrainingsInOfflineCourse(Context Context)
        {
            if (Repository.GetTrainigsCount() > 0)
            {
                var tcs = new TaskCompletionSource<ChangesetCheckResult>();
                AlertDialog.Builder ad1Builder = new AlertDialog.Builder(Context);
                ad1Builder.SetMessage(Resource.String.messageNotUploadedTrainings);
                ad1Builder.SetPositiveButton(Resource.String.butonDiscardCS, delegate (object sender, DialogClickEventArgs e) {
                    tcs.TrySetResult(ChangesetCheckResult.DiscardChangesets);
                });
                ad1Builder.SetNegativeButton(Resource.String.cancelButtonCaption, delegate (object sender, DialogClickEventArgs e) {
                    tcs.TrySetResult(ChangesetCheckResult.LeaveChangesets);
                });
                var alertDialog = ad1Builder.Show();
                alertDialog.CancelEvent += (sender, e) => {
                    tcs.TrySetResult(ChangesetCheckResult.LeaveChangesets);
                };
                var btncolor = alertDialog.GetButton((int)DialogButtonType.Positive);
                btncolor.SetTextColor(Android.Graphics.Color.Red);

                return await tcs.Task;
            }
            return ChangesetCheckResult.NoChangesets;
        }

        /// <summary>
        /// A linked course is checked for pending changesets, and an offline course for stored
        /// trainings. Choosing to leave the data cancels the change. With no course linked, or
        /// after a discard choice, the PIN-or-QR dialog opens with SendLinkPincodeAsync as the next
        /// step.
        /// </summary>
        private async void ChangeCourse()
        {
            var status = Course.GetCourseLinkStatus();
            if (status.Equals(CourseLinkStatus.Linked))
            {
                if (await CheckUploadedChangesets(Context) == ChangesetCheckResult.LeaveChangesets)
                {
                    return;
                }
            }
            else if (status.Equals(CourseLinkStatus.Offline))
            {
                if ((await CheckUnuploadedTrainingsInOfflineCourse(Context)).Equals(ChangesetCheckResult.LeaveChangesets))
                {
                    return;
                }
            }

            GetCoursePincodeOrQR(SendLinkPincodeAsync);
        }

        /// <summary>
        /// Saves offline course settings and refreshes navigation and the link section. The row for
        /// this action is visible only while no course is linked.
        /// </summary>
        private void CreateOfflineCourse()
        {
            Repository.SaveCourseSettings(CourseSettings.CreateOfflineCourseSettings());
            (Activity as MainActivity).UpdateNavigation();
            UpdateLinkSection();
        }

        private async void OpenQuestionnaire()
        {
            await BrowserHelper.OpenBrowser(new Uri(GetString(Resource.String.questionnaireURL)));
        }

        /// <summary>
        /// Recomputes the course and device rows from the current link status and stored values.
        /// The course summary is the course Id plus GetSessionInfo when linked, a fixed text when
        /// offline, and "none selected" otherwise. Clearing is allowed whenever some course is
        /// present. With no device stored, the montage row is disabled, but a stored device does
        /// not re-enable it here. SetMontage does that.
        /// </summary>
        public void UpdateLinkSection()
        {
            _createOfflineCoursePref.Visible = Course.GetCourseLinkStatus().Equals(CourseLinkStatus.NotLinked);
            switch (Course.GetCourseLinkStatus())
            {
                case CourseLinkStatus.NotLinked:
                    _linkedCoursePref.Summary = Resources.GetText(Resource.String.subscriber_none_selected);
                    break;

                case CourseLinkStatus.Linked:
                    _linkedCoursePref.Summary = Repository.GetCourseSettings().Id + GetSessionInfo();
                    break;

                case CourseLinkStatus.Offline:
                    _linkedCoursePref.Summary = Resources.GetText(Resource.String.offlineCourse);
                    break;

                default:
                    _linkedCoursePref.Summary = Resources.GetText(Resource.String.subscriber_none_selected);
                    break;

            }

            _unlinkCoursePref.Enabled = Course.CanCloseCourse;
            _selectedDevicePref.Enabled = Course.CanChangeDevice;
            _clearCoursePref.Enabled = !Course.GetCourseLinkStatus().Equals(CourseLinkStatus.NotLinked);
            var selectedDevice = Preferences.Get(Resources.GetText(Resource.String.selectedDevicePrefKey), "");
            if (string.IsNullOrEmpty(selectedDevice))
            {
                _selectedDevicePref.Summary = Resources.GetText(Resource.String.subscriber_none_selected);
                _montagePref.Enabled = false;
                _montagePref.Summary = Resources.GetText(Resource.String.subscriber_none_selected);
            } else
            {
                _selectedDevicePref.Summary = selectedDevice;
            }
        }
        

        /// <summary>
        /// Goes through the checks in order: app permissions, location service for Bluetooth,
        /// adapter present, adapter on. The first failing check stops the flow. When Bluetooth is
        /// off, the flow continues in OnActivityResult under TURN_ON_BLUETOOTH_CODE.
        /// </summary>
        private void SelectBluetoothDevice()
        {

            if (!PermissionUtils.HasAllPermissions(this.Context))
            {
                PermissionUtils.RequestPermissionsForApp(this);
                return;
            }

            if (!PermissionUtils.CheckLocationServiceForBluetooth(this.Context))
            {
                return;
            }

            BluetoothAdapter bluetoothAdapter = ((BluetoothManager)(Context.GetSystemService("bluetooth"))).Adapter;
            if (bluetoothAdapter == null)
            {
                Toast.MakeText(Context, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }
            if (!bluetoothAdapter.IsEnabled)
            {
                Intent enableBluetooth = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBluetooth, TURN_ON_BLUETOOTH_CODE);
                return;
            }
            this.RunDevicesActivity();
        }

        /// <summary>
        /// Lists the montages that fit the current device kind: four for CR2 and three for PS8EX.
        /// Any other kind gets an empty list. Picking an item stores its enum value through
        /// SetMontage and closes the dialog.
        /// </summary>
        private void SelectMontage()
        {
            MaterialAlertDialogBuilder dialog = new MaterialAlertDialogBuilder(Context, Resource.Style.ThemeOverlay_App_MaterialAlertDialog);
            View dialogView = LayoutInflater.Inflate(Resource.Layout.montageslist, null);
            dialog.SetView(dialogView);
            AlertDialog dlg = null;

            var mList = new List<MontageListItem>();

            switch (Course.GetKindOfDevice(Context))
            {
                case ImpedanceView.DeviceKind.CR2:
                    mList.Add(new MontageListItem(Course.GetMontageName(ECGMontages.CR2_2_Leads), ECGMontages.CR2_2_Leads));
                    mList.Add(new MontageListItem(Course.GetMontageName(ECGMontages.CR2_1_Lead), ECGMontages.CR2_1_Lead));
                    mList.Add(new MontageListItem(Course.GetMontageName(ECGMontages.CR2_Waistcoat), ECGMontages.CR2_Waistcoat));
                    mList.Add(new MontageListItem(Course.GetMontageName(ECGMontages.CR2_6_Leads), ECGMontages.CR2_6_Leads));
                    break;
                case ImpedanceView.DeviceKind.PS8EX:
                    mList.Add(new MontageListItem(Course.GetMontageName(ECGMontages.PS8EX_12_Leads), ECGMontages.PS8EX_12_Leads));
                    mList.Add(new MontageListItem(Course.GetMontageName(ECGMontages.PS8EX_6_Leads), ECGMontages.PS8EX_6_Leads));
                    mList.Add(new MontageListItem(Course.GetMontageName(ECGMontages.PS8EX_12_Leads_Breath), ECGMontages.PS8EX_12_Leads_Breath));
                    break;
                default:
                    break;
            }            

            var listAdapter = new ArrayAdapter<MontageListItem>(this.Context, Resource.Layout.montage_list_item, mList);
            dialogView.FindViewById<ListView>(Resource.Id.montageslist).Adapter = listAdapter;
            dialogView.FindViewById<ListView>(Resource.Id.montageslist).ItemClick += (sender, e) =>
            {
                var montageInfo = dialogView.FindViewById<ListView>(Resource.Id.montageslist).GetItemAtPosition(e.Position) as MontageListItem;
                SetMontage((int)montageInfo.Montage);
                dlg?.Dismiss();
            };

            dlg = dialog.Show();
        }

        /// <summary>
        /// Extends Java.Lang.Object so that ArrayAdapter can hold it. The adapter shows the text
        /// from ToString, which is the montage name.
        /// </summary>
        private class MontageListItem : Java.Lang.Object
        {
            public string Name;
            public ECGMontages Montage;
            public MontageListItem(string name, ECGMontages m)
            {
                Name = name;
                Montage = m;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
        }

        public override void OnDetach()
        {
            base.OnDetach();
        }

        /// <summary>
        /// PIN-only dialog. OK hides the keyboard, passes the typed text as the pincode with a null
        /// API key, clears MainActivity.pinRequested and closes the dialog. The text is passed on
        /// even when it is empty.
        /// </summary>
        private void GetCoursePincode(NeedPinDelegate nextFunction)
        {
            MaterialAlertDialogBuilder dialog = new MaterialAlertDialogBuilder(Context, Resource.Style.ThemeOverlay_App_MaterialAlertDialog);
            View dialogView = LayoutInflater.Inflate(Resource.Layout.enter_simple_password, null);
            dialog.SetView(dialogView);
            dialogView.FindViewById<TextView>(Resource.Id.ePasswordText).SetText(Resource.String.pincodeEnterText);
            var pincodeText = dialogView.FindViewById<EditText>(Resource.Id.eEnteredPassword);
            pincodeText.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
            InputMethodManager inputManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            AlertDialog dlg = null;

            dialogView.FindViewById<Button>(Resource.Id.eOKButton).Click += (sender, e) =>
            {
                inputManager.HideSoftInputFromWindow(dialogView.WindowToken, HideSoftInputFlags.None);
                nextFunction.Invoke(pincodeText.Text, null);
                (Activity as MainActivity).pinRequested = false;
                dlg?.Dismiss();
            };

            dlg = dialog.Show();
            pincodeText.RequestFocus();
            // ToggleSoftInput with Forced opens the keyboard as soon as the dialog appears.
            inputManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.None);

        }

        /// <summary>
        /// Receives either a typed PIN with a null APIKey, or a null PIN with a code in APIKey. The
        /// QR result in OnActivityResult uses the second form.
        /// </summary>
        public delegate void NeedPinDelegate(string pincode, string APIKey);

        /// <summary>
        /// PIN-or-QR dialog. OK behaves as in GetCoursePincode. The QR button instead opens
        /// QRScanActivity, and that path continues in OnActivityResult under REQUEST_QR_SCAN.
        /// </summary>
        public void GetCoursePincodeOrQR(NeedPinDelegate nextFunction)
        {
            MaterialAlertDialogBuilder dialog = new MaterialAlertDialogBuilder(Context, Resource.Style.ThemeOverlay_App_MaterialAlertDialog);
            View dialogView = LayoutInflater.Inflate(Resource.Layout.enter_pincode_or_QR, null);
            dialog.SetView(dialogView);
            
            var passwordText = dialogView.FindViewById<EditText>(Resource.Id.ePasswordText);
            InputMethodManager inputManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            AlertDialog dlg = null;
            var okbutton = dialogView.FindViewById<Button>(Resource.Id.eOKButton);
            // Switches both the enabled state and the background drawable, so the OK button looks
            // disabled whenever it cannot be pressed. It starts disabled.
            Action<bool> setButtonEnabled = (enable) =>
            {
                okbutton.Enabled = enable;
                if (enable)
                {
                    okbutton.Background = Context.GetDrawable(Resource.Drawable.rounded_rect_green);
                }
                else
                {
                    okbutton.Background = Context.GetDrawable(Resource.Drawable.grey_flat_button);
                }
            };
            setButtonEnabled(false);

            passwordText.TextChanged += (sender, eva) =>
            {
                // AfterCount is the number of characters inserted by the latest edit. The button
                // is enabled after an edit that typed text and disabled after an edit that only
                // deleted text.
                setButtonEnabled(eva.AfterCount > 0);
            };

            dialogView.FindViewById<Button>(Resource.Id.eOKButton).Click += (sender, e) =>
            {
                inputManager.HideSoftInputFromWindow(dialogView.WindowToken, 0);
                nextFunction.Invoke(passwordText.Text, null);
                (Activity as MainActivity).pinRequested = false;
                dlg?.Dismiss();
            };

            dialogView.FindViewById<Button>(Resource.Id.eLinkQR).Click += (sender, e) =>
            {
                inputManager.HideSoftInputFromWindow(dialogView.WindowToken, 0);

                Intent qrDialog = new Intent(Activity, typeof(QRScanActivity));
                StartActivityForResult(qrDialog, REQUEST_QR_SCAN);

                dlg?.Dismiss();
            };



            dlg = dialog.Show();
            passwordText.RequestFocus();
            inputManager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.None);
        }

        /// <summary>
        /// Downloads course settings, then the trainings. It returns null when either request got
        /// no response, the failing status code of the first request that failed, or OK once the
        /// trainings call succeeds. Course settings are saved as online, and only when the JSON
        /// object has values.
        /// </summary>
        private async Task<HttpStatusCode?> GetCourseDataInner()
        {
            HttpResponseMessage courseResult = await WebHelper.MakeGetRequest("course-mobile", true);
            if (courseResult != null)
            {
                if (courseResult.StatusCode == HttpStatusCode.OK)
                {
                    // The API version defaults to 2 when the response header is missing or not an
                    // integer. Example: a header value of 6 gives 6, so the chat sync below runs.
                    // A missing header gives 2, which skips it.
                    int serverApiVersion = 2;
                    if (courseResult.Headers.TryGetValues("Dalnodex-Api-Version", out var headerValues) && Int32.TryParse(System.Linq.Enumerable.FirstOrDefault(headerValues), out var parsedApiVersion))
                    {
                        serverApiVersion = parsedApiVersion;
                    }
                    Course.ServerApiVersion = serverApiVersion;
                    string rawCourseResult = await courseResult.Content.ReadAsStringAsync();
                    JObject joData = JObject.Parse(rawCourseResult);
                    if (joData != null && joData.HasValues)
                    {
                        CourseSettings data = joData.ToObject<CourseSettings>();
                        data.IsOffline = false;
                        Repository.SaveCourseSettings(data);
                    }
                }
                else
                {
                    return courseResult.StatusCode;
                }
            }
            else
            {
                return null;
            }

            if (Course.ServerApiVersion >= 5)
            {
                await Course.SyncChat();
            }

            // The $limit=-1 query parameter is part of the trainings URL sent to the server.
            HttpResponseMessage resultGetTrainings = await WebHelper.MakeGetRequest("trainings-mobile?$limit=-1", true);
            if (resultGetTrainings != null)
            {

                if (resultGetTrainings.StatusCode == HttpStatusCode.OK)
                {
                    string rawtrainingsResult = await resultGetTrainings.Content.ReadAsStringAsync();

                    JArray jaData = JArray.Parse(rawtrainingsResult);
                    if (jaData != null && jaData.HasValues)
                    {
                        // Only adds trainings whose TrainingId is not already stored. Stored
                        // trainings with a matching id are left unchanged. The local list is read
                        // once, before the loop starts.
                        var trainings = Repository.GetTrainings();
                        List<Training> trainingsFromServ = jaData.ToObject<List<Training>>();
                        foreach (Training training in trainingsFromServ)
                        {
                            var tr = trainings.Exists(t => t.TrainingId == training.TrainingId);
                            if (!tr)
                            {
                                Repository.SaveTraining(training);
                            }
                        }
                    }
                    return HttpStatusCode.OK;
                }
                else
                {
                    return resultGetTrainings.StatusCode;
                }

            }

            return null;
        }

        /// <summary>
        /// Maps a failed status to a message: 401 shows pinIsAbsent, 403 shows pinIsWrong, and any
        /// other status shows the generic response-failed text.
        /// </summary>
        private void ShowHttpError(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.Unauthorized:
                    ShowError(Resources.GetText(Resource.String.pinIsAbsent));
                    break;
                case HttpStatusCode.Forbidden:
                    ShowError(Resources.GetText(Resource.String.pinIsWrong));
                    break;

                default:
                    ShowError(Resources.GetText(Resource.String.httpResponseFailed));
                    break;
            }
        }

        /// <summary>
        /// Shows an error for any non-OK status. A null result (no response) shows nothing, and the
        /// method returns 1 in every case.
        /// </summary>
        private async Task<int> GetCourseData()
        {

            var errCode = await GetCourseDataInner();

            if (errCode.HasValue && (errCode.Value != HttpStatusCode.OK))
            {
                ShowHttpError(errCode.Value);
            }

            return 1;
        }

        /// <summary>
        /// Posts the PIN as {"pin": ...} to unlink-mobile. The course is cleared only on 201
        /// Created together with a JSON "message" equal to "Success". A 404 reports an invalid PIN.
        /// A connection failure sets a fixed error text. Any other outcome shows no message.
        /// </summary>
        private async void SendUnlinkPincodeAsync(string pincode, string APIKey)
        {
            JObject body = new JObject();
            body.Add("pin", pincode);

            string errorText = null;
            try
            {
                var getH = await WebHelper.MakePostRequest("unlink-mobile", body.ToString(), true);
                if (getH != null && getH.StatusCode == HttpStatusCode.Created)
                {
                    string data = await getH.Content.ReadAsStringAsync();
                    JObject jsonObject = JObject.Parse(data);
                    if (jsonObject.HasValues && jsonObject.ContainsKey("message") && (string)jsonObject["message"] == "Success")
                    {
                        Course.ClearCourse(true, true);
                        UpdateLinkSection();
                        (Activity as MainActivity).UpdateNavigation();
                        (Activity as MainActivity).UpdateNavSwitch();
                        ShowToast(Resources.GetText(Resource.String.courseIsClosed));

                    }
                }
                else if (getH != null && getH.StatusCode == HttpStatusCode.NotFound)
                {
                    errorText = Resources.GetText(Resource.String.pinIsInvalid);
                }
            }
            catch (HttpRequestException e)
            {
                errorText = "Не удалось соединиться с сервером";
            }

            if (!string.IsNullOrEmpty(errorText))
            {
                ShowError(errorText);
            }

        }

        /// <summary>
        /// Queues the device-info worker with the course API key, but only when a bonded display
        /// name is stored. The method returns 0 either way.
        /// </summary>
        private async Task<int> SendBondedDevice()
        {
            var bondedDevice = Preferences.Get(Resources.GetText(Resource.String.bondedDeviceDisplayNamePrefKey), "");
            var serial = Preferences.Get(Resources.GetText(Resource.String.bondedDeviceDisplaySerialPrefKey), "");

            if (bondedDevice != "")
            {
                ECGDeviceInfoWorker.EnqueueWorker(Course.APIKey, bondedDevice, serial);
            }
            return 0;
        }

        /// <summary>
        /// Builds and shows a server-connection dialog that cannot be cancelled. The caller owns
        /// the returned dialog and has to dismiss it.
        /// </summary>
        private AlertDialog CreateProgressDialog()
        {
            AlertDialog.Builder dialog = new AlertDialog.Builder(this.Context);
            dialog.SetCancelable(false);
            dialog.SetView(Resource.Layout.connect_to_server);
            AlertDialog dialog2 = dialog.Create();
            dialog2.Show();
            return dialog2;
        }

        private void ShowToast(string toastMessage)
        {
            var toastDuration = ToastLength.Short;
            Toast toast = Toast.MakeText(this.Context, toastMessage, toastDuration);
            toast.Show();
        }

        /// <summary>
        /// Every error goes through a dialog with the PIN-error title and a single OK button.
        /// </summary>
        private void ShowError(string message)
        {
            AlertDialog.Builder dialog = new AlertDialog.Builder(this.Context);
            dialog.SetTitle(Resource.String.pinErrorMessageTitle);
            dialog.SetMessage(message);
            dialog.SetPositiveButton(Resource.String.actionOk, delegate (object senderAlert, DialogClickEventArgs args) {            
            });
            dialog.Create().Show();
        }

        /// <summary>
        /// Continues the flows that started another activity, based on the request code.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            switch (requestCode)
            {
                // Once the user has turned Bluetooth on, the device list opens. Otherwise a toast
                // is shown.
                case TURN_ON_BLUETOOTH_CODE:
                    if (resultCode == (int)Result.Ok)
                    {
                        this.RunDevicesActivity();
                    }
                    else
                    {
                        Toast.MakeText(Context, "Bluetooth is not active", ToastLength.Long).Show();
                    }
                    break;

                case REQUEST_SELECT_DEVICE:
                    // Stores everything the device list returned. The device preference keeps the
                    // raw device name, while its row shows model and serial through
                    // subscriberStringFormat. The summary is set after the writes so that it ends
                    // up showing this formatted text.
                    if (resultCode == (int)Result.Ok)
                    {
                        string devicename = data.GetStringExtra("device_name");
                        string deviceSystemName = data.GetStringExtra("device_system_name");
                        string deviceAddress = data.GetStringExtra("device_address");
                        string displayNameOfDevice = data.GetStringExtra("device_model");
                        string displaySerial= data.GetStringExtra("device_serial");
                        string subscriberDisplayString = string.Format(Resources.GetText(Resource.String.subscriberStringFormat), displayNameOfDevice, displaySerial);

                        Preferences.Set(Resources.GetText(Resource.String.selectedDeviceAddressPrefKey), deviceAddress);
                        Preferences.Set(Resources.GetText(Resource.String.selectedDevicePrefKey), devicename);
                        Preferences.Set(Resources.GetText(Resource.String.bondedDeviceSystemNamePrefKey), deviceSystemName);
                        Preferences.Set(Resources.GetText(Resource.String.bondedDeviceDisplayNamePrefKey), displayNameOfDevice);
                        Preferences.Set(Resources.GetText(Resource.String.bondedDeviceDisplaySerialPrefKey), displaySerial);
                        // Marks the firmware for a forced update after a new device is chosen.
                        Preferences.Set(Resources.GetString(Resource.String.PREFS_FORCE_UPDATE_FW), Resources.GetString(Resource.String.do_update));

                        FindPreference(Resources.GetText(Resource.String.selectedDevicePrefKey)).Summary = subscriberDisplayString;
                        // Passing -1 resets the montage to the default for the new device kind.
                        // For an unknown kind it stays -1 and the row is disabled.
                        ResetMontage(-1);

                        // Only a linked course reports the newly bonded device to the server.
                        if (Course.GetCourseLinkStatus().Equals(CourseLinkStatus.Linked))
                        {
                            SendBondedDevice();
                        }
                    }
                    break;

                case REQUEST_EXT_PREFERENCES:
                    UpdateLinkSection();
                    (Activity as MainActivity).UpdateNavigation();
                    (Activity as MainActivity).UpdateNavSwitch();
                    break;

                case REQUEST_QR_SCAN:
                {
                    if (resultCode == (int)Result.Ok)
                    {
                        Regex regex = new Regex(@"^welvara:\/\/([a-zA-Z0-9.\-]+)\/([a-z]+)\/([a-zA-Z0-9]+)$");
                        Match match = regex.Match(data.GetStringExtra("link"));

                        if (match.Success)
                        {
                            string serverUrl = String.Format("https://{0}", match.Groups[1].Value);
                            string linkType = match.Groups[2].Value;
                            string code = match.Groups[3].Value;

                            Preferences.Set(Resources.GetText(Resource.String.prefsServerUrl), serverUrl);
                            SendLinkPincodeAsync(null, code);
                        }
                    }
                    break;
                }
            }
           
        }

        /// <summary>
        /// The device list result comes back under REQUEST_SELECT_DEVICE.
        /// </summary>
        private void RunDevicesActivity()
        {
            Intent intent = new Intent(Activity, typeof(DeviceListActivity));
            StartActivityForResult(intent, REQUEST_SELECT_DEVICE);
        }

        /// <summary>
        /// Updates rows when stored preferences change. The IsAdded guard returns early while the
        /// fragment is detached, because Resources cannot be read then.
        /// </summary>
        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            if (!IsAdded)
                return;

            if (string.Equals(key, Resources.GetString(Resource.String.extPrefKey)))
            {
               
                if (sharedPreferences.GetBoolean(key, false))
                {
                    _extPref.Summary = Resources.GetString(Resource.String.extPrefHasBeenOpened);
                }
                else
                {
                    _extPref.Summary = "";
                }
            }
            else if (string.Equals(key, Resources.GetString(Resource.String.selectedDevicePrefKey)))
            {
                UpdateLinkSection();
            }
            else if (string.Equals(key, Resources.GetString(Resource.String.coursePrefKey)))
            {
                // The course summary is rebuilt only once course settings exist, because the
                // Linked branch of UpdateLinkSection reads them.
                if (Repository.GetCourseSettings() != null)
                {
                    UpdateLinkSection();
                }
                
            }
            else if (string.Equals(key, Resources.GetString(Resource.String.allowDisconnectPrefKey)))
            {
                OnConnectionStatusChaged();
            }
        }

        /// <summary>
        /// When disconnecting is not allowed, both the unlink row and the course row are disabled.
        /// When it is allowed, the link section is refreshed (if a course exists) and the course
        /// row is enabled, while CanCloseCourse decides the unlink row.
        /// </summary>
        public void OnConnectionStatusChaged()
        {
            var canDisconnect = Preferences.Get(Resources.GetString(Resource.String.allowDisconnectPrefKey), false);

            if (canDisconnect)
            {
                if (Repository.GetCourseSettings() != null)
                {
                    UpdateLinkSection();
                }
                _linkedCoursePref.Enabled = true;
            }
            else
            {
                _unlinkCoursePref.Enabled = false;
                _linkedCoursePref.Enabled = false;
            }
        }

        /// <summary>
        /// Undoes the listener and event subscriptions made in OnCreatePreferences, before
        /// base.OnDestroy runs.
        /// </summary>
        public override void OnDestroy()
        {
            PreferenceManager.GetDefaultSharedPreferences(Context)?.UnregisterOnSharedPreferenceChangeListener(this);
            if (_changelogObserver != null)
            {
                _changelogObserver.workFinishedSuccessfully -= Observer_workFinished;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Builds a permission-denied dialog. OK only closes it, and the other button opens this
        /// package's app-details settings page. Callers add the message and call Show.
        /// </summary>
        private AlertDialog.Builder GetNeedPermissionAlertDialogBuiler()
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Context);
            builder.SetTitle(Resource.String.need_permission);
            builder.SetNegativeButton("OK", (object sender, DialogClickEventArgs e) =>
            {
                return;
            });
            builder.SetPositiveButton(Resource.String.need_permission_btn_OpenAppSettings, (object sender, DialogClickEventArgs e) =>
            {
                Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                Android.Net.Uri uri = Android.Net.Uri.FromParts("package", AppInfo.PackageName, null);
                intent.SetData(uri);
                StartActivity(intent);
            });
            return builder;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Only the first grant result decides. An empty result array, as happens for an
            // interrupted request, counts as denied.
            bool allPermissionGranted = (grantResults.Length > 0) && (grantResults[0] == Permission.Granted);

            switch (requestCode)
            {
                // A denied request with code 1101 explains, through the message template, that
                // location permission is needed.
                case 1101:
                    if (!allPermissionGranted)
                    {
                        var builder = GetNeedPermissionAlertDialogBuiler();
                        builder.SetMessage(string.Format(Context.GetString(Resource.String.need_permission_messageTemplate), Context.GetString(Resource.String.need_permission_location)));
                        builder.Show();
                    }
                    break;

                // On grant, location sending is turned back on and the checkbox checked, which
                // completes OnPrefSendGeolocationClick. On denial the settings dialog is offered.
                case REQUEST_LOCATION_PERMISSIONS_FOR_SEND_LOCATION:
                    if (allPermissionGranted)
                    {
                        Course.SendLocationEnabled = true;
                        if (_sendLocationPref != null)
                        {
                            _sendLocationPref.Checked = true;
                        }
                    } else
                    {
                        var builder = GetNeedPermissionAlertDialogBuiler();
                        builder.SetMessage(Context.GetString(Resource.String.need_permission_locationForSendLocation));
                        builder.Show();
                    }
                    break;

                // A denied request with code 1121 explains, through the message template, that
                // notification permission is needed.
                case 1121:
                    if (!allPermissionGranted)
                    {
                        var builder = GetNeedPermissionAlertDialogBuiler();
                        builder.SetMessage(string.Format(Context.GetString(Resource.String.need_permission_messageTemplate), Context.GetString(Resource.String.need_permission_notification)));
                        builder.Show();
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
