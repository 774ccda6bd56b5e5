// Stand-in for the Android host: Android.Content.PM package info and manifest enums.
using System;
using Android.App;

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }

    [Flags]
    public enum ForegroundService
    {
        None = 0,
        Location = 8,
        ConnectedDevice = 16
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2
    }

    [Flags]
    public enum ConfigChanges
    {
        Locale = 4
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public long LongVersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Any package name succeeds, the flags are ignored and the version code is 1; Android
            // throws NameNotFoundException for a package that is not installed.
            return new PackageInfo { PackageName = packageName, VersionName = Host.VersionName, LongVersionCode = 1 };
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return GetPackageInfo(packageName, PackageInfoFlags.Of(flags));
        }

        public sealed class PackageInfoFlags : Java.Lang.Object
        {
            private PackageInfoFlags()
            {
            }

            public static PackageInfoFlags Of(long value)
            {
                return new PackageInfoFlags();
            }
        }
    }
}
