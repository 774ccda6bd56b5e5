/*
 * Works out which Android runtime permissions the Bluetooth features need for the running API
 * level, asks for them through a fragment, and reports whether they are held. On API 29–30 (above
 * P, below S) it uses the location set and also requires location services to be switched on. From
 * API 31 (S) it uses the Bluetooth connect and scan set instead. Callers pass the returned grant
 * results to AllPermissionsGranted and can check HasAllPermissions and
 * CheckLocationServiceForBluetooth before using Bluetooth.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using static Android.Provider.Settings;

namespace ECGSmartTrainer
{
    public static class PermissionUtils
    {
        /// <summary>
        /// Request codes that tell the permission callback which of the two sets a result belongs
        /// to.
        /// </summary>
        public const int REQUEST_BLUETOOTH_PERMISSIONS = 1101;
        public const int REQUEST_LOCATION_PERMISSIONS = 1121;

        public static readonly String[] LOCATION_PERMISSIONS =
        {
            Android.Manifest.Permission.AccessCoarseLocation,
            Android.Manifest.Permission.AccessFineLocation
        };

        public static readonly String[] BLUETOOTH_PERMISSIONS =
        {
            Android.Manifest.Permission.BluetoothConnect, Android.Manifest.Permission.BluetoothScan
        };
        
        public static void RequestPermissionsForApp(Fragment frag)
        {
            // Only API 29 and 30 get the location request; API 28 and below get no request at all
            // from this method.
            if ((int)Build.VERSION.SdkInt > (int)BuildVersionCodes.P 
                && (int)Build.VERSION.SdkInt < (int)BuildVersionCodes.S
                && !HasLocationPermissions(frag.Context))
            {
                frag.RequestPermissions(PermissionUtils.LOCATION_PERMISSIONS, PermissionUtils.REQUEST_LOCATION_PERMISSIONS);
            }

            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.S && !HasBluetoothPermissions(frag.Context))
            {
                frag.RequestPermissions(PermissionUtils.BLUETOOTH_PERMISSIONS, PermissionUtils.REQUEST_BLUETOOTH_PERMISSIONS);
            }
        }

        public static bool AllPermissionsGranted(this Permission[] grantResults)
        {
            // An empty result array, as when a request is interrupted, counts as not granted.
            if (grantResults.Length < 1)
            {
                return false;
            }

            // A single denial fails the whole set, e.g. [Granted, Denied] returns false.
            return !grantResults.Any(result => result == Permission.Denied);
        }

        /// <summary>
        /// From API 31 (S) on, the Bluetooth set is required; below it, either set is enough,
        /// because a device only ever receives the request for one of them.
        /// </summary>
        public static bool HasAllPermissions(Context context)
        {
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.S)
            {
                return HasBluetoothPermissions(context);
            }

            return HasLocationPermissions(context) || HasBluetoothPermissions(context);
        }

        public static bool HasLocationPermissions(Context context)
        {
            bool hasPermissions = false;

            // One granted entry is enough, so coarse granted with fine denied still returns true.
            foreach(var permission in LOCATION_PERMISSIONS)
            {
                if(context.CheckSelfPermission(permission) == Permission.Granted)
                {
                    hasPermissions = true;
                }
            }
            return hasPermissions;
        }

        public static bool HasBluetoothPermissions(Context context)
        {
            foreach (var permission in BLUETOOTH_PERMISSIONS)
            {
                // Stops at the first missing permission, so both connect and scan must be granted.
                if (context.CheckSelfPermission(permission) != Permission.Granted)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool CheckLocationServiceForBluetooth(Context context)
        {
            // Outside API 29–30 location services are not needed here, so the check passes without
            // looking.
            if((int)Build.VERSION.SdkInt <= (int)BuildVersionCodes.P
                || (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.S)
            {
                return true;
            }

            var manager = (Android.Locations.LocationManager)context.GetSystemService(Context.LocationService);
            // Shows the dialog and returns false at once, without waiting for the user's choice,
            // so the caller has to check again later.
            if (manager == null || !manager.IsLocationEnabled) {
                AlertDialog.Builder alertDialog = new AlertDialog.Builder(context);
                alertDialog.SetMessage(ECGSmartTrainer.Resource.String.permission_location_services_disabled);
                alertDialog.SetPositiveButton(ECGSmartTrainer.Resource.String.permission_settings, delegate {
                    context.StartActivity(new Intent(InterfaceConsts.ActionLocationSourceSettings));
                });
                alertDialog.SetNegativeButton(ECGSmartTrainer.Resource.String.app_cancel, delegate {
                    
                });
                alertDialog.Show();
                return false;
            }

            return true;
        }
        
        
        public static bool IsPostNotificationPermissionGranted(Context context) {
            // PostNotifications is a runtime permission only from API 33, so lower levels count as
            // granted.
            if ((int) Build.VERSION.SdkInt >= 33)
                return context.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) == Permission.Granted;
            return true;
        }
    }
}
