/*
 * Drives the settings tab and checks what it shows, matching whole trimmed lines of the screen
 * dump from HomeKit.ScreenLines, along with the preferences and repository behind it. Tests that
 * change the server address or reset defaults drop the course, so they wait for queued uploads
 * first and relink in finally; those that cut the network or refuse permissions undo that in
 * finally too. The last test writes a synthetic EDF record, runs the analysis verification on its
 * folder, and checks the beat file it writes and that exit removes it.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Xamarin.Essentials;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>The settings tab: the screen, the network, the extended settings' lock, server address, reset, location sharing and its permission, analysis verification.</summary>
    [Collection("App")]
    public class HomeSettingsTests
    {
        private readonly AppFixture app;

        public HomeSettingsTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void SettingsShowTheLinkedCourseTheAppVersionAndNoOfflineLabel()
        {
            app.LinkByPin();
            HomeKit.OpenSettings();

            string[] lines = HomeKit.ScreenLines();
            // Contains on the array needs a whole-line match, state suffix included.
            Assert.Contains("Preference key=course \"Course — 17\"", lines);
            Assert.Contains("Preference key=app_version \"App version — 1.0\"", lines);
            // The offline label is present but gone while connected.
            Assert.Contains("TextView #tvStatusOffline \"Offline\" [gone]", lines);
            Assert.Contains("Preference key=unlink_course \"Unlink the course\"", lines);

            HomeKit.GoHome();
        }

        [Fact]
        public void WithoutANetworkTheSettingsShowOfflineAndLockTheCourseRows()
        {
            app.LinkByPin();
            HomeKit.OpenSettings();
            try
            {
                // Inside try so the network comes back even when an assertion fails.
                Host.SetNetworkConnected(false);
                string[] lines = HomeKit.ScreenLines();
                Assert.Contains("TextView #tvStatusOffline \"Offline\"", lines);
                Assert.Contains("Preference key=course \"Course — 17\" [disabled]", lines);
                Assert.Contains("Preference key=unlink_course \"Unlink the course\" [disabled]", lines);
            }
            finally
            {
                Host.SetNetworkConnected(true);
            }
            // After reconnecting, the screen drops the offline state and unlocks the course row
            // without reopening settings.
            string[] back = HomeKit.ScreenLines();
            Assert.Contains("TextView #tvStatusOffline \"Offline\" [gone]", back);
            Assert.Contains("Preference key=course \"Course — 17\"", back);

            HomeKit.GoHome();
        }

        [Fact]
        public void AWrongPasswordKeepsTheExtendedSettingsLocked()
        {
            app.LinkByPin();
            HomeKit.OpenSettings();

            Host.Tap("enable_ext_settings");
            Host.Wait(300);
            // A password the lock must refuse; afterwards no dialog remains, the server row stays
            // hidden and the preference stays false.
            Host.Type("eEnteredPassword", "4711");
            Host.Tap("eOKButton");

            string screen = Host.Screen();
            Assert.DoesNotContain("== dialog", screen);
            Assert.DoesNotContain("key=server_address", screen);
            Assert.Contains("LinearLayout #linSeparator [gone]", HomeKit.ScreenLines());
            Assert.False(Preferences.Get(AppFixture.AppString(Resource.String.extPrefKey), false));

            HomeKit.GoHome();
        }

        [Fact]
        public void ANewServerAddressDropsTheCourseOfTheOldOne()
        {
            app.LinkByPin();
            // Queued changes are sent first, so dropping the course does not stop at a question
            // about them.
            HomeKit.WaitForUploads();
            // The same fixture server under another name, so the address differs while the server
            // still answers.
            string other = app.ServerUrl.Replace("127.0.0.1", "localhost");
            try
            {
                RecordingKit.OpenExtendedSettings();
                // Typing the new address alone is enough to drop the course and its sessions.
                Host.Type("server_address", other);

                Assert.Equal(other, Preferences.Get(AppFixture.AppString(Resource.String.pref_serveraddress), ""));
                Assert.Null(Repository.GetCourseSettings());
                Assert.Empty(Repository.GetTrainings());
                string[] lines = HomeKit.ScreenLines();
                Assert.Contains("EditTextPreference key=server_address \"Server address — " + other + " [" + other + "]\"", lines);
                // Without a course the home tab is disabled.
                Assert.Contains("navigation_home \"Home\" [disabled]", lines.Single(l => l.StartsWith("BottomNavigationView")));
            }
            finally
            {
                // Puts back the fixture's address and links the course again.
                HomeKit.Relink(app);
            }
        }

        [Fact]
        public void ResetToDefaultsRestoresTheDefaultServerAndDropsTheCourse()
        {
            app.LinkByPin();
            HomeKit.WaitForUploads();
            try
            {
                RecordingKit.OpenExtendedSettings();
                Host.Tap("autoupdate_course");
                Host.Tap("set_default");
                Assert.Contains("== dialog", Host.Screen());
                // The reset only happens once its dialog is confirmed.
                Host.PressDialogButton("positive");

                // After reset: the default address, auto-update off, the tutorial on and no
                // course.
                Assert.Equal("http://127.0.0.1:5080", Preferences.Get(AppFixture.AppString(Resource.String.pref_serveraddress), ""));
                Assert.False(Preferences.Get(AppFixture.AppString(Resource.String.pref_key_autoupdate_course), true));
                Assert.True(Preferences.Get(AppFixture.AppString(Resource.String.pref_key_tutorial), false));
                Assert.Null(Repository.GetCourseSettings());
                string[] lines = HomeKit.ScreenLines();
                Assert.Contains("CheckBoxPreference key=autoupdate_course \"Update the course automatically [unchecked]\"", lines);
                Assert.Contains("Preference key=course \"Course — Not selected\"", lines);
            }
            finally
            {
                HomeKit.Relink(app);
            }
        }

        [Fact]
        public void TheLocationToggleTurnsSharingOnAndOff()
        {
            app.LinkByPin();
            HomeKit.OpenSettings();
            // Either starting state works: two taps must return to it.
            bool before = Course.SendLocationEnabled;

            Host.Tap("send_location");
            Assert.Equal(!before, Course.SendLocationEnabled);
            Host.Tap("send_location");
            Assert.Equal(before, Course.SendLocationEnabled);
            Assert.Contains("CheckBoxPreference key=send_location \"Share location during sessions [" + (before ? "checked" : "unchecked") + "]\"", HomeKit.ScreenLines());

            HomeKit.GoHome();
        }

        [Fact]
        public void SharingLocationWithTheLocationPermissionRefusedLeadsToTheAppSettings()
        {
            app.LinkByPin();
            HomeKit.OpenSettings();
            // Made off first, so the next tap turns sharing on and asks for the permission.
            if (Course.SendLocationEnabled)
                Host.Tap("send_location");
            Host.RefusedPermissions.UnionWith(new[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation });
            try
            {
                Host.Tap("send_location");
                Assert.Contains("dialog: Permission needed | Location permission is needed to share your location during sessions.", Host.Screen());
                // With both location permissions refused, sharing stays off and the dialog
                // explains why.
                Assert.False(Course.SendLocationEnabled);
                Host.PressDialogButton("positive");
                // The positive button opens the system's details page for the app.
                Assert.Contains("external activity: ", Host.Screen().Split('\n').Single(l => l.Contains("android.settings.APPLICATION_DETAILS_SETTINGS")));
            }
            finally
            {
                // Cleared in finally so later tests get their permissions.
                Host.RefusedPermissions.Clear();
            }
            // Sharing remains unchecked after leaving for the system settings.
            Assert.Contains("CheckBoxPreference key=send_location \"Share location during sessions [unchecked]\"", HomeKit.ScreenLines());

            HomeKit.GoHome();
        }

        [Fact]
        public void AnalysisVerificationWritesTheBeatsOfEachRecord()
        {
            app.LinkByPin();
            string folder = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            // Written to the external storage root; the verification list offers folders, and this
            // folder is picked.
            string record = Path.Combine(folder, "rec01.edf");
            HomeKit.WriteRecord(record, 30);
            try
            {
                RecordingKit.OpenExtendedSettings();
                Host.Tap("check_analysis");
                AppFixture.WaitFor(() => Host.CurrentActivity is EmulationActivity);
                // The list's items are the TextView lines right after the ListView line, up to the
                // first other line.
                string[] items = HomeKit.ScreenLines().SkipWhile(l => !l.StartsWith("ListView #emulationFilesList")).Skip(1)
                    .TakeWhile(l => l.StartsWith("TextView \"")).ToArray();
                int index = Array.IndexOf(items, "TextView \"" + folder + "\"");
                Host.Tap("emulationFilesList[" + index + "]");

                AppFixture.WaitFor(() => HomeKit.ScreenLines().Contains("TextView #verificationCompleteText \"Verification complete\""), 60000);
                // The bar's range is widened by 40 dp each side of the laid-out bar: 80 px of 1080.
                Assert.Contains("ProgressBar #analysisProgress \"100/107\"", HomeKit.ScreenLines());
                // The result lies in an ann-* folder under the app's files; Single keeps the one
                // holding rec01.txt.
                string result = Directory.GetDirectories(Host.AppContext.FilesDir.AbsolutePath, "ann-*")
                    .Select(d => Path.Combine(d, "rec01.txt")).Single(File.Exists);
                string[] beats = File.ReadAllLines(result);
                // 30 s at 75 beats a minute; the first seconds are the detector's learning time.
                Assert.InRange(beats.Length, 30, 38);
                // The third field of each beat line is its label, and every beat must be normal.
                Assert.All(beats, b => Assert.Equal("N", b.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[2]));

                Host.Tap("sendResult");
                Assert.Contains("external activity", Host.Screen());
                // Exit returns to MainActivity and removes the result file.
                Host.Tap("exit");
                AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity);
                Assert.False(File.Exists(result));
            }
            finally
            {
                // The record is deleted in finally even when the verification fails.
                File.Delete(record);
                HomeKit.GoHome();
            }
        }
    }
}
