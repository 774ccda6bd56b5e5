/*
 * Uploads locally stored unsent chat messages as a WorkManager job. StartWork hands the worker to
 * CallbackToFutureAdapter, which calls AttachCompleter. AttachCompleter starts the upload on the
 * thread pool and completes the future later: success after the whole list, retry at the first
 * failed response, failure on any exception. EnqueueWorker schedules the job as unique work that
 * needs a network connection, and ClearWorkers cancels it and deletes local messages.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using AndroidX.Work;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ECGSmartTrainer
{
    class ChatWorker : ListenableWorker, AndroidX.Concurrent.Futures.CallbackToFutureAdapter.IResolver
    {
        public ChatWorker(Context context, WorkerParameters workerParameters) : base(context, workerParameters)
        {
        }

        public override Google.Common.Util.Concurrent.IListenableFuture StartWork()
        {
            return AndroidX.Concurrent.Futures.CallbackToFutureAdapter.GetFuture(this);
        }

        /// <summary>
        /// Returns at once. The completer is set later by the background task, on exactly one of
        /// its three outcome paths.
        /// </summary>
        public Java.Lang.Object AttachCompleter(AndroidX.Concurrent.Futures.CallbackToFutureAdapter.Completer p0)
        {
            Task.Run(async () =>
            {
                try
                {
                    var unsentMsgs = Repository.GetUnsentMessages();
                    foreach (var msg in unsentMsgs)
                    {
                        // The API form is turned on only for this serialization and turned off
                        // before the message is saved again.
                        msg.SerializeForAPI = true;
                        string content = JsonConvert.SerializeObject(msg);
                        msg.SerializeForAPI = false;

                        var response = await WebHelper.MakePostRequest("messages_mobile",
                            content,
                            true);
                        // A successful response without an "id" leaves the message unsent locally
                        // and moves on to the next one.
                        if (response != null && response.IsSuccessStatusCode)
                        {
                            var resultObj = JObject.Parse(await response.Content.ReadAsStringAsync());
                            if (resultObj != null && resultObj.ContainsKey("id"))
                            {
                                msg.ServerId = int.Parse(resultObj["id"].ToString());
                                msg.Sent = true;
                                Repository.SaveMessage(msg);
                            }
                        }
                        else
                        {
                            // Stops at the first failed response. Messages already uploaded in
                            // this run were saved as sent, so a retry resends only the rest.
                            p0.Set(ListenableWorker.Result.InvokeRetry());
                            return;
                        }
                    }

                    p0.Set(ListenableWorker.Result.InvokeSuccess());
                }
                catch
                {
                    // Any exception, including a malformed response body, ends the job as failed
                    // rather than retried.
                    p0.Set(ListenableWorker.Result.InvokeFailure());
                }
            });

            return null;
        }

        public static void EnqueueWorker()
        {
            var constraints = new Constraints.Builder()
                .SetRequiredNetworkType(NetworkType.Connected).Build();

            var data = new Data.Builder()
                .PutInt("mid", -1)
                .Build();

            var workRequest =
                new OneTimeWorkRequest.Builder(typeof(ChatWorker))
                .SetConstraints(constraints)
                .SetInputData(data)
                .Build();

            // With AppendOrReplace, a new request runs after any pending work of the same unique
            // name, or starts a fresh chain if that work failed or was cancelled.
            WorkManager.GetInstance(Android.App.Application.Context)
                .EnqueueUniqueWork("dalnodex_chat",
                ExistingWorkPolicy.AppendOrReplace,
                workRequest);
        }

        /// <summary>
        /// Cancels pending uploads before deleting local messages, so no queued job works on the
        /// deleted data.
        /// </summary>
        public static void ClearWorkers()
        {
            WorkManager.GetInstance(Android.App.Application.Context)
                .CancelUniqueWork("dalnodex_chat");

            Repository.DeleteMessages();
        }
    }
}
