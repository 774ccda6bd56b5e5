/*
 * Drives the app the way a person would, through Host, and checks the home tab's behaviour against
 * the screen text, the current activity, the local Repository and the server. Each test links the
 * phone by PIN first and usually ends on the home tab through HomeKit.GoHome. Every class in the
 * "App" collection shares one AppFixture, and xUnit does not run tests of the same collection in
 * parallel, so they all work against the same app and data in turn. Tests that change shared
 * state, such as a session's date, its type change, the course or the culture, undo it afterwards
 * so later tests still find today's planned session.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>The start and the home tab: exit, an interrupted session, a language change, starting today's session or a walk test, postponing it, the reminder.</summary>
    [Collection("App")]
    public class HomeTests
    {
        /// <summary>
        /// The one fixture of the "App" collection, which xUnit passes in through the constructor.
        /// </summary>
        private readonly AppFixture app;

        public HomeTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void BackOnHomeAsksBeforeTheAppCloses()
        {
            app.LinkByPin();
            HomeKit.GoHome();

            // The first Back on the home tab only opens the exit question; answering it negatively
            // must keep MainActivity in front, so the next Back asks again.
            Host.Back();
            Assert.Contains("dialog: Exit the app?", Host.Screen());
            Host.PressDialogButton("negative");
            Assert.IsType<MainActivity>(Host.CurrentActivity);

            Host.Back();
            Host.PressDialogButton("positive");
            // A short pause lets the activity finish before CurrentActivity is expected to be
            // null.
            Host.Wait(100);
            Assert.Null(Host.CurrentActivity);

            // Opened again from the launcher, as a person would.
            Host.Launch(typeof(MainActivity).Assembly);
            // Waiting for the start button, rather than for an activity type, ends the test only
            // once the home tab has actually been drawn.
            AppFixture.WaitFor(() => Host.Screen().Contains("#btnStartSession"));
        }

        [Fact]
        public void AnInterruptedSessionIsSavedFromItsAutosaveAtTheNextStart()
        {
            // An offline course, so the restored session stays on this phone.
            app.LinkByPin();
            HomeKit.WaitForUploads();
            HomeKit.OpenSettings();
            // The linked course is cleared, with its confirmation, before an offline one is
            // created; the session made below belongs to that offline course.
            Host.Tap("clear_course");
            Host.PressDialogButton("positive");
            Host.Tap("create_offline_course");
            try
            {
                // A new training of the current course is saved as Active, and an autosave of 10
                // seconds is written for it. This is the state an app stopped in the middle of a
                // session leaves behind.
                Training interrupted = Course.CreateNewTraining(Repository.GetCourseSettings());
                interrupted.Status = TrainingStatus.Active;
                Repository.SaveTraining(interrupted);
                string autosave = AutoSaver.GetFilePath(interrupted.Id);
                HomeKit.WriteRecord(autosave, 10);

                // The app is closed and started again.
                HomeKit.GoHome();
                Host.Back();
                Host.PressDialogButton("positive");
                Host.Launch(typeof(MainActivity).Assembly);
                // The restart has to turn the Active training into Completed from its autosave;
                // the wait polls the repository, not the screen.
                AppFixture.WaitFor(() => Repository.GetTraining(interrupted.Id).Status == TrainingStatus.Completed);

                Training saved = Repository.GetTraining(interrupted.Id);
                Assert.True(File.Exists(saved.Filename));
                // The duration comes from the autosave: 10 seconds were written, so DateEnd minus
                // DateStart must round to 10 at three decimal places.
                Assert.Equal(10, (saved.DateEnd.Value - saved.DateStart.Value).TotalSeconds, 3);
                // Once the session is saved, its autosave is gone and no dialog is left asking
                // about it.
                Assert.False(File.Exists(autosave));
                Assert.DoesNotContain("== dialog", Host.Screen());
            }
            finally
            {
                Course.ClearCourse(true, true);
                // Relink restores the linked course for the tests that follow, even when an
                // assertion above fails.
                HomeKit.Relink(app);
            }
        }

        [Fact]
        public void OpeningTheAppFromANotificationDuringASessionReturnsToTheSession()
        {
            app.LinkByPin();
            // Selecting the CR2 recorder and planning a session for today make both start buttons
            // usable.
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            HomeKit.GoHome();
            HomeKit.PlannedToday();
            try
            {
                Host.Tap("btnStartSession");
                // The start button is polled for up to 15 s, because it stays disabled until
                // preparation enables it.
                RecordingKit.Until(() => Host.Find("btStartTraining").Enabled, 15000);
                Host.Tap("btStartTraining");
                RecordingKit.Until(() => ((TrainingActivity)Host.CurrentActivity).isRecordingNow());
                // This instance is kept so the wait below can tell a new session screen from this
                // one.
                Activity session = Host.CurrentActivity;
                // The session runs a while, as sessions do (the session screen checks on the service 400 ms after it shows).
                Host.Wait(1000);

                // A message from the clinic comes in, and its notification opens the main screen.
                Host.DeliverPushMessage(new Dictionary<string, string>
                {
                    ["eventType"] = "new",
                    ["id"] = "911",
                    ["type"] = "1",
                    ["content"] = "How is it going?",
                    ["createdAt"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss")
                });
                // The notification key joins the message kind with the id sent in the payload
                // above, 911.
                Host.TapNotification("CHAT_MSG/911");

                // Success means the notification leads, through the main screen, to a different
                // TrainingActivity that is still recording; the session itself goes on.
                RecordingKit.Until(() => Host.CurrentActivity is TrainingActivity training && training != session && training.isRecordingNow());
                Host.Wait(1000);
            }
            finally
            {
                // Leave stops the running session and backs out of every screen, also after a
                // failed assertion.
                RecordingKit.Leave();
            }
        }

        [Fact]
        public void ALanguageChangeRemakesTheMainScreenInTheNewLanguage()
        {
            app.LinkByPin();
            HomeKit.GoHome();
            Activity before = Host.CurrentActivity;
            // Both cultures are saved here; the app itself sets DefaultThreadCurrentCulture, as
            // the assertion below shows.
            CultureInfo ui = CultureInfo.CurrentUICulture;
            CultureInfo threads = CultureInfo.DefaultThreadCurrentCulture;
            try
            {
                // The system's language becomes German, and the system says so.
                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                // Setting the culture alone does not reach the app; only the broadcast makes it
                // rebuild its screen.
                Host.AppContext.SendBroadcast(new Intent("android.intent.action.LOCALE_CHANGED"));

                AppFixture.WaitFor(() => Host.CurrentActivity != before);
                Assert.IsType<MainActivity>(Host.CurrentActivity);
                // The app takes only the neutral language from the system: "de-DE" becomes "de".
                Assert.Equal("de", CultureInfo.DefaultThreadCurrentCulture.Name);
                Assert.Contains("#btnStartSession", Host.Screen());
            }
            finally
            {
                CultureInfo.CurrentUICulture = ui;
                CultureInfo.DefaultThreadCurrentCulture = threads;
            }
        }

        [Fact]
        public void StartingTodaysSessionOpensPreparationWithItActive()
        {
            app.LinkByPin();
            HomeKit.GoHome();
            // Only the id is kept; the training is read again after the start so the assertions
            // see what the app stored.
            int todayId = HomeKit.PlannedToday().Id;

            Host.Tap("btnStartSession");
            AppFixture.WaitFor(() => Host.CurrentActivity is PreparingActivity);

            Training today = Repository.GetTraining(todayId);
            Assert.Equal(today.Id, HomeKit.ActiveTrainingId);
            Assert.Equal(Training.SessionTypeChange.NoChange, today.TrainingTypeChange);

            HomeKit.GoHome();
        }

        [Fact]
        public void StartingTheWalkTestTurnsTodaysSessionIntoOne()
        {
            app.LinkByPin();
            HomeKit.GoHome();
            int todayId = HomeKit.PlannedToday().Id;

            Host.Tap("btnStartSmwt");
            AppFixture.WaitFor(() => Host.CurrentActivity is PreparingActivity);

            Training today = Repository.GetTraining(todayId);
            Assert.Equal(today.Id, HomeKit.ActiveTrainingId);
            // The walk test marks today's session ConvertTo6MWT, and Is6MWT then reports 1.
            Assert.Equal(Training.SessionTypeChange.ConvertTo6MWT, today.TrainingTypeChange);
            Assert.Equal(1, today.Is6MWT());

            HomeKit.GoHome();
            // Back to an ordinary session for the tests that follow.
            today.TrainingTypeChange = Training.SessionTypeChange.NoChange;
            Repository.SaveTraining(today);
        }

        [Fact]
        public void BackingOutOfAnExtraSessionLeavesNoSessionPlannedForToday()
        {
            app.LinkByPin();
            HomeKit.GoHome();
            Training today = HomeKit.PlannedToday();
            // Moving today's session to tomorrow leaves nothing planned today, so the home tab
            // offers only an extra session.
            today.Date = DateTime.Today.AddDays(1);
            Repository.SaveTraining(today);
            try
            {
                // Switching away and back makes the home tab anew, so it reads the changed date.
                Host.PressMenuItem("navigation_settings");
                Host.PressMenuItem("navigation_home");
                Host.Tap("btn_start_extra_training");
                AppFixture.WaitFor(() => Host.CurrentActivity is PreparingActivity);

                // Backing out of preparation for an extra session must not leave a session planned
                // for today, and today's buttons must stay gone.
                Host.Back();
                AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity);

                string[] lines = HomeKit.ScreenLines();
                Assert.Contains("Button #btnStartSession \"Start session\" [gone]", lines);
                Assert.Contains("Button #btnCancel \"Cancel session\" [gone]", lines);
                Assert.Null(Course.SessionPlannedForToday());
            }
            finally
            {
                // The session goes back to today before the home tab is shown again.
                today.Date = DateTime.Today;
                Repository.SaveTraining(today);
                Host.PressMenuItem("navigation_settings");
                HomeKit.GoHome();
            }
        }

        [Fact]
        public void PostponingTodaysSessionWithAReasonMovesItToTomorrowOnTheServer()
        {
            app.LinkByPin();
            HomeKit.GoHome();
            Training today = HomeKit.PlannedToday();
            string onServerPath = "trainings-mobile/" + today.TrainingId;
            // The server's date_plan is read before postponing, so it can be written back
            // afterwards.
            string planned = (string)HomeKit.ServerGet(onServerPath)["date_plan"];
            try
            {
                Host.Tap("btnPostpone");
                Assert.Contains("Why do you postpone the session?", Host.Screen());
                Host.Tap("reason_no_time");
                Host.Tap("okbtn");
                AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity);

                Training session = Repository.GetTraining(today.Id);
                Assert.Equal(DateTime.Today.AddDays(1), session.Date);
                Assert.Equal("I have no time", session.Comment);
                string[] lines = HomeKit.ScreenLines();
                Assert.Contains("Button #btnStartSession \"Start session\" [gone]", lines);
                Assert.Contains("Button #btn_start_extra_training \"Start an extra session\"", lines);

                // The upload happens in the background, so the test waits for the server's comment
                // before checking its date, which must be tomorrow.
                AppFixture.WaitFor(() => (string)HomeKit.ServerGet(onServerPath)["comment"] == "I have no time");
                JsonNode onServer = HomeKit.ServerGet(onServerPath);
                Assert.Equal(DateTime.Today.AddDays(1), DateTime.Parse((string)onServer["date_plan"]).Date);
            }
            finally
            {
                // Today's session back where it was, here and on the server.
                HomeKit.WaitForUploads();
                // A changeset puts back the original date_plan and clears the comment on the
                // server.
                HomeKit.ServerPost("changesets-mobile", new JsonObject
                {
                    ["class_type"] = "Training",
                    ["object_id"] = today.TrainingId,
                    ["changes"] = new JsonObject { ["date_plan"] = planned, ["comment"] = null }
                });
                Training session = Repository.GetTraining(today.Id);
                session.Date = DateTime.Today;
                session.Comment = null;
                Repository.SaveTraining(session);
                // Switching to settings and then going home rebuilds the home tab with the
                // restored session.
                Host.PressMenuItem("navigation_settings");
                HomeKit.GoHome();
            }
        }

        [Fact]
        public void TheDailyReminderNamesTodaysSession()
        {
            app.LinkByPin();
            HomeKit.GoHome();
            Training today = HomeKit.PlannedToday();

            // Firing the alarms makes the reminder notification appear, stored under
            // REMINDER_NOTIFICATION_ID as a string key.
            Host.FireAlarms();

            string key = AlarmReceiver.REMINDER_NOTIFICATION_ID.ToString();
            AppFixture.WaitFor(() => Host.Notifications.ContainsKey(key));
            // The expected text joins the reminder's title and today's session description with "
            // | ".
            Assert.Equal("A session is planned for today | " + today.Description, Host.Notifications[key]);
        }

        /// <summary>
        /// Postpone needs more than a day to the next planned session, cancel needs the next one within a day
        /// (Course.CanPostpone / CanCancel), shown by StartTrainingFragment.
        /// </summary>
        [Theory]
        [InlineData(false, "#btnPostpone \"Postpone\"", "#btnCancel \"Cancel session\" [gone]")]
        [InlineData(true, "#btnPostpone \"Postpone\" [gone]", "#btnCancel \"Cancel session\"")]
        public void TodaysButtonsFollowTheNextPlannedSession(bool anotherTomorrow, string postpone, string cancel)
        {
            app.LinkByPin();
            HomeKit.GoHome();
            HomeKit.PlannedToday();
            Training tomorrow = null;
            // With another session planned tomorrow, the next one is within a day: Cancel is shown
            // and Postpone is gone. Without it, Postpone is shown and Cancel is gone.
            if (anotherTomorrow)
            {
                tomorrow = new Training { CourseId = Repository.GetCourseSettings().Id, Date = DateTime.Today.AddDays(1), Status = TrainingStatus.Planned };
                Repository.SaveTraining(tomorrow);
            }
            try
            {
                // The home tab is made anew when it is shown again.
                Host.PressMenuItem("navigation_settings");
                Host.PressMenuItem("navigation_home");
                string[] lines = HomeKit.ScreenLines();
                Assert.Contains("Button " + postpone, lines);
                Assert.Contains("Button " + cancel, lines);
            }
            finally
            {
                // Only the session this test created is deleted; today's session stays.
                if (tomorrow != null)
                    Repository.DeleteTraining(tomorrow);
                Host.PressMenuItem("navigation_settings");
                HomeKit.GoHome();
            }
        }
    }
}
