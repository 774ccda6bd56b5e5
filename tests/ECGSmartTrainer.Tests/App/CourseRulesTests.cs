/*
 * Checks three rules below the screens: which changed fields a changeset lists for the server API
 * version stored in preferences, whether a sync lets the server's copy replace a local session
 * depending on that session's status, and what the training-begin live event carries for a session
 * with no server id. Each test links first; the changeset test restores the API version in
 * finally, and the sync test puts session 103 back through CourseSyncTests' helpers so later tests
 * see the seeded state.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Essentials;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>Rules the course jobs rest on: the changeset diff by server API version, the sync merge, live telemetry.</summary>
    [Collection("App")]
    public class CourseRulesTests
    {
        private readonly AppFixture app;

        public CourseRulesTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Both fields are edited in every case; version 8 yields only comment while version 9 also
        /// yields saturation_before.
        /// </summary>
        [Theory]
        [InlineData(8, new[] { "comment" })]
        [InlineData(9, new[] { "comment", "saturation_before" })]
        public void ChangesetHoldsOnlyChangedFieldsTheServerVersionKnows(int apiVersion, string[] expected)
        {
            app.LinkByPin();
            string versionKey = AppFixture.AppString(Resource.String.dalnodex_api_version_key);
            // Read with a default of 2 when unset, so finally can put back whatever was stored.
            int before = Preferences.Get(versionKey, 2);
            Preferences.Set(versionKey, apiVersion);
            Training t = Repository.GetTrainings().Single(s => s.TrainingId == 102);
            try
            {
                var builder = new ChangesetBuilder();
                // Start must come before the edits; Commit then lists the fields changed since
                // Start that the stored version knows.
                builder.Start(t);
                t.Comment = "Stopped twice";
                t.SaturationBefore = 96;
                Changeset changeset = builder.Commit(t.TrainingId, t.Guid, Course.APIKey);
                // Removed from the repository's queue at once so the test's edits are not left
                // there to upload.
                Repository.DeleteChangeset(changeset);

                Assert.Equal(expected, changeset.Changes.Select(c => c.Name).OrderBy(n => n).ToArray());
                // The value is held JSON-encoded, hence the quotes around the text.
                Assert.Equal("\"Stopped twice\"", changeset.Changes.Single(c => c.Name == "comment").Value);
            }
            finally
            {
                Preferences.Set(versionKey, before);
            }
        }

        /// <summary>
        /// Planned takes the server's "brisk pace"; Completed keeps the local "moderate pace".
        /// </summary>
        [Theory]
        [InlineData(TrainingStatus.Planned, "Walking, brisk pace")]
        [InlineData(TrainingStatus.Completed, "Walking, moderate pace")]
        public async Task SyncTakesTheServersNewerCopyOnlyOfAPlannedSession(TrainingStatus local, string expected)
        {
            app.LinkByPin();
            Training t = Repository.GetTrainings().Single(s => s.TrainingId == 103);
            t.Status = local;
            t.Description = "Walking, moderate pace";
            Repository.SaveTraining(t);
            // The server's copy changes after the local save, so the server holds the newer one.
            CourseSyncTests.ServerChange(app, 103, new JsonObject { ["description"] = "Walking, brisk pace" });

            var sync = Course.SyncCourseAsync(CancellationToken.None);
            AppFixture.WaitFor(() => sync.IsCompleted);

            Assert.Equal(Course.SyncResultCode.OK, (await sync).Code);
            Assert.Equal(expected, Repository.GetTrainings().Single(s => s.TrainingId == 103).Description);
            // Puts the server's description back, then restores 103 as planned on the phone.
            CourseSyncTests.ServerChange(app, 103, new JsonObject { ["description"] = "Walking, moderate pace" });
            CourseSyncTests.RestoreSession103(app);
        }

        [Fact]
        public async Task LiveEventOfASessionNewToTheServerCarriesItsGuidAndSessionData()
        {
            app.LinkByPin();
            // A session the phone started: no server id yet, known by its guid (here one the server knows).
            string guid = Repository.GetTrainings().Single(s => s.TrainingId == 103).Guid;
            var session = new Training { TrainingId = 0, Guid = guid, Description = "Walking" };

            var begin = TaskHelper.Instance.SendTrainingBeginAsync(session);
            AppFixture.WaitFor(() => begin.IsCompleted);

            Assert.Equal(TaskHelper.TASK_SUCCESS, await begin);
            // Last picks the newest begin event, since earlier tests may have stored others for
            // session 103; storing it under tr_id 103 shows the server matched the guid.
            JsonNode stored = CourseKit.ServerGet(app, "mobile-events?tr_id=103").AsArray().Last(e => (string)e["type"] == "TB");
            Assert.Equal(guid, (string)stored["guid"]);
            Assert.Equal("Walking", (string)stored["sess_data"]["description"]);
        }
    }
}
