/*
 * Forgets the chosen ECG device by writing empty strings under the device address, connected, last
 * video, device time and device list keys. Each key is resolved from string resources through the
 * application context, so this can run without an activity.
 */
using Android.Bluetooth;
using Android.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Essentials;
using Android.Preferences;
using AndroidX.Preference;

namespace ECGSmartTrainer
{
    public static class PreferencesHelper
	{
        public static void ClearDeviceValue()
        {
            Preferences.Set(AppResources.Get(Android.App.Application.Context,
                Resource.String.pref_key_device_category_address), "");
            Preferences.Set(AppResources.Get(Android.App.Application.Context,
                Resource.String.pref_key_device_category_connected), "");
            Preferences.Set(AppResources.Get(Android.App.Application.Context,
                Resource.String.pref_device_last_video), "");
            Preferences.Set(AppResources.Get(Android.App.Application.Context,
                Resource.String.pref_device_device_time), "");
            Preferences.Set(AppResources.Get(Android.App.Application.Context,
                Resource.String.pref_key_device_category_list), "");
        }
    }
}
