/*
 * Extended settings page, loaded from the preferences_ext XML, for the server address, emulation,
 * analysis checks, a reset to defaults and reading the firmware version of a HardShell ECG device
 * over Bluetooth. The firmware entry is shown only while the saved device name contains the
 * HardShell name, and it is added or removed as the connected device changes. Changing the server
 * address or resetting first asks PreferencesFragment.CheckUploadedChangesets; when carried
 * through, either one clears the course and refreshes MainActivity navigation. Reading the
 * firmware connects, subscribes to DeviceFwDataRead, requests the version and disconnects once the
 * handler fires.
 */
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using Java.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;

namespace ECGSmartTrainer
{
    public class PreferencesFragmentExt : PreferenceFragmentCompat, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        private const string TAG = "PreferencesFragment";

        /// <summary>
        /// Request code for the system enable-Bluetooth prompt. The firmware read is not resumed
        /// after the prompt, so the user taps the entry again.
        /// </summary>
        private const int TURN_ON_BLUETOOTH_CODE = 0;

        private Android.Content.ISharedPreferences _preferences;
        private PreferencesFragmentDesign _parent;
        /// <summary>
        /// Kept after removal from the screen so the same object can be added back when a HardShell
        /// device connects later.
        /// </summary>
        private Preference _fwVersionPreference;

        private delegate void NeedPinDelegate(string pincode);

        /// <summary>
        /// The parent is used only to refresh its link section after a reset; the parameterless
        /// constructor leaves it null, which SetDefault tolerates.
        /// </summary>
        public PreferencesFragmentExt(PreferencesFragmentDesign parent)
        {
            _parent = parent;
        }

