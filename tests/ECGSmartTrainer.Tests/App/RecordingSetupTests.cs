/*
 * Drives the running app through its settings screens and checks what each choice leaves behind:
 * the text on screen, stored preferences, the server's course record and a saved session. Every
 * test opens a `Leaving` scope that lasts the whole test. All tests share one `AppFixture` through
 * the "App" collection, so xUnit runs them one after another against the same app and server.
 * `MontageIsChosenForTheRecorder` ends by putting back the recorder's first offered montage, which
 * leaves the montage as the next test expects to find it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Android.App;
using ECGSmartTrainer.Curves;
using MelraVex.Components.Converters.EdfClasses;
using MelraVex.DataMgr.FileClasses;
using Xunit;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>
    /// Setting up the recorder in the settings: pairing, montage, firmware version; and
    /// replaying a recording through the emulation of the extended settings.
    /// </summary>
    [Collection("App")]
    public class RecordingSetupTests
    {
        /// <summary>
        /// Fixture shared by every class in the "App" collection; it supplies PIN linking, the
        /// server URL and the API key.
        /// </summary>
        private readonly AppFixture app;

        public RecordingSetupTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>The chosen recorder is shown and kept, its montage is reset, and the server learns its model and serial.</summary>
        [Fact]
        public void PairedRecorderIsKeptAndReportedToTheServer()
        {
            using var leaving = new Leaving();
            app.LinkByPin();
            RecordingKit.Tab("navigation_settings");
            Host.Tap(AppFixture.AppString(Resource.String.selectedDevicePrefKey));
            AppFixture.WaitFor(() => Host.CurrentActivity is DeviceListActivity);
            // Keeps only the screen-dump rows that are TextViews with a colon, which are taken as
            // the paired recorders; exactly two are expected.
            var list = Host.Screen().Split('\n').Where(l => l.Contains("TextView \"") && l.Contains(":")).ToList();
            Assert.Equal(2, list.Count);
            Assert.Contains(list, l => l.Contains(RecordingKit.CR2));
            // The position inside the filtered list is used as the `paired_devices` index, so the
            // filter must keep exactly the device rows, in screen order.
            Host.Tap("paired_devices[" + list.FindIndex(l => l.Contains(RecordingKit.PS8EX)) + "]");
            AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity);

            string screen = Host.Screen();
            Assert.Contains("ECG recorder — PolySpectrum 8EX, SN 00067890", screen);
            Assert.Contains("Electrode montage — PS8EX, 12 leads", screen);
            // The default "" makes the check fail when no address was stored.
            Assert.Equal("00:80:25:00:00:02", Xamarin.Essentials.Preferences.Get(AppFixture.AppString(Resource.String.selectedDeviceAddressPrefKey), ""));

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", app.ApiKey);
                JsonNode course = null;
                // The server learns the recorder asynchronously, so the course is polled until the
                // serial appears; `course` is captured so the model can be checked after the wait.
                AppFixture.WaitFor(() =>
                {
                    course = JsonNode.Parse(client.GetStringAsync(app.ServerUrl + "/api/course-mobile").Result);
                    return (string)course["device_serial"] == "00067890";
                });
                Assert.Contains("8EX", (string)course["device_model"]);
            }
        }

        /// <summary>The montages offered follow the recorder; the chosen one is shown and reaches the recording (CR2 6 leads: six ECG curves).</summary>
        [Theory]
        [InlineData(RecordingKit.PS8EX, "PS8EX, 12 leads|PS8EX, 6 leads|PS8EX, 12 leads and breathing", "PS8EX, 6 leads", ECGMontages.PS8EX_6_Leads, 0)]
        [InlineData(RecordingKit.CR2, "CR2, 2 leads|CR2, 1 lead|CR2, waistcoat|CR2, 6 leads", "CR2, 6 leads", ECGMontages.CR2_6_Leads, 6)]
        public void MontageIsChosenForTheRecorder(string recorder, string offered, string chosen, ECGMontages montage, int ecgCurves)
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, recorder);
            RecordingKit.Tab("navigation_settings");
            Host.Tap(AppFixture.AppString(Resource.String.montagePrefKey));
            // Takes the TextView rows after the `#montageslist` marker and cuts out the quoted
            // text, e.g. `TextView "CR2, 6 leads"` gives `CR2, 6 leads`.
            var items = Host.Screen().Split('\n').SkipWhile(l => !l.Contains("#montageslist")).Skip(1).TakeWhile(l => l.Contains("TextView"))
                .Select(l => l.Substring(l.IndexOf('"') + 1).TrimEnd('"')).ToList();
            Assert.Equal(offered.Split('|'), items);
            Host.Tap("montageslist[" + items.IndexOf(chosen) + "]");
            Assert.Contains("Electrode montage — " + chosen, Host.Screen());
            // The preference holds the montage enum as an int; the default -1 means nothing was
            // stored.
            Assert.Equal((int)montage, Xamarin.Essentials.Preferences.Get(AppFixture.AppString(Resource.String.montagePrefKey), -1));

            // The PS8EX case passes 0 curves, so only the CR2 case records.
            if (ecgCurves > 0)
            {
                using (new RecorderInput(RecorderInput.Ecg(75)))
                {
                    RecordingKit.StartPreparing();
                    Host.PressMenuItem("0");
                    // `?.` covers the time before the viewer has any curves, when `GetCurves()` is
                    // still null.
                    RecordingKit.Until(() => ((CurveViewer)Host.Find("curveViewer")).GetCurves()?.GetCount() >= ecgCurves);
                    Assert.Equal(ecgCurves, ((CurveViewer)Host.Find("curveViewer")).GetCurves().GetCount());
                    Host.Back();
                    AppFixture.WaitFor(() => Host.CurrentActivity is MainActivity);
                }
            }
            // Restores the first montage offered for the recorder, so later tests in the
            // collection start from it.
            RecordingKit.SelectMontage(recorder == RecordingKit.CR2 ? "CR2, 2 leads" : "PS8EX, 12 leads");
        }

        /// <summary>The extended settings read the firmware version from the recorder.</summary>
        [Fact]
        public void FirmwareVersionIsReadFromTheRecorder()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            RecordingKit.OpenExtendedSettings();
            Assert.Contains("Recorder firmware version — unknown", Host.Screen());
            Host.Tap(AppFixture.AppString(Resource.String.pref_key_ecgdevice_fw_version));
            // The version is read from the recorder asynchronously, so the screen is polled until
            // it shows up.
            AppFixture.WaitFor(() => Host.Screen().Contains("Recorder firmware version — 2.3"));
        }

        /// <summary>
        /// A recording replayed through the emulation runs as a session: the heart rate of
        /// the file (60/min, not the recorder's) is shown and the session is saved as an emulation.
        /// The file's chest channel (20 breaths a minute) gives the session its breathing rate.
        /// </summary>
        [Fact]
        public void RecordingIsReplayedAsASession()
        {
            using var leaving = new Leaving();
            RecordingKit.SelectRecorder(app, RecordingKit.CR2);
            HardShell recorder = new HardShell("00:80:25:00:00:01", false);
            EDFObject edf = new EDFObject(recorder);
            // Beats every 1.0 s from 0.5 s to 40 s at 250 Hz, which is 60 beats a minute. `Make`
            // scales its output by 0.001, and the `* 1000` undoes that.
            float[] ecg = Library.SyntheticEcg.Make(Library.SyntheticEcg.Regular(0.5, 1.0, 40), 250, 40).Select(v => v * 1000).ToArray();
            // Five channels: the ECG, the ECG at 0.8 of its size, two all-zero channels and one
            // constant at 1.
            edf.Device_onDataParsed(new[] { ecg, ecg.Select(v => 0.8f * v).ToArray(), new float[ecg.Length], new float[ecg.Length], Enumerable.Repeat(1f, ecg.Length).ToArray() });
            string file = edf.Save(17, 0, DateTime.Now.AddDays(-1), false, false);
            EDFFile withChest = EDFFile.Load(file);
            // Adds a "Resp" channel as long as the ECG. Its sine has a period of 750 samples,
            // which is 3 s at 250 Hz and so 20 breaths a minute.
            withChest.Signals.Add(new EDFSignal { Label = "Resp", SamplesPerRecord = 250, Samples = ecg.Select((v, i) => (float)(1000 * Math.Sin(2 * Math.PI * i / 750.0))).ToList() });
            withChest.Save(file);
            // The `finally` removes the generated file even when an assert fails.
            try
            {
                RecordingKit.OpenExtendedSettings();
                Host.Tap(AppFixture.AppString(Resource.String.pref_key_run_emulation));
                AppFixture.WaitFor(() => Host.CurrentActivity is EmulationActivity);
                var files = Host.Screen().Split('\n').SkipWhile(l => !l.Contains("#emulationFilesList")).Skip(1).TakeWhile(l => l.Contains("TextView")).ToList();
                // The index among the emulation list's TextView rows picks the generated file by
                // its name.
                Host.Tap("emulationFilesList[" + files.FindIndex(l => l.Contains(Path.GetFileName(file))) + "]");
                AppFixture.WaitFor(() => Host.CurrentActivity is TrainingActivity);
                // 60 comes from the file's 1.0 s beat spacing, not from the selected recorder.
                RecordingKit.Until(() => RecordingKit.Text("textViewHR") == "60", 20000);
                // Lets the session run 15 s before it is stopped, so it has data to save.
                Host.Wait(15000);
                RecordingKit.StopAndFinish();

                Training session = RecordingKit.LastSession();
                Assert.Contains("emulation_", Path.GetFileName(session.Filename));
                // The replayed file is 40 s long, which bounds the saved session's last sample
                // time at 40 s.
                Assert.InRange(new EDFObject(session.Filename).LastSampleTime, 2.5, 40);
                var breathRates = JsonNode.Parse(session.Breath)["brValues"].AsArray().Select(r => (double)r).ToList();
                Assert.NotEmpty(breathRates);
                // Every breath rate must lie within 2 of the file's 20 a minute.
                Assert.All(breathRates, r => Assert.InRange(r, 18, 22));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
