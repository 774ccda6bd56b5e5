/*
 * Reports the paired recorder's model and serial to the course server in the background.
 * EnqueueWorker stores the key, model and serial as work input and schedules one
 * network-constrained request. When WorkManager runs it, StartWork hands a callback future to
 * AttachCompleter, which sends the PATCH on a thread-pool task and completes the future with
 * success or retry.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.Work;
using Newtonsoft.Json.Linq;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Tells the course server which recorder the patient paired: PATCH course-mobile with
    /// {"device_model", "device_serial"}, signed with the given course key. A failed request is
    /// retried by WorkManager once the network is back.
    /// </summary>
    class ECGDeviceInfoWorker : ListenableWorker, AndroidX.Concurrent.Futures.CallbackToFutureAdapter.IResolver
    {
        private const string API_KEY = "api_key";
        private const string DEVICE_MODEL = "device_model";
        private const string DEVICE_SERIAL = "device_serial";

        public ECGDeviceInfoWorker(Context context, WorkerParameters workerParameters) : base(context, workerParameters)
        {
        }

        public override Google.Common.Util.Concurrent.IListenableFuture StartWork()
        {
            // GetFuture calls AttachCompleter with the completer, and the work stays running until
            // that completer is set.
            return AndroidX.Concurrent.Futures.CallbackToFutureAdapter.GetFuture(this);
        }

        public Java.Lang.Object AttachCompleter(AndroidX.Concurrent.Futures.CallbackToFutureAdapter.Completer p0)
        {
            Task.Run(async () =>
            {
                try
                {
                    JObject patch = new JObject();
                    patch.Add(DEVICE_MODEL, InputData.GetString(DEVICE_MODEL));
                    patch.Add(DEVICE_SERIAL, InputData.GetString(DEVICE_SERIAL));
                    string content = await WebHelper.MakePatchRequest("course-mobile", patch.ToString(), InputData.GetString(API_KEY));

                    // A null or empty reply counts as failure, as does any exception below, so
                    // both ask WorkManager to retry.
                    if (!string.IsNullOrEmpty(content))
                        p0.Set(ListenableWorker.Result.InvokeSuccess());
                    else
                        p0.Set(ListenableWorker.Result.InvokeRetry());
                }
                catch (Exception)
                {
                    p0.Set(ListenableWorker.Result.InvokeRetry());
                }
            });

            // The result reaches WorkManager later through p0, not through this return value.
            return null;
        }

        public static void EnqueueWorker(string apiKey, string deviceModel, string deviceSerial)
        {
            var constraints = new Constraints.Builder()
                .SetRequiredNetworkType(NetworkType.Connected).Build();

            var data = new Data.Builder()
                .PutString(API_KEY, apiKey)
                .PutString(DEVICE_MODEL, deviceModel)
                .PutString(DEVICE_SERIAL, deviceSerial)
                .Build();

            var workRequest =
                new OneTimeWorkRequest.Builder(typeof(ECGDeviceInfoWorker))
                .SetConstraints(constraints)
                .SetInputData(data)
                .Build();

            // Unique work under one name with Replace means a new enqueue cancels any pending or
            // running report and keeps only the latest device details.
            WorkManager.GetInstance(Android.App.Application.Context)
                .EnqueueUniqueWork("dalnodex_device_info",
                ExistingWorkPolicy.Replace,
                workRequest);
        }
    }
}