        public PreferencesFragmentExt()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            ListView.OverScrollMode = OverScrollMode.Never;
        }

        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.preferences_ext);
            // This listener stays registered until OnDestroyView.
            PreferenceScreen.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);
            _preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);

            Preference serverAddress = FindPreference(Resources.GetText(Resource.String.pref_key_server_address));
            // The summary shows the stored address, or is empty when none is saved.
            serverAddress.Summary = Preferences.Get(Resources.GetText(Resource.String.pref_key_server_address), "");
            serverAddress.PreferenceChange += ServerAddress_PreferenceChange;

            _fwVersionPreference = FindPreference(Resources.GetText(Resource.String.pref_key_ecgdevice_fw_version));
            var savedDeviceName = Preferences.Get(Resources.GetText(Resource.String.pref_key_device_category_list), string.Empty);
            // The name is matched by substring, so any saved device name that contains the
            // HardShell name keeps the firmware entry.
            if (savedDeviceName.Contains(HardShell.GetName()))
            {
                _fwVersionPreference.Summary = Preferences.Get(Resources.GetString(Resource.String.pref_key_ecgdevice_fw_version), Resources.GetString(Resource.String.pref_default_ecgdevice_fw_version));
            }
            else
            {
                PreferenceScreen.RemovePreference(_fwVersionPreference);
            }
        }

        private async void ServerAddress_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            var current = Preferences.Get(e.Preference.Key, null);

            // Re-selecting the same address skips the changeset check and the course reset.
            if (current != e.NewValue.ToString())
            {
                var result = await PreferencesFragment.CheckUploadedChangesets(Context);
                if (result == PreferencesFragment.ChangesetCheckResult.LeaveChangesets)
                {
                    // When the user keeps unuploaded changesets, the previous address is written
                    // straight back to shared preferences.
                    ISharedPreferencesEditor editor = _preferences.Edit();
                    editor.PutString(e.Preference.Key, current);
                    editor.Commit();
                    e.Handled = false;
                    return;
                }


                FindPreference(Resources.GetText(Resource.String.pref_key_server_address)).Summary = e.NewValue.ToString();
                // A new server means the linked course no longer applies, so it is cleared and the
                // activity's navigation is rebuilt; the casts assume the host is MainActivity.
                Course.ClearCourse(true, true);
                ((MainActivity)Activity).UpdateNavigation();
                ((MainActivity)Activity).UpdateNavSwitch();
            }

            e.Handled = true;
        }

        public override bool OnPreferenceTreeClick(Preference preference)
        {
            // Each handled key returns true to mark the click consumed; other keys go to the base
            // class.
            if (preference.Key == Resources.GetText(Resource.String.pref_key_run_emulation))
            {
                RunEmulation();
                return true;
            }
            else if (preference.Key == Resources.GetText(Resource.String.pref_key_ecgdevice_fw_version))
            {
                RequestECGDeviceFwVersion();
                return true;
            }
            else if (preference.Key == Resources.GetText(Resource.String.pref_key_set_default))
            {
                SetDefault();
                return true;
            }
            else if (preference.Key == Resources.GetText(Resource.String.pref_key_check_analysis))
            {
                RunAnalysisVerification();
                return true;
            }

            return base.OnPreferenceTreeClick(preference);
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
        }

        public override void OnDetach()
        {
            base.OnDetach();
        }

        private void RunEmulation()
        {
            // Emulation needs a linked course and a training set up for emulation; otherwise an
            // error dialog says which one is missing.
            if (Course.GetCourseLinkStatus().Equals(CourseLinkStatus.NotLinked))
            {
                ShowError(AppResources.Get(Application.Context, Resource.String.srError_CourseWasNotLinked));
                return;
            }

            if (Course.GetTrainingForEmulation() == null)
            {
                ShowError(AppResources.Get(Application.Context, Resource.String.srError_TrainingNotForEmulation));
                return;
            }

            Intent intent = new Intent(Context, typeof(EmulationActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Shared between the async request and the firmware callback, which also uses it as its
        /// lock object, so it must be set before the callback fires.
        /// </summary>
        ECGDevice device;

        private async void RequestECGDeviceFwVersion()
        {
            // Missing permissions trigger a request and end the attempt; the user taps again once
            // they are granted.
            if (PermissionUtils.HasAllPermissions(Context) == false)
            {
                PermissionUtils.RequestPermissionsForApp(this);
                return;
            }
            if (PermissionUtils.CheckLocationServiceForBluetooth(Context) == false)
            {
                return;
            }

            BluetoothAdapter btAdapter = ((BluetoothManager)Context.GetSystemService(Context.BluetoothService)).Adapter;

            if (btAdapter == null)
            {
                Toast.MakeText(Context, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }

            if (!btAdapter.IsEnabled)
            {
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, TURN_ON_BLUETOOTH_CODE);
                return;
            }
            var savedDeviceName = Preferences.Get(Resources.GetText(Resource.String.pref_key_device_category_list), string.Empty);
            if (!ECGDevice.IsSupportedDevice(savedDeviceName))
            {
                // Reported to the user here, since nothing above an async void method can catch
                // an exception.
                ShowError("Unknown device");
                return;
            }

            var savedDeviceAddress = Preferences.Get(Resources.GetText(Resource.String.pref_key_device_category_address), string.Empty);
            if (string.IsNullOrEmpty(savedDeviceAddress))
            {
                ShowError("Device address is empty");
                return;
            }

            // Known models are matched by substring; HardShell also needs to know whether the
            // current montage is the six-lead one.
            if (savedDeviceName.Contains(PolySpectrum8EX.GetName()))
            {
                device = new PolySpectrum8EX(savedDeviceAddress);
            }
            else if (savedDeviceName.Contains(HardShell.GetName()))
            {
                var is6Leads = Course.GetCurrentMontage() == ECGMontages.CR2_6_Leads;
                device = new HardShell(savedDeviceAddress, is6Leads: is6Leads);
            }

            if (device != null)
            {
                // A zero return from ConnectAsync is treated as success; any other value
                // disconnects.
                if (await device.ConnectAsync() == 0)
                {
                    // Transmission, subscription and the version request run on a worker task; the
                    // handler is subscribed before GetDeviceVersion, so a quick reply is not
                    // missed.
                    await System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        device.BeginTransmit();
                        device.DeviceFwDataRead += Device_FwVersionRead;
                        device.GetDeviceVersion();
                    });
                }
                else
                {
                    device.Disconnect();
                }
            }
        }

        private void Device_FwVersionRead(string fwVersion)
        {
            // Serialises callbacks on the device instance; a null or empty version keeps the
            // stored one.
            lock (device)
            {
                if (!string.IsNullOrEmpty(fwVersion))
                {
                    // Writing the preference raises OnSharedPreferenceChanged below, which
                    // refreshes the entry's summary.
                    Preferences.Set(Resources.GetString(Resource.String.pref_key_ecgdevice_fw_version), fwVersion);
                }

                // Unsubscribing and disconnecting run on a separate task after a 500 ms pause, so
                // this handler returns at once and the device is released about half a second
                // later.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    device.DeviceFwDataRead -= Device_FwVersionRead;
                    Thread.Sleep(500);
                    device.Disconnect();
                });
            }
        }

        private void RunAnalysisVerification()
        {
            Intent intent = new Intent(Context, typeof(EmulationActivity));
            // Opens the same activity as emulation, switched to verification mode by this extra;
            // no course checks are made first.
            intent.PutExtra("IS_ANALYSIS_VERIFICATION", true);
            StartActivity(intent);
        }
        private async void SetDefault()
        {
            // The reset is dropped when the user chooses to keep unuploaded changesets.
            if (await PreferencesFragment.CheckUploadedChangesets(Context) == PreferencesFragment.ChangesetCheckResult.LeaveChangesets)
            {
                return;
            }

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Context);
            alert.SetTitle(Resources.GetText(Resource.String.pref_set_default_title));
            alert.SetMessage(Resources.GetText(Resource.String.pref_set_default_settings));
            alert.SetPositiveButton(Resources.GetText(Resource.String.btnActions_OK), (senderAlert, args) =>
            {
                // OK writes the defaults both to stored preferences and to the visible widgets, so
                // the screen matches without reloading: default server address, auto update, frame
                // logging and auto upload off, tutorial on.
                var serverAddress = FindPreference(Resources.GetText(Resource.String.pref_key_server_address));
                var defaultServerAddress = Resources.GetText(Resource.String.pref_default_server_address);
                serverAddress.Summary = defaultServerAddress;
                Preferences.Set(serverAddress.Key, defaultServerAddress);

                var autoUpdate = (CheckBoxPreference)FindPreference(Resources.GetText(Resource.String.pref_key_autoupdate_course));
                Preferences.Set(autoUpdate.Key, false);
                autoUpdate.Checked = false;

                var logLastDataFrames = (CheckBoxPreference)FindPreference(Resources.GetText(Resource.String.pref_key_log_last_data_frames));
                Preferences.Set(logLastDataFrames.Key, false);
                logLastDataFrames.Checked = false;

                var isAutoUploadChangesetsEnabled = (CheckBoxPreference)FindPreference(Resources.GetText(Resource.String.pref_key_auto_upload_changesets));
                Preferences.Set(isAutoUploadChangesetsEnabled.Key, false);
                isAutoUploadChangesetsEnabled.Checked = false;

                var isTutorial = (CheckBoxPreference)FindPreference(Resources.GetText(Resource.String.pref_key_tutorial));
                Preferences.Set(isTutorial.Key, true);
                isTutorial.Checked = true;

                // Clears the course just as a server change does, then refreshes the parent's link
                // section.
                Course.ClearCourse(true, true);
                _parent?.UpdateLinkSection();

                ((MainActivity)Activity).UpdateNavigation();
                ((MainActivity)Activity).UpdateNavSwitch();

                // Marks the hosting activity's result as OK for whoever started it.
                Activity.SetResult(Result.Ok);
            });
            alert.SetNegativeButton(Resources.GetText(Resource.String.btnActions_Cancel), (senderAlert, args) => { });
            alert.Create().Show();
        }

        private void ShowError(string message)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Context);
            alert.SetTitle(Resources.GetText(Resource.String.notificationLabel_Error));
            alert.SetMessage(message);
            alert.SetPositiveButton(Resources.GetText(Resource.String.btnActions_OK), (senderAlert, args) => { });
            alert.Create().Show();
        }

        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            if (!IsAdded)
                return;

            string fwVersion = Resources.GetText(Resource.String.pref_key_ecgdevice_fw_version);
            // A new firmware version updates the summary only while the entry is on screen.
            if (key.Equals(fwVersion))
            {
                Preference devicesConnection = FindPreference(Resources.GetText(Resource.String.pref_key_ecgdevice_fw_version));
                if (devicesConnection != null)
                    devicesConnection.Summary =
                        Preferences.Get(Resources.GetString(Resource.String.pref_key_ecgdevice_fw_version),
                            Resources.GetString(Resource.String.pref_default_ecgdevice_fw_version));
            }

            // When the connected device changes, the firmware entry shows the stored version for a
            // HardShell and is removed for any other device.
            if (key.Equals(Resources.GetText(Resource.String.pref_key_device_category_connected)))
            {
                Preference connectHardShellFwVersion =
                    FindPreference(Resources.GetText(Resource.String.pref_key_ecgdevice_fw_version));

                var savedDeviceName =
                    Preferences.Get(Resources.GetText(Resource.String.pref_key_device_category_list),
                        string.Empty);
                if (savedDeviceName.Contains(HardShell.GetName()))
                {
                    var fwVer = Preferences.Get(Resources.GetString(Resource.String.pref_key_ecgdevice_fw_version),
                        Resources.GetString(Resource.String.pref_default_ecgdevice_fw_version));
                    if (connectHardShellFwVersion != null)
                    {
                        connectHardShellFwVersion.Summary = fwVer;
                    }
                    else
                    {
                        // The entry was removed earlier, so the kept instance is added back before
                        // its summary is set.
                        PreferenceScreen.AddPreference(_fwVersionPreference);
                        _fwVersionPreference.Summary = fwVer;
                    }
                }
                else
                {
                    if (connectHardShellFwVersion != null)
                    {
                        PreferenceScreen.RemovePreference(connectHardShellFwVersion);
                    }
                }
            }
        }

        public override void OnDestroyView()
        {
            // Matches the registration made in OnCreatePreferences.
            PreferenceScreen?.SharedPreferences?.UnregisterOnSharedPreferenceChangeListener(this);
            base.OnDestroyView();
        }
    }
}
