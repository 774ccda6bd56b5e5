using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Android.App;
using Android.Widget;
using ECGSmartTrainer.Curves;
using MelraVex.DataMgr.FileClasses;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>
    /// Preparing and recording sessions with the CR2 recorder stand-in streaming a plain ECG.
    /// </summary>
    [Collection("App")]
    public class RecordingSessionTests
    {
        private readonly AppFixture app;

        public RecordingSessionTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The preparation screen shows the recorder's battery and contact, and allows the start only when both are good.</summary>
        [Theory]
        [InlineData("80", "5", true, "All electrodes are in good contact")]
        [InlineData("20", "5", false, "The recorder battery is low. Charge it before the session.")]
        [InlineData("80", "90", false, null)]
        public void PreparationChecksBatteryAndElectrodeContact(string battery, string kOhm, bool startAllowed, string status)
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(75), battery: battery, impedance: kOhm))
            {
                RecordingKit.StartPreparing();
                RecordingKit.Until(() => RecordingKit.Text("prepECGBatteryValue") == battery + "%");
                RecordingKit.Until(() => ((Button)Host.Find("btStartTraining")).Enabled == startAllowed);
                Host.Wait(600);
                Assert.Equal(startAllowed, ((Button)Host.Find("btStartTraining")).Enabled);
                if (status != null)
                    Assert.Equal(status, RecordingKit.Text("textViewPrepStatus"));
                Host.Back();
                AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity && !Host.Notifications.ContainsKey("31716"));
            }
        }

        /// <summary>The ECG page switches the recorder to ECG and shows its signal; the contact page switches it back.</summary>
        [Fact]
        public void PreparationPagesSwitchBetweenEcgAndContact()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(75)))
            {
                RecordingKit.StartPreparing();
                Host.PressMenuItem("0");
                // The R waves of the input (1.2 mV on CH1) stand out of the filtered trace.
                RecordingKit.Until(() => RecordingKit.ShownEcg().Max() > 0.8);
                Assert.InRange(RecordingKit.ShownEcg().Max(), 0.8, 1.6);
                var ecgView = (CurveViewer)Host.Find("curveViewer");
                // The view draws that trace, and each curve keeps to its own row.
                Host.Wait(3000);
                string picture = Path.Combine(app.DataDir, "preview.png");
                Host.RenderToPng(ecgView, picture);
                using (var drawn = SkiaSharp.SKBitmap.Decode(picture))
                {
                    int traceRows = Enumerable.Range(0, drawn.Height).Count(y => Enumerable.Range(0, drawn.Width).Any(x => drawn.GetPixel(x, y).Red < 100));
                    Assert.InRange(traceRows, 10, drawn.Height / 2);

                    // The sweep keeps the signal's time: at 5 mm/s and 125 px/cm the R peaks of
                    // the 75 bpm input stand 0.8 s * 62.5 px/s = 50 px apart.
                    Assert.Equal(5f, ecgView.XScale);
                    int[] top = Enumerable.Range(0, drawn.Width).Select(x => Enumerable.Range(0, drawn.Height / 2).FirstOrDefault(y => drawn.GetPixel(x, y).Red < 100, -1)).ToArray();
                    int isoline = top.Where(y => y >= 0).GroupBy(y => y).OrderByDescending(g => g.Count()).First().Key;
                    int[] peaks = Enumerable.Range(1, top.Length - 2)
                        .Where(x => top[x] >= 0 && top[x] < isoline - 15 && !(top[x - 1] >= 0 && top[x - 1] < isoline - 15)).ToArray();
                    Assert.True(peaks.Length >= 3, string.Join(",", peaks));
                    Assert.All(peaks.Zip(peaks.Skip(1), (a, b) => b - a), d => Assert.InRange(d, 48, 52));
                }

                // Back on the contact page the recorder sends no more ECG.
                Host.PressMenuItem("1");
                Host.Wait(500);
                float[] shown = RecordingKit.ShownEcg(ecgView);
                Host.Wait(1000);
                Assert.Equal(shown, RecordingKit.ShownEcg(ecgView));
                Assert.Contains("#impedanceView", Host.Screen());

                Host.Back();
                AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity && !Host.Notifications.ContainsKey("31716"));
            }
        }

        /// <summary>A session shows the heart rate of the recorder's ECG, the live ECG page and the recording notification.</summary>
        [Fact]
        public void SessionShowsLiveHeartRateEcgAndNotification()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(75)))
            {
                RecordingKit.StartPreparing();
                RecordingKit.StartRecording();
                RecordingKit.Until(() => RecordingKit.Text("textViewHR") == "75", 15000);
                AppFixture.WaitFor(() => Host.Notifications.TryGetValue("31716", out string n) && n.Contains("Heart rate: 75"));

                Host.PressMenuItem("0");
                RecordingKit.Until(() => RecordingKit.ShownEcg().Max() > 0.8);
                Assert.InRange(RecordingKit.ShownEcg().Max(), 0.8, 1.6);
                Host.PressMenuItem("1");

                RecordingKit.StopAndFinish();
                Assert.False(Host.Notifications.ContainsKey("31716"));
            }
        }

        /// <summary>
        /// Stopping ends the session: the finish screen, the session completed with its
        /// heart rate, comment and Borg value, its EDF file holding the recorder's ECG, and the
        /// session and file on the server.
        /// </summary>
        [Fact]
        public void StoppedSessionIsSavedAndUploaded()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(75)))
            {
                RecordingKit.StartPreparing();
                RecordingKit.StartRecording();
                RecordingKit.Until(() => RecordingKit.Text("textViewHR") == "75", 15000);
                Host.Wait(3000);
                RecordingKit.StopAndFinish("felt fine", borg: "textView14");
            }

            Training session = RecordingKit.LastSession();
            Assert.Equal(TrainingStatus.Completed, session.Status);
            Assert.Equal(13, session.BorgScale);
            Assert.Equal("felt fine", session.Comment);
            Assert.NotNull(session.DateEnd);
            EDFObject edf = new EDFObject(session.Filename);
            Assert.InRange(edf.LastSampleTime, 4, 60);
            float[] ch1 = edf.GetRawData()[0];
            // One beat each 0.8 s: count the R waves of the recorded CH1.
            int beats = Enumerable.Range(1, ch1.Length - 2).Count(i => ch1[i] > 0.6 && ch1[i] >= ch1[i - 1] && ch1[i] > ch1[i + 1]);
            Assert.InRange(beats, (int)(edf.LastSampleTime / 0.8) - 1, (int)(edf.LastSampleTime / 0.8) + 1);

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", Course.APIKey);
                JsonNode stored = null;
                AppFixture.WaitFor(() =>
                {
                    var id = Repository.GetTrainings().First(t => t.Id == session.Id).TrainingId;
                    if (id == 0)
                        return false;
                    stored = JsonNode.Parse(client.GetStringAsync(app.ServerUrl + "/api/trainings-mobile/" + id).Result);
                    return (int?)stored["status"] == (int)TrainingStatus.Completed && !string.IsNullOrEmpty((string)stored["ecg_record"] ?? (string)stored["filename"]);
                }, 20000);
                Assert.Equal(13, (int)stored["borg_scale"]);
            }
        }

        /// <summary>The event button, a held event button's comment, blood pressure and SpO2 are written into the session's recording.</summary>
        [Fact]
        public void InSessionEventsAndReadingsAreRecorded()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(75)))
            {
                RecordingKit.StartPreparing();
                RecordingKit.StartRecording();
                RecordingKit.Until(() => RecordingKit.Text("textViewHR") == "75", 15000);
                Host.Tap("eventBtn");
                Host.Hold("eventBtn");
                Host.Type("txtMessage", "short of breath");
                Host.Tap("btnOk");
                Host.Tap("txtData");
                Host.Tap("txtBP");
                Host.Type("txtSystolicBP", "135");
                Host.Type("txtDiastolicBP", "85");
                Host.Tap("btnOk");
                Host.Tap("txtData");
                Host.Tap("txtSpO2");
                Host.Type("txtSpO2", "96.5");
                Host.Tap("btnOk");
                Host.Wait(500);
                RecordingKit.StopAndFinish();
            }

            var notes = EDFFile.Load(RecordingKit.LastSession().Filename).Annotations.Select(a => a.Text).ToList();
            Assert.Contains("UserEvent", notes);
            Assert.Contains("EVT eventText short of breath", notes);
            Assert.Contains("EVT eventBP 135/85", notes);
            Assert.Contains("EVT eventSpO2 96.5", notes);
        }

        /// <summary>
        /// A 6-minute walk test asks for blood pressure and SpO2 first, offers the walk
        /// after the rest, and after the walk asks for the readings, the distance and the Borg
        /// value; all are kept with the session and the walk is marked in its recording.
        /// </summary>
        [Fact]
        public void SixMinuteWalkTakesReadingsAroundTheWalk()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(75)))
            {
                RecordingKit.StartWalking();
                Host.Wait(2000);
                Host.Tap("buttonStopTraining");
                Host.PressDialogButton("positive");
                AppFixture.WaitFor(() => Host.CurrentActivity is BPSpO2DistanceActivity);
                RecordingKit.AnswerReadings("140", "85", "96.5", "420");
                AppFixture.WaitFor(() => Host.CurrentActivity is BorgScaleActivity);
                Host.Tap("textView16");
                Host.Tap("btnOK");
                RecordingKit.Leave();
            }

            Training session = RecordingKit.LastSession();
            Assert.Equal((int)TrainingTypes.Walk6minTraining, session.TrainingType);
            Assert.Equal("125/80", session.BloodPressureBefore);
            Assert.Equal(98, session.SaturationBefore);
            Assert.Equal("140/85", session.BloodPressureAfter);
            Assert.Equal(96.5, session.SaturationAfter);
            Assert.Equal(420, session.Distance);
            Assert.Equal(15, session.BorgScale);
            var notes = EDFFile.Load(session.Filename).Annotations.Select(a => a.Text).ToList();
            Assert.Contains(notes, n => n.StartsWith("EVT eventStartWalking"));
            Assert.Contains(notes, n => n.StartsWith("EVT eventStopWalking"));
        }

        /// <summary>The sound button turns the spoken prompts on and off.</summary>
        [Fact]
        public void SoundButtonTogglesThePrompts()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(75)))
            {
                RecordingKit.StartPreparing();
                RecordingKit.StartRecording();
                RecordingKit.Until(() => RecordingKit.Text("textViewHR") == "75", 15000);
                bool before = Course.IsSoundEnabled();
                Host.Tap("soundsBtn");
                Assert.Equal(!before, Course.IsSoundEnabled());
                Host.Tap("soundsBtn");
                Assert.Equal(before, Course.IsSoundEnabled());
                RecordingKit.StopAndFinish();
            }
        }

        /// <summary>The ECG view's zoom buttons change the scales shown and kept, and the filter switches change the trace.</summary>
        [Fact]
        public void EcgViewZoomAndFiltersApply()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(75)))
            {
                RecordingKit.StartPreparing();
                Host.PressMenuItem("0");
                RecordingKit.Until(() => RecordingKit.ShownEcg().Max() > 0.8);
                var view = (CurveViewer)Host.Find("curveViewer");
                string x = RecordingKit.Text("scaleInfoX"), y = RecordingKit.Text("scaleInfoY");
                float xScale = view.XScale, yScale = view.YScale;
                Host.Tap("scaleXup");
                Host.Tap("scaleYup");
                Assert.NotEqual(x, RecordingKit.Text("scaleInfoX"));
                Assert.NotEqual(y, RecordingKit.Text("scaleInfoY"));
                Assert.NotEqual(xScale, view.XScale);
                Assert.NotEqual(yScale, view.YScale);
                string zoomed = RecordingKit.Text("scaleInfoX") + " " + RecordingKit.Text("scaleInfoY");

                // The 35 Hz low-pass off lets the input's noise through: the trace gets rougher.
                float Roughness(float[] s) => Enumerable.Range(1, s.Length - 1).Select(i => Math.Abs(s[i] - s[i - 1])).Sum() / s.Length;
                float filtered = Roughness(RecordingKit.ShownEcg());
                Host.Tap("lf35HzFilterToggleButton");
                Host.Wait(3000);
                float[] shown = RecordingKit.ShownEcg();
                Assert.True(Roughness(shown.Skip(shown.Length - 500).ToArray()) > filtered);
                Host.Tap("lf35HzFilterToggleButton");

                Host.Back();
                AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity);
                RecordingKit.StartPreparing();
                Host.PressMenuItem("0");
                RecordingKit.Until(() => RecordingKit.Text("scaleInfoX") + " " + RecordingKit.Text("scaleInfoY") == zoomed);
                Host.Tap("scaleXdown");
                Host.Tap("scaleYdown");
            }
        }
    
        /// <summary>The session header warns of a heart rate under or over the course's range (90-130) and of an electrode that came off.</summary>
        [Theory]
        [InlineData(75, "", "increaseRateHeader")]
        [InlineData(150, "", "decreaseRateHeader")]
        [InlineData(75, "R", "breaksHeader")]
        public void SessionHeaderWarns(int heartRate, string electrodesOff, string header)
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(heartRate), electrodesOff: electrodesOff))
            {
                RecordingKit.StartPreparing();
                RecordingKit.StartRecording();
                string[] headers = { "defaultHeader", "breaksHeader", "increaseRateHeader", "decreaseRateHeader", "redStopHeader", "breaksDevice" };
                RecordingKit.Until(() => Host.Screen().Contains("#" + header + "\n"), 20000);
                string screen = Host.Screen();
                Assert.Equal(new[] { header }, headers.Where(h => screen.Contains("#" + h + "\n")));
                RecordingKit.StopAndFinish();
            }
        }

        /// <summary>When the phone's storage runs short during a session, the session stops and is finished as usual.</summary>
        [Fact]
        public void SessionStopsWhenStorageRunsShort()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(75)))
            {
                RecordingKit.StartPreparing();
                RecordingKit.StartRecording();
                RecordingKit.Until(() => RecordingKit.Text("textViewHR") == "75", 15000);
                try
                {
                    Host.FreeStorageBytes = 1000000;
                    AppFixture.WaitFor(() => !(Host.CurrentActivity is TrainingActivity), 15000);
                }
                finally
                {
                    Host.FreeStorageBytes = null;
                }
                Assert.False(Host.Notifications.ContainsKey("31716"));
                Assert.Equal(TrainingStatus.Completed, RecordingKit.LastSession().Status);
            }
        }

        /// <summary>When the session's planned time is up, the service's notification says so.</summary>
        [Fact]
        public void ReachedTimeLimitIsNotified()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            Training today = HomeKit.PlannedToday();
            CourseSyncTests.ServerChange(app, today.TrainingId, new JsonObject { ["duration"] = 1 });
            RecordingKit.Tab("navigation_course");
            Host.Tap("swipeRefresh");
            AppFixture.WaitFor(() => Repository.GetTrainings().Single(t => t.Id == today.Id).Duration == 1);
            using (new RecorderInput(RecorderInput.Ecg(75)))
            {
                RecordingKit.StartPreparing();
                RecordingKit.StartRecording();
                AppFixture.WaitFor(() => Host.Notifications.Keys.Any(k => k.Contains("time_limit_reached")), 90000);
                RecordingKit.StopAndFinish();
            }
        }

        /// <summary>Six minutes into the walk, the service's notification says to stop walking, and the readings after the walk are asked.</summary>
        [Fact]
        public void WalkEndsAfterSixMinutesWithANotification()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            using (new RecorderInput(RecorderInput.Ecg(75)))
            {
                RecordingKit.StartWalking();
                AppFixture.WaitFor(() => Host.Notifications.Values.Any(n => n.Contains("Stop walking")), 400000);
                AppFixture.WaitFor(() => Host.CurrentActivity is BPSpO2DistanceActivity);
                Assert.DoesNotContain("#DistanceLayout [gone]", Host.Screen());
                RecordingKit.Leave();
            }
        }

        /// <summary>With location sharing on, the fixes of the phone's GPS make the session's route and distance, which reach the server with its efficiency.</summary>
        [Fact]
        public void SessionTracksTheRoute()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            RecordingKit.Tab("navigation_settings");
            if (Host.Screen().Contains("key=send_location \"Share location during sessions [unchecked]"))
                Host.Tap("send_location");
            try
            {
                using (new RecorderInput(RecorderInput.Ecg(75)))
                {
                    RecordingKit.StartPreparing();
                    RecordingKit.StartRecording();
                    RecordingKit.Until(() => RecordingKit.Text("textViewHR") == "75", 15000);
                    for (int i = 0; i < 3; i++)
                    {
                        // About 11 m north each time, walking pace.
                        var fix = new Android.Locations.Location("gps") { Latitude = 55.75 + 0.0001 * i, Longitude = 37.6, Altitude = 150, Accuracy = 5, Speed = 1.2f };
                        Host.DeliverLocation(fix);
                        Host.Wait(1200);
                    }
                    // A fix too inaccurate to keep.
                    Host.DeliverLocation(new Android.Locations.Location("gps") { Latitude = 55.76, Longitude = 37.6, Altitude = 150, Accuracy = 80, Speed = 1.2f });
                    // The autosave (every 30 s) keeps the distance and efficiency, which then stay unchanged up to the stop.
                    AppFixture.WaitFor(() => Repository.GetTrainings().Any(t => t.Status == TrainingStatus.Active && t.GeoDistance != null), 40000);
                    RecordingKit.StopAndFinish();
                }
                Training session = RecordingKit.LastSession();
                Assert.InRange(session.GeoDistance ?? 0, 21, 23);
                JsonNode stored = null;
                AppFixture.WaitFor(() => Repository.GetTraining(session.Id).TrainingId != 0
                    && (stored = CourseKit.ServerGet(app, "trainings-mobile/" + Repository.GetTraining(session.Id).TrainingId))["geo_distance"] != null, 20000);
                Assert.Equal(session.GeoDistance, (int?)stored["geo_distance"]);
                Assert.NotNull(session.TrainingEfficiency);
                Assert.Equal(session.TrainingEfficiency, (double?)stored["efficiency"]);
            }
            finally
            {
                RecordingKit.Tab("navigation_settings");
                if (Host.Screen().Contains("key=send_location \"Share location during sessions [checked]"))
                    Host.Tap("send_location");
            }
        }
    
        /// <summary>A running session is saved every 30 s to an autosave recording, which is dropped once the session is saved.</summary>
        [Fact]
        public void RunningSessionIsAutosaved()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            string folder = Path.Combine(Host.AppContext.FilesDir.AbsolutePath, "autosave");
            using (new RecorderInput(RecorderInput.Ecg(75)))
            {
                RecordingKit.StartPreparing();
                RecordingKit.StartRecording();
                AppFixture.WaitFor(() => Directory.Exists(folder) && Directory.GetFiles(folder, "*.edf").Length > 0, 40000);
                Host.Wait(500);
                string autosave = Directory.GetFiles(folder, "*.edf").Single();
                Assert.InRange(new EDFObject(autosave).LastSampleTime, 25, 35);
                Assert.NotNull(RecordingKit.LastSession().Rhytmogram);
                RecordingKit.StopAndFinish();
                Assert.False(File.Exists(autosave));
            }
        }

        /// <summary>The recorder's accelerometer of a walk (two steps a second) gives the session its step count.</summary>
        [Fact]
        public void WalkingStepsAreCounted()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            double[][] rows = RecorderInput.Ecg(75).Select((r, i) =>
            {
                double t = i / 250.0;
                return new[] { r[0], r[1], 0.05 * Math.Sin(2 * Math.PI * 1.0 * t), 0.1 * Math.Sin(2 * Math.PI * 2.0 * t + 1), 1 + 0.35 * Math.Sin(2 * Math.PI * 2.0 * t) };
            }).ToArray();
            using (new RecorderInput(rows))
            {
                RecordingKit.StartPreparing();
                RecordingKit.StartRecording();
                RecordingKit.Until(() => RecordingKit.Text("textViewHR") == "75", 15000);
                Host.Wait(15000);
                RecordingKit.StopAndFinish();
            }
            Training session = RecordingKit.LastSession();
            Assert.InRange(session.StepCount ?? 0, 15, 40);
            var rates = JsonNode.Parse(session.StepRates)["rateValues"].AsArray().Select(r => (double)r).ToList();
            Assert.NotEmpty(rates);
            Assert.All(rates, r => Assert.InRange(r, 110, 130));
        }

        /// <summary>Lying down after standing is marked as a pose change in the session's EDF file.</summary>
        [Fact]
        public void LyingDownIsMarkedAsAPoseChange()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            // 10 s upright (gravity on Z), then 10 s lying (gravity on X).
            double[][] rows = RecorderInput.Ecg(75, 20).Select((r, i) => i < 2500 ? r : new[] { r[0], r[1], 1, 0, 0 }).ToArray();
            using (new RecorderInput(rows))
            {
                RecordingKit.StartPreparing();
                RecordingKit.StartRecording();
                RecordingKit.Until(() => RecordingKit.Text("textViewHR") == "75", 15000);
                Host.Wait(20000);
                RecordingKit.StopAndFinish();
            }
            var notes = EDFFile.Load(RecordingKit.LastSession().Filename).Annotations.Select(a => a.Text).ToList();
            Assert.Contains("POSE Horizontal", notes);
        }
    }
}
