using System.Net.Http;
using System.Text.Json.Nodes;
using Android.App;

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>Small steps shared by the Course* tests: the server's stored data read with the app's course key, and the tabs.</summary>
    internal static class CourseKit
    {
        /// <summary>GET on the server replacement with the key the app holds now (an unlink gives the course a new key).</summary>
        public static JsonNode ServerGet(AppFixture app, string path)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, app.ServerUrl + "/api/" + path);
                request.Headers.TryAddWithoutValidation("Authorization", Course.APIKey);
                HttpResponseMessage response = client.SendAsync(request).Result;
                response.EnsureSuccessStatusCode();
                return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }

        public static System.Net.HttpStatusCode ServerStatus(AppFixture app, string path, string key)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Get, app.ServerUrl + "/api/" + path);
                request.Headers.TryAddWithoutValidation("Authorization", key);
                return client.SendAsync(request).Result.StatusCode;
            }
        }

        /// <summary>A date as a row of the course's session list shows it.</summary>
        public static string RowDate(System.DateTime date)
        {
            return date.ToString("dd.MM ddd");
        }

        /// <summary>The dates of the course tab's session rows, top to bottom.</summary>
        public static System.Collections.Generic.List<string> RowDates()
        {
            var dates = new System.Collections.Generic.List<string>();
            for (int i = 0; ; i++)
            {
                try
                {
                    dates.Add(((Android.Widget.TextView)Host.Find("trainingDate[" + i + "]")).Text);
                }
                catch (System.InvalidOperationException)
                {
                    return dates;
                }
            }
        }

        public static void OpenTab(string item)
        {
            Host.PressMenuItem(item);
            Host.Wait(100);
        }

        /// <summary>Closes what is open above MainActivity and returns to the home tab.</summary>
        public static void GoHome()
        {
            for (int i = 0; i < 5 && !(Host.CurrentActivity is MainActivity); i++)
            {
                Host.Back();
                Host.Wait(50);
            }
            Host.Pump();
            // The bar may still highlight home while another tab's page is shown.
            OpenTab("navigation_settings");
            OpenTab("navigation_home");
        }
    }
}
