/*
 * Sends the app's HTTP requests to the API server whose address is read from preferences with
 * /api/ appended, and for most calls attaches the stored course API key as the Authorization
 * header. All request methods except the S3 upload combine that base with a relative resource; the
 * S3 upload targets a full URL given by the caller. Error handling differs per method. GET and the
 * flat-buffer upload catch everything and return null, while POST, PUT, PATCH and the training
 * uploads let exceptions reach the caller. The key-based uploads return null without sending when
 * no key is stored.
 */
using System;
using Android.Util;
using Android.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;
using System.IO;

using Xamarin.Android.Net;
using System.Net;
using Xamarin.Essentials;
using Uri = System.Uri;


namespace ECGSmartTrainer
{
    public class WebHelper
    {
        private const string TAG = "WebHelper";
        private const string AppAPIversion = "v5";
        private const string ConnectivityService = "connectivity";

        private static SocketsHttpHandler _socketsHttpHandler;
        /// <summary>
        /// Created lazily on first use and kept for the process. A PooledConnectionLifetime of five
        /// minutes replaces pooled connections periodically, so DNS changes are picked up. Only the
        /// flat-buffer upload uses this handler.
        /// </summary>
        private static SocketsHttpHandler SocketsHttpHandler {
            get {
                if (_socketsHttpHandler == null) {
                    // Instantiate once and reuse for performance
                    // https://learn.microsoft.com/en-app/dotnet/api/system.net.http.httpclient#system-net-http-httpclient-remarks
                    _socketsHttpHandler = new SocketsHttpHandler() {
                        PooledConnectionLifetime = TimeSpan.FromMinutes(5)
                    };
                }
                return _socketsHttpHandler;
            }
        }

        private static string CourseApiKey
        {
            get {
                // Returns an empty string when no key has been stored, which the upload methods
                // treat as a reason not to send.
                var apiKey = Preferences.Get(Android.App.Application.Context.GetString(Resource.String.pref_apikey_course), "");
                return apiKey;
            }
        }

        private static Uri getServerUri()
        {
            // If reading the preference throws, the address stays empty before /api/ is appended.
            var serverAddress = string.Empty;

            try {
                serverAddress = Preferences.Get(Android.App.Application.Context.GetString(Resource.String.pref_serveraddress),
                                                          Android.App.Application.Context.GetString(Resource.String.prod_server_address));
            } catch (System.Exception ex) {
                Android.Util.Log.Error(TAG, ex.Message);
            }

            // The trailing slash matters. new Uri(base, resource) then appends a relative
            // resource, so address A and resource courses/1 give A/api/courses/1, while a resource
            // starting with / would replace the /api/ path.
            Uri serverUri = new Uri(serverAddress + "/api/");

            return serverUri;
        }

        public static async System.Threading.Tasks.Task<HttpResponseMessage> MakePostRequest(string resource, string contentString,
            bool sendAuth = false, int timeout = 5000, string overrideAPIKey = null)
        {
            // Defaults to no Authorization header and a 5000 ms timeout.
            return await MakePostRequest(resource, contentString, sendAuth, CancellationToken.None, timeout, overrideAPIKey);
        }

        public static async System.Threading.Tasks.Task<HttpResponseMessage> MakePostRequest(string resource,
            string contentString, string overrideApiKey)
        {
            // Always sends Authorization, using overrideApiKey if it is non-null and the stored
            // key otherwise.
            return await MakePostRequest(resource, contentString, true, CancellationToken.None, 5000, overrideApiKey);
        }

        public static async System.Threading.Tasks.Task<HttpResponseMessage> MakePostRequest(string resource,
            string contentString, bool sendAuth, CancellationToken ct, int timeout, string overrideApiKey)
        {
            // A new client is created per call, so this Timeout applies to this request only.
            HttpClient httpClient = new HttpClient(new AndroidClientHandler());
            httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);

            Uri serverUri = getServerUri();

            HttpRequestMessage request = new HttpRequestMessage();
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            request.RequestUri = new Uri(serverUri, resource);
            request.Method = HttpMethod.Post;
            request.Content = new StringContent(contentString);

