using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Android.App;
using ECGSmartTrainer.Tests.Library;
using MelraVex.Components.Converters.EdfClasses;
using MelraVex.DataMgr.FileClasses;
using Xamarin.Essentials;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>Small steps shared by the Home* tests.</summary>
    internal static class HomeKit
    {
        /// <summary>Closes what is open above MainActivity and returns to the home tab.</summary>
        public static void GoHome()
        {
            for (int i = 0; i < 5 && !(Host.CurrentActivity is MainActivity); i++)
            {
                Host.Back();
                Host.Wait(100);
            }
            Host.PressMenuItem("navigation_home");
            Host.Wait(100);
        }

        /// <summary>The screen's lines, trimmed.</summary>
        public static string[] ScreenLines()
        {
            return Host.Screen().Split('\n').Select(l => l.Trim()).ToArray();
        }

        /// <summary>Until the changes the app has queued are on the server (clearing the course would ask about them first).</summary>
        public static void WaitForUploads()
        {
            AppFixture.WaitFor(() => Repository.GetChangesetIds().Count == 0);
        }

        public static void OpenSettings()
        {
            Host.PressMenuItem("navigation_settings");
            AppFixture.WaitFor(() => Host.Screen().Contains("key=enable_ext_settings"));
        }

        /// <summary>
        /// Today's planned session. When an earlier test has recorded the one the seed plans for today, the
        /// server is given a new one for today and the course tab's sync brings it to the phone.
        /// </summary>
        public static Training PlannedToday()
        {
            Training today = Course.SessionPlannedForToday();
            if (today != null)
                return today;
            ServerPost("changesets-mobile", new JsonObject
            {
                ["class_type"] = "Training",
                ["object_id"] = 0,
                ["object_guid"] = Guid.NewGuid().ToString("N").Substring(0, 8),
                ["changes"] = new JsonObject
                {
                    ["course_id"] = Repository.GetCourseSettings().Id,
                    ["date_plan"] = DateTime.Today.ToString("yyyy-MM-ddTHH:mm:ss"),
                    ["status"] = (int)TrainingStatus.Planned,
                    ["description"] = "Walking, moderate pace",
                    ["duration"] = 30,
                    ["heart_rate_max"] = 130,
                    ["heart_rate_min"] = 90,
                    ["training_type"] = 0
                }
            });
            Host.PressMenuItem("navigation_course");
            AppFixture.WaitFor(() => Course.SessionPlannedForToday() != null);
            GoHome();
            return Course.SessionPlannedForToday();
        }

        public static int ActiveTrainingId
        {
            get { return Preferences.Get(AppFixture.AppString(Resource.String.active_training_id_key), -1); }
        }

        public static JsonNode ServerGet(string path)
        {
            return Send(HttpMethod.Get, path, null);
        }

        public static JsonNode ServerPost(string path, JsonNode body)
        {
            return Send(HttpMethod.Post, path, body);
        }

        private static JsonNode Send(HttpMethod method, string path, JsonNode body)
        {
            using (var client = new HttpClient())
            {
                string server = Preferences.Get(AppFixture.AppString(Resource.String.pref_serveraddress), "");
                var request = new HttpRequestMessage(method, server + "/api/" + path);
                request.Headers.TryAddWithoutValidation("Authorization", Course.APIKey);
                if (body != null)
                    request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
                HttpResponseMessage response = client.SendAsync(request).Result;
                response.EnsureSuccessStatusCode();
                return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>After a test that cleared the course: the fixture's server address again, and the course linked by PIN.</summary>
        public static void Relink(AppFixture app)
        {
            Preferences.Set(AppFixture.AppString(Resource.String.pref_serveraddress), app.ServerUrl);
            GoHome();
            app.LinkByPin();
            GoHome();
        }

        /// <summary>An EDF record of lead II in mV at 250 Hz, written with the EDF writer the app uses.</summary>
        public static void WriteRecord(string path, int seconds)
        {
            const int fs = 250;
            float[] volts = SyntheticEcg.Make(SyntheticEcg.Regular(0.5, 0.8, seconds), fs, seconds);
            var signal = new EDFSignal { Label = "ECG II", PhysicalDimension = "mV", PhysicalMinimum = -20, PhysicalMaximum = 20, SamplesPerRecord = fs };
            signal.Samples.AddRange(volts.Select(v => v * 1000));
            var file = new EDFFile { RecordDuration = 1 };
            file.Signals.Add(signal);
            file.Save(path);
        }
    }
}
