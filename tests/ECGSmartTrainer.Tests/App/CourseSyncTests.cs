/*
 * Exercises the course's pull and upload paths: server-side edits, a pull-to-refresh, a 403 after
 * the course is unlinked elsewhere, the order and counts of the session list, marking an overdue
 * session missed when today's starts, and requeueing a failed upload by long press. ServerChange
 * and ServerPost act as the clinic's side, sending the app's current key. OverdueSession moves
 * session 103 into the past on the phone only, and RestoreSession103 puts it back, so every test
 * that touches 103 ends by restoring it.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Android.App;
using Xamarin.Essentials;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>Pulling the course, the session list, marking missed sessions and uploading changes.</summary>
    [Collection("App")]
    public class CourseSyncTests
    {
        private readonly AppFixture app;

        public CourseSyncTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The clinic's side: a change to a session, as the portal would store it.</summary>
        internal static void ServerChange(AppFixture app, int trainingId, JsonObject changes)
        {
            // Posted as a Training changeset for the given server id, so the portal's edit travels
            // the same way as the phone's.
            ServerPost(app, "changesets-mobile", new JsonObject { ["class_type"] = "Training", ["object_id"] = trainingId, ["changes"] = changes });
        }

        internal static void ServerPost(AppFixture app, string path, JsonObject body)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, app.ServerUrl + "/api/" + path);
                request.Headers.TryAddWithoutValidation("Authorization", Course.APIKey);
                request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
                client.SendAsync(request).Result.EnsureSuccessStatusCode();
            }
        }

        /// <summary>Session 103 as the phone would hold it had its planned day passed three days ago.</summary>
        private static Training OverdueSession()
        {
            Training t = Repository.GetTrainings().Single(s => s.TrainingId == 103);
            // Only the phone's copy moves; the server keeps 103's own date.
            t.Date = DateTime.Today.AddDays(-3);
            Repository.SaveTraining(t);
            return t;
        }

        /// <summary>Puts session 103 back as planned on the server and lets a pull fetch it again.</summary>
        internal static void RestoreSession103(AppFixture app)
        {
            // The server copy goes first; the local row is then deleted so the pull must fetch 103
            // afresh instead of keeping the phone's changed copy.
            ServerChange(app, 103, new JsonObject { ["status"] = 1 });
            Repository.DeleteTraining(Repository.GetTrainings().Single(s => s.TrainingId == 103));
            CourseKit.OpenTab("navigation_course");
            Host.Tap("swipeRefresh");
            // Waits until the pulled 103 is stored and planned before leaving the course tab.
            AppFixture.WaitFor(() => Repository.GetTrainings().Any(s => s.TrainingId == 103 && s.Status == TrainingStatus.Planned));
            CourseKit.GoHome();
        }

        [Fact]
        public void PullToRefreshTakesTheServersNewerSession()
        {
            app.LinkByPin();
            CourseKit.OpenTab("navigation_course");
            // The change is made after the tab is open, so only the swipe can bring it in.
            ServerChange(app, 102, new JsonObject { ["description"] = "Six-minute walk test, corridor" });

            Host.Tap("swipeRefresh");

            AppFixture.WaitFor(() => Repository.GetTrainings().Single(t => t.TrainingId == 102).Description == "Six-minute walk test, corridor");
            // Puts the seeded description back for later tests.
            ServerChange(app, 102, new JsonObject { ["description"] = "Six-minute walk test" });
            CourseKit.GoHome();
        }

        [Fact]
        public void SyncRefusedWith403ClearsTheCourse()
        {
            app.LinkByPin();
            // The course is left on another phone: the server gives it a new key.
            ServerPost(app, "unlink-mobile", new JsonObject { ["pin"] = app.Pin });

            // Opening the course tab starts the sync that is now refused.
            CourseKit.OpenTab("navigation_course");

            AppFixture.WaitFor(() => Host.Screen().Contains("The course is no longer available on the server."));
            Host.PressDialogButton("positive");
            Assert.Null(Repository.GetCourseSettings());
            Assert.Equal(CourseLinkStatus.NotLinked, Course.GetCourseLinkStatus());
            CourseKit.OpenTab("navigation_settings");
            app.LinkByPin();
        }

        [Fact]
        public void SessionListShowsEverySessionNewestFirstWithItsStatus()
        {
            app.LinkByPin();
            CourseKit.OpenTab("navigation_course");
            // Waits until rows are drawn before reading them.
            AppFixture.WaitFor(() => Host.Screen().Contains("#trainingStatus"));

            string screen = Host.Screen();
            var dates = CourseKit.RowDates();
            Assert.Equal(Repository.GetTrainings().Count, dates.Count);
            // Newest first: the row four days ahead must come above the row two days ahead; the
            // message lists the dates on failure.
            int later = dates.IndexOf(CourseKit.RowDate(DateTime.Today.AddDays(4)));
            int sooner = dates.IndexOf(CourseKit.RowDate(DateTime.Today.AddDays(2)));
            Assert.True(later >= 0 && later < sooner, string.Join(", ", dates));
            // The summary counts completed sessions against every row shown.
            Assert.Contains("Sessions completed: " + Repository.GetCompletedTrainingsCount() + " of " + dates.Count, screen);
            Assert.Contains("#trainingStatus \"Planned\"", screen);
            CourseKit.GoHome();
        }

        [Fact]
        public void StartingTodaysSessionMarksAnOverdueOneMissedAndUploadsIt()
        {
            app.LinkByPin();
            HomeKit.GoHome();
            // Taken before the overdue session is set up; PlannedToday may post a fresh session
            // for today.
            int todayId = HomeKit.PlannedToday().Id;
            Training overdue = OverdueSession();

            Host.Tap("btnStartSession");

            AppFixture.WaitFor(() => Host.CurrentActivity is PreparingActivity);
            Assert.Equal(todayId, HomeKit.ActiveTrainingId);
            Assert.Equal(TrainingStatus.Missed, Repository.GetTraining(overdue.Id).Status);
            // Session 102 is not overdue, so it stays planned.
            Assert.Equal(TrainingStatus.Planned, Repository.GetTrainings().Single(t => t.TrainingId == 102).Status);
            // Polls the server until the missed status arrives, then until the phone has no
            // changesets left for the session.
            AppFixture.WaitFor(() => (int)CourseKit.ServerGet(app, "trainings-mobile/103")["status"] == (int)TrainingStatus.Missed);
            AppFixture.WaitFor(() => !Repository.SessionHasChangesets(overdue.Guid));
            CourseKit.GoHome();
            RestoreSession103(app);
        }

        [Fact]
        public void LongPressRequeuesAFailedUpload()
        {
            app.LinkByPin();
            string server = Preferences.Get("server_address", null);
            // An address that does not reach the fixture's server, so the upload fails and the
            // changeset stays queued.
            Preferences.Set("server_address", "http://127.0.0.1:9");
            Training overdue = OverdueSession();
            // Called directly; the wait gives the failed upload time to happen before the queue is
            // checked.
            Course.MarkMissedSessions();
            Host.Wait(500);
            Assert.True(Repository.SessionHasChangesets(overdue.Guid));

            // The real address comes back before the tab opens, so the requeued upload can
            // succeed.
            Preferences.Set("server_address", server);
            CourseKit.OpenTab("navigation_course");
            AppFixture.WaitFor(() => Host.Screen().Contains("\"Missed\""));
            // The session's row carries the "not uploaded" mark.
            int row = CourseKit.RowDates().IndexOf(CourseKit.RowDate(overdue.Date.Value));
            Assert.Equal("Missed", ((Android.Widget.TextView)Host.Find("trainingStatus[" + row + "]")).Text);
            // The mark shares its parent with this row's status, and no second mark exists, so
            // exactly one row carries it.
            Assert.Same(Host.Find("trainingStatus[" + row + "]").Parent, Host.Find("trainingNotUploadedStatus").Parent);
            Assert.Throws<InvalidOperationException>(() => Host.Find("trainingNotUploadedStatus[1]"));
            // The long press shows the not-uploaded message and requeues the upload.
            Host.Hold("recyclerView[" + row + "]");

            AppFixture.WaitFor(() => Host.Screen().Contains("The session has changes that are not uploaded yet"));
            // Uploaded at once, not after the retry's 30 s wait.
            AppFixture.WaitFor(() => !Repository.SessionHasChangesets(overdue.Guid), 5000);
            // The server now holds the missed status sent from the phone.
            Assert.Equal((int)TrainingStatus.Missed, (int)CourseKit.ServerGet(app, "trainings-mobile/103")["status"]);
            RestoreSession103(app);
        }
    }
}
