/*
 * Turns session 103 into a completed one directly in Repository, opens its row on the course tab,
 * and checks what DetailsActivity shows and sends: the result figures, a comment edited through
 * the menu, the ECG reupload and sharing with a text report. Each test builds its own copy with a
 * fresh EDF file in the data folder and ends with Close, which returns home and has
 * CourseSyncTests restore session 103 for the other tests sharing the app.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>A completed session's details, its comment, its ECG upload and sharing.</summary>
    [Collection("App")]
    public class CourseDetailsTests
    {
        private readonly AppFixture app;

        public CourseDetailsTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>Session 103 as the phone holds it once recorded: results, heart rates and its EDF file.</summary>
        private Training CompletedSession()
        {
            // Linking first puts the course's sessions, 103 among them, on the phone.
            app.LinkByPin();
            Training t = Repository.GetTrainings().Single(s => s.TrainingId == 103);
            t.Status = TrainingStatus.Completed;
            // Start and end are today's local midnight minus 14 and minus 13.5 hours, a 30-minute
            // session yesterday, stored in UTC.
            t.DateStart = DateTime.Today.AddHours(-14).ToUniversalTime();
            t.DateEnd = DateTime.Today.AddHours(-13.5).ToUniversalTime();
            t.Rhytmogram = "{\"hrValues\":[90,100,120],\"timeValues\":[0,10,40]}";
            t.TrainingEfficiency = 0.734;
            t.StepCount = 1250;
            // A fresh file name per call keeps each test's upload apart; the 4096 zero bytes give
            // the reupload test a size to check.
            t.Filename = Path.Combine(app.DataDir, "session_103_" + Guid.NewGuid().ToString("N") + ".edf");
            File.WriteAllBytes(t.Filename, new byte[4096]);
            Repository.SaveTraining(t);
            return t;
        }

        private static void OpenDetails()
        {
            CourseKit.OpenTab("navigation_course");
            // Completed rows show the day the session ran: yesterday.
            string day = CourseKit.RowDate(DateTime.Today.AddDays(-1));
            AppFixture.WaitFor(() => CourseKit.RowDates().Contains(day));
            // The row index follows the order of the dates on screen, so the first row showing
            // yesterday is tapped.
            int row = CourseKit.RowDates().IndexOf(day);
            Host.Tap("recyclerView[" + row + "]");
            AppFixture.WaitFor(() => Host.CurrentActivity is DetailsActivity);
        }

        private void Close()
        {
            CourseKit.GoHome();
            // Restoring session 103 undoes the completed state so the shared app looks the same to
            // the next test.
            CourseSyncTests.RestoreSession103(app);
        }

        [Fact]
        public void DetailsShowTheSessionsResults()
        {
            CompletedSession();

            OpenDetails();

            string screen = Host.Screen();
            Assert.Contains("#details_id \"103\"", screen);
            // The expected figures match the seeded values: 115 equals the heart rates weighted by
            // the time since the previous sample, (100·10 + 120·30)/40; 73% is 0.734 as a
            // percentage; 41 is 1250 steps over 30 minutes, cut to a whole number.
            Assert.Contains("#details_AvHR_value \"115\"", screen);
            Assert.Contains("#details_HR_proportion \"73%\"", screen);
            Assert.Contains("#details_stepquantity \"41\"", screen);
            Close();
        }

        [Fact]
        public void EditedCommentReachesTheServer()
        {
            Training t = CompletedSession();
            OpenDetails();

            Host.Tap("menu_btn");
            Host.Tap("edit_comment_btn");
            Host.Type("dialog_message", "Felt dizzy at the end");
            Host.Tap("dialog_ok_btn");

            // The comment is saved on the phone at once, while reaching the server takes a
            // background upload; the last wait checks that the session's queued changesets are
            // emptied.
            Assert.Equal("Felt dizzy at the end", Repository.GetTraining(t.Id).Comment);
            AppFixture.WaitFor(() => (string)CourseKit.ServerGet(app, "trainings-mobile/103")["comment"] == "Felt dizzy at the end");
            AppFixture.WaitFor(() => !Repository.SessionHasChangesets(t.Guid));
            Close();
        }

        [Fact]
        public void ReuploadSendsTheEcgFile()
        {
            Training t = CompletedSession();
            OpenDetails();

            Host.Tap("menu_btn");
            Host.Tap("reupload_ecg_btn");

            AppFixture.WaitFor(() => Host.Screen().Contains("The ECG is uploaded"));
            string uploaded = Path.Combine(app.DataDir, "uploads", Path.GetFileName(t.Filename));
            // The server keeps uploads under the uploads folder it was started with, under the
            // file's own name.
            Assert.Equal(4096, new FileInfo(uploaded).Length);
            Close();
        }

        [Fact]
        public void ShareSendsTheEcgWithATextReport()
        {
            Training t = CompletedSession();
            OpenDetails();

            Host.Tap("menu_btn");
            Host.Tap("share_ecg_btn");

            AppFixture.WaitFor(() => Host.Screen().Contains("external activity: Intent(android.intent.action.CHOOSER"));
            // Once the chooser is up, the text report is read from the personal folder by its
            // fixed name.
            string report = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "COURSE_17_TRAINING_103.txt"));
            Assert.Contains("Session ID: 103", report);
            Assert.Contains("Average heart rate: 115", report);
            Close();
        }
    }
}
