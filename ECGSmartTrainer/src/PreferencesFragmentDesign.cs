/*
 * Hosts the settings screen. It places the main preference fragment in a child container, shows an
 * offline label driven by the force-offline setting, and adds the extended preference fragment
 * once the extended-settings switch turns on. It listens to the default shared preferences from
 * view creation until OnDestroy, and asks for the post-notification permission when it is not
 * granted. Child fragments get this instance so they can call UpdateLinkSection back.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Provider;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using Java.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Essentials;
using Android.Runtime;
using Android.App;
using Android;
using AndroidX.Core.App;
using Android.Content.PM;

namespace ECGSmartTrainer
{
    public class PreferencesFragmentDesign : AndroidX.Fragment.App.Fragment, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        private const string TAG = "PreferencesFragment";

        /// <summary>
        /// Request code sent with the notification permission request, so its result can be told
        /// apart from other requests.
        /// </summary>
        private const int REQUEST_POST_NOTIFICATION_ID = 1500;
        private PreferencesFragmentExt _prefExtFragment;
        private PreferencesFragment _prefFragment;
        private LinearLayout _separator;
        private TextView _statusOfflineTv;

        private delegate void NeedPinDelegate(string pincode, string APIKey);
        public PreferencesFragmentDesign()
        {

        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View root = inflater.Inflate(Resource.Layout.fragment_design_preferences, container, false);
            return root;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _separator = view.FindViewById<LinearLayout>(Resource.Id.linSeparator);
            _statusOfflineTv = view.FindViewById<TextView>(Resource.Id.tvStatusOffline);
            _prefFragment = new PreferencesFragment(this);


            // Replace rather than Add, so a recreated view does not stack a second main
            // preferences fragment in the container.
            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_preferences, _prefFragment).Commit();

            // Registered here but removed only in OnDestroy, so the change handler checks IsAdded
            // before touching views.
            PreferenceManager.GetDefaultSharedPreferences(Context).RegisterOnSharedPreferenceChangeListener(this);
            UpdateConnectionStatus();

            if (!PermissionUtils.IsPostNotificationPermissionGranted(Context))
            {
                RequestPermissions(new[] { Manifest.Permission.PostNotifications }, REQUEST_POST_NOTIFICATION_ID);
            }
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public void UpdateLinkSection()
        {
            // Does nothing before OnViewCreated has built the main fragment.
            _prefFragment?.UpdateLinkSection();
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
        }

        public override void OnDetach()
        {
            base.OnDetach();
        }

        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            if (!IsAdded)
                return;

            // Only a change to true adds the extended fragment, and each such change builds a new
            // instance that replaces the old one; switching it back off leaves the separator and
            // fragment in place.
            if (string.Equals(key, Resources.GetString(Resource.String.pref_key_enable_ext_settings)) &&
                sharedPreferences.GetBoolean(key, false))
            {
                _separator.Visibility = ViewStates.Visible;
                _prefExtFragment = new PreferencesFragmentExt(this);
                ChildFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_preferences_ext, _prefExtFragment).Commit();
            }

            if (string.Equals(key, Resources.GetString(Resource.String.pref_key_force_offline)))
            {
                UpdateConnectionStatus();
            }
        }

        public void UpdateConnectionStatus()
        {
            var isConnected = Preferences.Get(Resources.GetString(Resource.String.pref_key_force_offline), false);

            // The key holds the network state, so the label is hidden while connected and shown
            // otherwise.
            _statusOfflineTv.Visibility = isConnected ? ViewStates.Gone : ViewStates.Visible;
        }

        public override void OnDestroy()
        {
            // Pairs with the registration in OnViewCreated, so later preference changes no longer
            // reach this fragment.
            PreferenceManager.GetDefaultSharedPreferences(Context)?.UnregisterOnSharedPreferenceChangeListener(this);
            base.OnDestroy();
        }
    }
}
