using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Threading;
using Android.App;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ECGSmartTrainer.Tests.App
{
    /// <summary>
    /// One app for the whole run, as on a phone: a fresh data folder, the course server
    /// replacement on a free loopback port (its seed is stubs/Server/course.json with the first
    /// planned session moved to today), the recorder stand-ins, and MainActivity launched.
    /// A QR code names its server by host alone, always over https, so the replacement also
    /// answers on https://localhost, with a certificate made here and trusted for the run.
    /// </summary>
    public class AppFixture : IDisposable
    {
        private readonly string trustedCertificate;

        public string DataDir { get; }
        public string ServerUrl { get; }
        public string Pin { get; }
        public string ApiKey { get; }

        public AppFixture()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "ecg-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Host.DataDir = DataDir;

            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "course.json"))).AsObject();
            Pin = (string)seed["pin"];
            ApiKey = (string)seed["api_key"];
            var trainings = seed["trainings"].AsArray();
            var first = DateTime.Parse((string)trainings[0]["date_plan"]);
            foreach (var training in trainings)
                training["date_plan"] = (DateTime.Today + (DateTime.Parse((string)training["date_plan"]) - first)).ToString("yyyy-MM-ddTHH:mm:ss");
            string seedPath = Path.Combine(DataDir, "seed.json");
            File.WriteAllText(seedPath, seed.ToJsonString());

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            ServerUrl = "http://127.0.0.1:" + port;

            using (RSA key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                request.CertificateExtensions.Add(names.Build());
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
                {
                    File.WriteAllBytes(Path.Combine(DataDir, "localhost.pfx"), certificate.Export(X509ContentType.Pfx, "localhost"));
                    // test.runsettings names the folder of trusted certificates.
                    string trusted = Environment.GetEnvironmentVariable("SSL_CERT_DIR");
                    if (trusted != null)
                    {
                        Directory.CreateDirectory(trusted);
                        trustedCertificate = Path.Combine(trusted, Path.GetFileName(DataDir) + ".pem");
                        File.WriteAllText(trustedCertificate, certificate.ExportCertificatePem());
                    }
                }
            }

            var server = new Thread(() => CourseServer.Program.Main(new[] { seedPath, "--urls", ServerUrl + ";https://localhost:443",
                "--Kestrel:Certificates:Default:Path", Path.Combine(DataDir, "localhost.pfx"), "--Kestrel:Certificates:Default:Password", "localhost",
                "--uploads", Path.Combine(DataDir, "uploads") }));
            server.IsBackground = true;
            server.Start();
            using (var client = new HttpClient())
            {
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        client.GetAsync(ServerUrl + "/api/").Wait();
                        break;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(100);
                    }
                }
            }

            Xamarin.Essentials.Preferences.Set(AppString(Resource.String.pref_serveraddress), ServerUrl);
            RecorderStandIn.Recorder.RegisterWithHost();
            Host.Launch(typeof(MainActivity).Assembly);
            Host.Wait(200);
        }

        public void Dispose()
        {
            if (trustedCertificate != null)
                File.Delete(trustedCertificate);
        }

        public static string AppString(int id)
        {
            return Host.AppContext.Resources.GetString(id);
        }

        /// <summary>Links the course by its PIN from the settings tab, unless it is linked.</summary>
        public void LinkByPin()
        {
            if (Repository.GetCourseSettings() != null)
                return;
            Host.PressMenuItem("navigation_settings");
            Host.Wait(100);
            Host.Tap("course");
            Host.Wait(100);
            Host.Type("ePasswordText", Pin);
            Host.Tap("eOKButton");
            // The link ends by showing the course and enabling the home tab.
            WaitFor(() => Repository.GetCourseSettings() != null && Host.Screen().Contains("Course — " + Repository.GetCourseSettings().Id)
                && !Host.Screen().Contains("navigation_home \"Home\" [disabled]"));
            Host.PressMenuItem("navigation_home");
            Host.Wait(100);
        }

        /// <summary>Pumps the UI until the condition holds, or fails after the timeout.</summary>
        public static void WaitFor(Func<bool> condition, int millis = 10000)
        {
            for (int waited = 0; !condition(); waited += 50)
            {
                if (waited > millis)
                    throw new TimeoutException("still waiting; the screen is:\n" + Host.Screen());
                Host.Wait(50);
            }
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