            if (sendAuth) {
                // Unlike GET and PUT, the header is added even when the key is empty.
                var apiKey = overrideApiKey ?? CourseApiKey;
                request.Headers.Add("Authorization", apiKey);
            }

            // Replaces the text/plain type that StringContent sets by default, so the body is
            // declared as JSON.
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // There is no catch here, so timeouts, cancellation and network errors reach the
            // caller as exceptions.
            return await httpClient.SendAsync(request, ct);
        }

        public static async System.Threading.Tasks.Task<HttpResponseMessage> MakeUploadTrainingRequest(string resource, string filename)
        {
            FileStream fileStream = null;

            try {

                var apiKey = CourseApiKey;
                // With no stored key nothing is sent, and the caller gets null instead of a
                // response.
                if (apiKey == "") {
                    return null;
                }

                HttpClient httpClient = new HttpClient();
                Uri serverUri = getServerUri();

                fileStream = new FileStream(filename, FileMode.Open);

                MultipartFormDataContent form = new MultipartFormDataContent();
                StreamContent content = new StreamContent(fileStream);
                // The file goes in the form field ecg, with filename as passed, path included, as
                // its file name.
                form.Add(content, "ecg", filename);

                HttpRequestMessage request = new HttpRequestMessage();
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                request.RequestUri = new Uri(serverUri, resource);
                request.Method = HttpMethod.Post;
                request.Headers.Add("Authorization", apiKey);
                request.Content = form;

                // The timeout is infinite so that large files are not cut off; only a failure or
                // the server's reply ends the wait.
                httpClient.Timeout = Timeout.InfiniteTimeSpan;

                Log.Debug(TAG, "upload request " + request.ToString());

                HttpResponseMessage responseMessage = await httpClient.SendAsync(request);

                return responseMessage;
            } finally {
                // The stream is closed only after SendAsync completes, because the await sits
                // inside the try; exceptions still propagate.
                fileStream?.Close();
            }
        }

        public static async Task<HttpResponseMessage> MakeUploadFlatBuffersRequest(string resource, byte[] buffers)
        {
            try {

                var apiKey = CourseApiKey;
                if (apiKey == "") {
                    return null;
                }

                // Reuses the shared handler, so connections are pooled across uploads.
                HttpClient httpClient = new HttpClient(SocketsHttpHandler);
                Uri serverUri = getServerUri();

                var content = new ByteArrayContent(buffers);

                var request = new HttpRequestMessage();
                request.RequestUri = new Uri(serverUri, resource);
                request.Method = HttpMethod.Post;
                request.Content = content;
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
                request.Headers.Add("Authorization", apiKey);

                httpClient.Timeout = Timeout.InfiniteTimeSpan;

                HttpResponseMessage responseMessage = await httpClient.SendAsync(request);

                return responseMessage;
            } catch (Exception ex) {
                Log.Error(TAG, ex.Message);
            }

            return null;
        }

        public static async System.Threading.Tasks.Task<HttpResponseMessage> MakeUploadTrainingRequestS3(string presignedUrl,
            string filename, Action<long, long> progress)
        {
            FileStream fileStream = null;

            try {
                var httpClient = new HttpClient();
                // The URL is used as given, not combined with the server base, and no
                // Authorization header is added.
                var serverUri = new Uri(presignedUrl);

                fileStream = new FileStream(filename, FileMode.Open);

                // The file stream is wrapped with a buffer size of 8192 and the caller's progress
                // callback.
                ProgressableStreamContent content = new ProgressableStreamContent(new StreamContent(fileStream), 8192, progress);

                HttpRequestMessage request = new HttpRequestMessage();
                request.RequestUri = serverUri;
                request.Method = HttpMethod.Put;
                request.Content = content;

                httpClient.Timeout = Timeout.InfiniteTimeSpan;

                HttpResponseMessage responseMessage = await httpClient.SendAsync(request);

                return responseMessage;
            } finally {
                if (fileStream != null) {
                    fileStream.Close();
                }
            }
        }

