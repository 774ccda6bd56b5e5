/*
 * Runs a recording from a simulated recorder fed an ECG at 75 beats a minute and checks that the
 * clinic's server receives the session's begin event, a heart-rate event of 75 and ECG blocks.
 * RecorderInput and Leaving are scoped by using, so they are disposed when the test ends even if
 * an assertion fails.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Android.App;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>The live telemetry of a running session reaches the clinic's server.</summary>
    [Collection("App")]
    public class CourseTelemetryTests
    {
        private readonly AppFixture app;

        public CourseTelemetryTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void RunningSessionSendsEventsHeartRateAndEcg()
        {
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(75)))
            using (new Leaving())
            {
                RecordingKit.StartPreparing();
                RecordingKit.StartRecording();
                // The heart rate on screen reaching 75 shows the recording runs.
                RecordingKit.Until(() => RecordingKit.Text("textViewHR") == "75", 15000);

                // The server names the session (its id is learned from the answer when the phone made it).
                AppFixture.WaitFor(() => Course.ActiveTraining != null && Course.ActiveTraining.TrainingId != 0);
                // The server's id of the session, used in both queries below.
                int id = Course.ActiveTraining.TrainingId;
                JsonArray events = null;
                // Polls for up to 15 s; the lambda keeps the last list it read for the assertions.
                AppFixture.WaitFor(() => (events = CourseKit.ServerGet(app, "mobile-events?tr_id=" + id).AsArray()).Any(e => (string)e["type"] == "HR"), 15000);
                Assert.Contains(events, e => (string)e["type"] == "TB");
                Assert.Equal(75, (int)events.First(e => (string)e["type"] == "HR")["value"]);
                JsonArray ecg = null;
                AppFixture.WaitFor(() => (ecg = CourseKit.ServerGet(app, "mobile-ecg?tr_id=" + id).AsArray()).Count > 0, 15000);
                // The first stored block must hold at least 250 readings and one lead.
                Assert.True((int)ecg[0]["readingscount"] >= 250);
                Assert.True((int)ecg[0]["leadscount"] >= 1);

                // Stopped inside the usings, before the input is disposed.
                RecordingKit.StopAndFinish();
            }
        }
    }
}
