using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using AndroidX.Work;
using Newtonsoft.Json.Linq;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Uploads one committed changeset, and the session's EDF file when the changeset carries
    /// one. Each changeset gets its own work, appended to the unique work "dalnodex_changelog",
    /// so changesets reach the server in commit order and a failed one holds back the later ones;
    /// a failed upload is retried by WorkManager with its backoff. A changeset is deleted only
    /// once everything in it has been accepted.
    ///
    /// The changeset goes to POST changesets-mobile as
    /// {"class_type", "object_id", "object_guid", "changes": {json name: value}}; the reply
    /// {"id"} is the object's server id, which a session created on the device learns here. The
    /// local "filename" change is not sent: the file behind it is uploaded with Course.UploadECG,
    /// and the server name it gets is sent as the session's "ecg_record".
    /// </summary>
    class ChangelogWorker : ListenableWorker, AndroidX.Concurrent.Futures.CallbackToFutureAdapter.IResolver
    {
        private const string TAG = "ChangelogWorker";
        private const string WORK_NAME = "dalnodex_changelog";
        private const string CHANGESET_ID_KEY = "changesetId";

        public ChangelogWorker(Context context, WorkerParameters workerParameters) : base(context, workerParameters)
        {
        }

        public override Google.Common.Util.Concurrent.IListenableFuture StartWork()
        {
            return AndroidX.Concurrent.Futures.CallbackToFutureAdapter.GetFuture(this);
        }

        public Java.Lang.Object AttachCompleter(AndroidX.Concurrent.Futures.CallbackToFutureAdapter.Completer p0)
        {
            Task.Run(async () =>
            {
                try
                {
                    bool uploaded = await UploadChangeset(Repository.GetChangeset(InputData.GetInt(CHANGESET_ID_KEY, 0)));
                    p0.Set(uploaded ? ListenableWorker.Result.InvokeSuccess() : ListenableWorker.Result.InvokeRetry());
                }
                catch (Exception e)
                {
                    // A lost connection or a refused upload: the changeset stays and is tried
                    // again.
                    Log.Error(TAG, e.ToString());
                    p0.Set(ListenableWorker.Result.InvokeRetry());
                }
            });

            return null;
        }

        /// <summary>
        /// True when the changeset is on the server (or no longer exists), false to retry.
        /// </summary>
        private static async Task<bool> UploadChangeset(Changeset changeset)
        {
            if (changeset == null)
            {
                return true;
            }

            JObject changes = new JObject();
            string localFilename = null;
            foreach (var change in changeset.Changes)
            {
                JToken value = JToken.Parse(change.Value);
                if (change.Name == "filename")
                {
                    localFilename = value.Type == JTokenType.String ? (string)value : null;
                    continue;
                }
                changes[change.Name] = value;
            }

            int? objectId = await PostChanges(changeset, changes);
            if (objectId == null)
            {
                return false;
            }

            bool isSession = changeset.ClassType == nameof(Training);
            if (changeset.ObjectId == 0 && objectId.Value != 0)
            {
                // The session now exists on the server: its later changesets and the local row
                // get its id.
                changeset.ObjectId = objectId.Value;
                Repository.InjectObjectIdToChangesets(changeset.ObjectGuid, changeset.ObjectId);
                if (isSession)
                {
                    Training created = Repository.GetTrainingByGuid(changeset.ObjectGuid);
                    if (created != null && created.TrainingId == 0)
                    {
                        created.TrainingId = changeset.ObjectId;
                        Repository.SaveTraining(created);
                    }
                }
            }

            if (isSession && !string.IsNullOrEmpty(localFilename) && File.Exists(localFilename))
            {
                string serverFilename = await Course.UploadECG(changeset.ObjectId, localFilename, (uploaded, size) => { }, changeset.APIKey);
                if (!string.IsNullOrEmpty(serverFilename))
                {
                    JObject record = new JObject();
                    record.Add("ecg_record", serverFilename);
                    if (await PostChanges(changeset, record) == null)
                    {
                        return false;
                    }

                    Training training = Repository.GetTrainingByGuid(changeset.ObjectGuid);
                    if (training != null)
                    {
                        training.ECGRecord = serverFilename;
                        Repository.SaveTraining(training);
                    }
                }
            }

            Repository.DeleteChangeset(changeset);

            if (isSession && !Repository.SessionHasChangesets(changeset.ObjectGuid))
            {
                Training training = Repository.GetTrainingByGuid(changeset.ObjectGuid);
                if (training != null)
                {
                    training.SyncStatus = TrainingSyncStatus.FullSync;
                    Repository.SaveTraining(training);
                }
            }

            return true;
        }

        /// <summary>
        /// The object's server id, or null when the server did not accept the changes.
        /// </summary>
        private static async Task<int?> PostChanges(Changeset changeset, JObject changes)
        {
            JObject body = new JObject();
            body.Add("class_type", changeset.ClassType);
            body.Add("object_id", changeset.ObjectId);
            body.Add("object_guid", changeset.ObjectGuid);
            body.Add("changes", changes);

            var response = await WebHelper.MakePostRequest("changesets-mobile", body.ToString(), changeset.APIKey);
            if (response == null || !response.IsSuccessStatusCode)
            {
                Log.Debug(TAG, "changeset " + changeset.Id + " refused: " + response?.StatusCode);
                return null;
            }

            JObject result = JObject.Parse(await response.Content.ReadAsStringAsync());
            return result.ContainsKey("id") ? (int)result["id"] : changeset.ObjectId;
        }

        /// <summary>
        /// Queues the upload of a saved changeset. An empty commit has no id (0) and queues
        /// nothing.
        /// </summary>
        public static void EnqueueWorker(int changesetId)
        {
            if (changesetId <= 0)
            {
                return;
            }

            var constraints = new Constraints.Builder()
                .SetRequiredNetworkType(NetworkType.Connected).Build();

            var data = new Data.Builder()
                .PutInt(CHANGESET_ID_KEY, changesetId)
                .Build();

            var workRequest =
                new OneTimeWorkRequest.Builder(typeof(ChangelogWorker))
                .SetConstraints(constraints)
                .SetInputData(data)
                .Build();

            WorkManager.GetInstance(Android.App.Application.Context)
                .EnqueueUniqueWork(WORK_NAME,
                ExistingWorkPolicy.Append,
                workRequest);
        }

        /// <summary>
        /// Drops the queued works, waiting retries included, and queues every stored changeset
        /// again at once, in commit order.
        /// </summary>
        public static void CancelWorksInQueueAndRenewWorkers()
        {
            WorkManager.GetInstance(Android.App.Application.Context)
                .CancelUniqueWork(WORK_NAME);

            foreach (int id in Repository.GetChangesetIds())
            {
                EnqueueWorker(id);
            }
        }

        /// <summary>
        /// Cancels the queued uploads before deleting the changesets, so no worker sends rows that
        /// are being removed.
        /// </summary>
        public static void ClearWorkers()
        {
            WorkManager.GetInstance(Android.App.Application.Context)
                .CancelUniqueWork(WORK_NAME);

            Repository.DeleteAllChangesets();
        }
    }
}