        public static async Task<HttpResponseMessage> MakeGetRequest(string resource, bool sendAuth = false)
        {
            return await MakeGetRequest(resource, sendAuth, CancellationToken.None);
        }

        public static async Task<HttpResponseMessage> MakeGetRequest(string resource, bool sendAuth, CancellationToken token)
        {
            // Returns null without attempting the request when Android reports no connected
            // network.
            if (!IsNetworkConnected()) {
                return null;
            }

            try {

                HttpClient httpClient = new HttpClient();
                Uri serverUri = getServerUri();

                HttpRequestMessage request = new HttpRequestMessage();
                request.RequestUri = new Uri(serverUri, resource);
                request.Method = HttpMethod.Get;

                if(sendAuth == true) {
                    var apiKey = CourseApiKey;
                    if (!string.IsNullOrEmpty(apiKey)) {
                        // The header is left out when the key is empty, so the request goes out
                        // without authorization.
                        request.Headers.Add("Authorization", apiKey);
                    }
                }

                // The Accept value carries the API version as a parameter: application/json; v5.
                request.Headers.Add("Accept", "application/json; " + AppAPIversion);

                HttpResponseMessage responseMessage = await httpClient.SendAsync(request, token);

                return responseMessage;

            } catch (Exception ex) {
                // Cancelling through the token makes SendAsync throw, and that exception lands
                // here too, so a cancelled call also yields null.
                Log.Error(TAG, "error while making GET requst: " + ex.ToString() + " " + ex.StackTrace);
            }

            return null;
        }

        public static async Task<HttpResponseMessage> MakePutRequest(string resource, bool sendAuth, CancellationToken token, string overrideApiKey)
        {
                // Unlike MakeGetRequest, this method has no connectivity check and no catch, and
                // the request has no body.
                HttpClient httpClient = new HttpClient();
                Uri serverUri = getServerUri();

                HttpRequestMessage request = new HttpRequestMessage();
                request.RequestUri = new Uri(serverUri, resource);
                request.Method = HttpMethod.Put;

                if (sendAuth == true) {
                    var apiKey = overrideApiKey ?? CourseApiKey;
                    if (!string.IsNullOrEmpty(apiKey)) {
                        request.Headers.Add("Authorization", apiKey);
                    }
                }

                request.Headers.Add("Accept", "application/json; " + AppAPIversion);

                HttpResponseMessage responseMessage = await httpClient.SendAsync(request, token);

                return responseMessage;
        }

        public static async System.Threading.Tasks.Task<string> MakePatchRequest(string resource, string contentString, string overrideApiKey)
        {
            return await MakePatchRequest(resource, contentString, CancellationToken.None, overrideApiKey);
        }

        public static async System.Threading.Tasks.Task<string> MakePatchRequest(string resource, string contentString, CancellationToken ct, string overrideApiKey)
        {
            HttpClient httpClient = new HttpClient();
            Uri serverUri = getServerUri();

            HttpMethod method = new HttpMethod("PATCH");
            Uri url = new Uri(serverUri, resource);

            HttpRequestMessage request = new HttpRequestMessage(method, url);

            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            request.Content = new StringContent(contentString);

            var apiKey = overrideApiKey ?? CourseApiKey;
            request.Headers.Add("Authorization", apiKey);
            // Accept now holds both application/json and the versioned value added here.
            request.Headers.Add("Accept", "application/json; " + AppAPIversion);

            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await httpClient.SendAsync(request, ct);

            // Only status 200 returns the body. Any other status, including other 2xx codes,
            // yields an empty string, as does a 200 with an empty body.
            if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                Android.Util.Log.Debug(TAG, "PATCH HttpStatusCode.OK");
                return await response.Content.ReadAsStringAsync();
            } else {
                Android.Util.Log.Debug(TAG, string.Format("error, StatusCode == {0}", response.StatusCode));
            }

            return "";
        }

        public static bool IsNetworkConnected()
        {
            var connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(ConnectivityService);

            // ActiveNetworkInfo is null when no network is active, and the null-conditional turns
            // that into false.
            var result = connectivityManager.ActiveNetworkInfo?.IsConnected;
            return result ?? false;
        }
    }
}
