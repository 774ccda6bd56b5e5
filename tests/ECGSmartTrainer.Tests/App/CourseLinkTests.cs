/*
 * Drives the app through linking the phone to a course by PIN or by a scanned QR link, creating an
 * offline course, unlinking with the PIN and clearing the course, then checks the repository, the
 * stored course key and the server's answers. Each test starts either from Unlinked, which clears
 * any course through the settings tab, or from the fixture's LinkByPin, and each ends with the
 * course linked again so the next test in the shared "App" collection finds one. The tests share
 * the static Host, Repository and Course, so every step waits on screen text, activity or link
 * status before the next tap or assertion.
 */
using System;
using System.Linq;
using Android.App;
using SkiaSharp;
using Xamarin.Essentials;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>Linking the phone to a course, the offline course, unlinking and clearing.</summary>
    [Collection("App")]
    public class CourseLinkTests
    {
        /// <summary>
        /// Given by xUnit for the "App" collection; supplies the server URL, the PIN and LinkByPin.
        /// </summary>
        private readonly AppFixture app;

        public CourseLinkTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>Leaves the course through the settings' "clear the course data".</summary>
        internal static void Unlinked()
        {
            CourseKit.OpenTab("navigation_settings");
            // Clearing is only tried when a course is stored, and the wait below holds either way,
            // so the method works from a linked, offline or already unlinked state.
            if (Repository.GetCourseSettings() != null)
            {
                Host.Tap("clear_course");
                Host.PressDialogButton("positive");
            }
            AppFixture.WaitFor(() => Host.Screen().Contains("Course — Not selected"));
        }

        [Fact]
        public void LinkByPinRefusesAWrongPinAndDownloadsTheCourse()
        {
            // With no course stored, the null check after the refused PIN shows the wrong PIN
            // linked nothing.
            Unlinked();

            Host.Tap("course");
            Host.Type("ePasswordText", "0000");
            Host.Tap("eOKButton");
            AppFixture.WaitFor(() => Host.Screen().Contains("The PIN code is invalid"));
            // The error dialog must be closed before the course row can be tapped again.
            Host.PressDialogButton("positive");
            Assert.Null(Repository.GetCourseSettings());

            Host.Tap("course");
            Host.Type("ePasswordText", app.Pin);
            Host.Tap("eOKButton");
            AppFixture.WaitFor(() => Host.Screen().Contains("Course — 17"));

            // Cross-checks the phone's course id with what the server returns for the app's
            // current key.
            Assert.Equal((int)CourseKit.ServerGet(app, "course-mobile")["id"], Repository.GetCourseSettings().Id);
            // Both id lists are sorted, so only which ids are present is compared, not the order
            // either side returns them in.
            var serverSessions = CourseKit.ServerGet(app, "trainings-mobile?$limit=-1").AsArray().Select(t => (int)t["id"]).OrderBy(i => i);
            Assert.Equal(serverSessions, Repository.GetTrainings().Select(t => t.TrainingId).OrderBy(i => i));
            Assert.Contains(Repository.GetChatMessages(), m => m.ServerId == 1);
            CourseKit.GoHome();
        }

        [Fact]
        public void LinkByQrCodeReadsTheLinkFromTheCamera()
        {
            // Links first only to capture a valid key, then clears on the phone alone, which keeps
            // that key open on the server so the QR link can reuse it.
            app.LinkByPin();
            string key = Course.APIKey;
            Unlinked();
            // The link rewrites the server address, so the fixture's address is saved here and put
            // back at the end.
            string serverUrl = Preferences.Get("server_address", null);

            Host.Tap("course");
            Host.Tap("eLinkQR");
            AppFixture.WaitFor(() => Host.CurrentActivity is QRScanActivity);
            // Builds the QR image itself: ZXing encodes the link into a 300 by 300 bit matrix,
            // each set bit becomes a black pixel, and the bitmap goes to the scanner as if the
            // camera had seen it.
            ZXing.Common.BitMatrix code = new ZXing.QrCode.QRCodeWriter().encode(
                "welvara://localhost/course/" + key, ZXing.BarcodeFormat.QR_CODE, 300, 300);
            using (var qr = new SKBitmap(code.Width, code.Height))
            {
                for (int y = 0; y < code.Height; y++)
                    for (int x = 0; x < code.Width; x++)
                        qr.SetPixel(x, y, code[x, y] ? SKColors.Black : SKColors.White);
                Host.DeliverCameraFrame(qr);
            }

            // The link names the server (always https) and carries the course key.
            AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity);
            AppFixture.WaitFor(() => Host.Screen().Contains("Course — 17"));
            // The address now comes from the link, not from the fixture.
            Assert.Equal("https://localhost", Preferences.Get("server_address", null));
            Assert.Equal(key, Course.APIKey);
            Assert.Equal((int)CourseKit.ServerGet(app, "course-mobile")["id"], Repository.GetCourseSettings().Id);

            Preferences.Set("server_address", serverUrl);
            CourseKit.GoHome();
        }

        [Fact]
        public void CreateOfflineCourse()
        {
            // The offline button is offered on the no-course state; once the course exists it must
            // be gone from the screen.
            Unlinked();

            Host.Tap("create_offline_course");
            // Waits on the link status rather than on screen text.
            AppFixture.WaitFor(() => Course.GetCourseLinkStatus() == CourseLinkStatus.Offline);
            Assert.Equal(CourseType.Telemetry, Repository.GetCourseSettings().CourseType);
            Assert.DoesNotContain("create_offline_course", Host.Screen());

            // Leaves the offline course and links by PIN so the next test finds the usual course.
            Unlinked();
            app.LinkByPin();
        }

        [Fact]
        public void UnlinkWithPinClosesTheCourseOnTheServer()
        {
            app.LinkByPin();
            // Kept to ask the server directly after the app's own key is gone.
            string key = Course.APIKey;
            CourseKit.OpenTab("navigation_settings");

            Host.Tap("unlink_course");
            Host.Type("eEnteredPassword", app.Pin);
            Host.Tap("eOKButton");
            AppFixture.WaitFor(() => Host.Screen().Contains("The course is closed"));

            Assert.Null(Repository.GetCourseSettings());
            Assert.Empty(Repository.GetTrainings());
            Assert.Equal(CourseLinkStatus.NotLinked, Course.GetCourseLinkStatus());
            // The old key is refused with 403, so unlinking closed the course on the server
            // itself.
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, CourseKit.ServerStatus(app, "course-mobile", key));
            app.LinkByPin();
        }

        [Fact]
        public void ClearTheCourseDropsItsDataOnThePhoneOnly()
        {
            app.LinkByPin();
            string key = Course.APIKey;
            CourseKit.OpenTab("navigation_settings");

            Host.Tap("clear_course");
            Host.PressDialogButton("positive");
            AppFixture.WaitFor(() => Host.Screen().Contains("Course — Not selected"));

            Assert.Null(Repository.GetCourseSettings());
            Assert.Empty(Repository.GetTrainings());
            Assert.Empty(Repository.GetChatMessages());
            // Clearing leaves the key empty on the phone.
            Assert.Equal("", Course.APIKey);
            // Unlike unlinking, the server still answers the old key with 200, so the course stays
            // open there.
            Assert.Equal(System.Net.HttpStatusCode.OK, CourseKit.ServerStatus(app, "course-mobile", key));
            app.LinkByPin();
        }
    }
}
