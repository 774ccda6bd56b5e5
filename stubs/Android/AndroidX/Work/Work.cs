// Stand-in for the Android host: WorkManager, running each enqueued worker on the thread pool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Lifecycle;
using Google.Common.Util.Concurrent;

namespace AndroidX.Work
{
    public enum NetworkType
    {
        NotRequired = 0,
        Connected = 1
    }

    public enum ExistingWorkPolicy
    {
        Replace = 0,
        Keep = 1,
        Append = 2,
        AppendOrReplace = 3
    }

    public sealed class Constraints : Java.Lang.Object
    {
        internal NetworkType RequiredNetworkType { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly Constraints constraints = new Constraints();

            public Builder SetRequiredNetworkType(NetworkType networkType)
            {
                constraints.RequiredNetworkType = networkType;
                return this;
            }

            public Constraints Build()
            {
                return constraints;
            }
        }
    }

    public sealed class Data : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values;

        private Data(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public int GetInt(string key, int defaultValue)
        {
            return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public string GetString(string key)
        {
            return values.TryGetValue(key, out object v) ? v as string : null;
        }

        public sealed class Builder : Java.Lang.Object
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public Builder PutInt(string key, int value)
            {
                values[key] = value;
                return this;
            }

            public Builder PutString(string key, string value)
            {
                values[key] = value;
                return this;
            }

            public Data Build()
            {
                return new Data(new Dictionary<string, object>(values));
            }
        }

        internal static readonly Data Empty = new Data(new Dictionary<string, object>());
    }

    public abstract class WorkRequest : Java.Lang.Object
    {
        internal Type WorkerType { get; set; }

        internal Data InputData { get; set; } = Data.Empty;

        internal List<string> Tags { get; } = new List<string>();

        internal Constraints Constraints { get; set; } = new Constraints();

        public Guid Id { get; } = Guid.NewGuid();
    }

    public sealed class OneTimeWorkRequest : WorkRequest
    {
        public sealed class Builder : Java.Lang.Object
        {
            private readonly OneTimeWorkRequest request = new OneTimeWorkRequest();

            public Builder(Type workerClass)
            {
                request.WorkerType = workerClass;
            }

            public Builder SetConstraints(Constraints constraints)
            {
                request.Constraints = constraints;
                return this;
            }

            public Builder SetInputData(Data inputData)
            {
                request.InputData = inputData;
                return this;
            }

            public Builder AddTag(string tag)
            {
                request.Tags.Add(tag);
                return this;
            }

            public OneTimeWorkRequest Build()
            {
                return request;
            }
        }
    }

    public sealed class WorkerParameters : Java.Lang.Object
    {
        internal WorkerParameters(WorkRequest request)
        {
            Id = request.Id;
            InputData = request.InputData;
        }

        public Guid Id { get; }

        public Data InputData { get; }
    }

    public sealed class WorkInfo : Java.Lang.Object
    {
        private readonly State state;

        internal WorkInfo(Guid id, State state)
        {
            Id = id;
            this.state = state;
        }

        public Guid Id { get; }

        public State GetState()
        {
            return state;
        }

        public sealed class State : Java.Lang.Object
        {
            public static readonly State Enqueued = new State("ENQUEUED", false);
            public static readonly State Running = new State("RUNNING", false);
            public static readonly State Succeeded = new State("SUCCEEDED", true);
            public static readonly State Failed = new State("FAILED", true);
            public static readonly State Cancelled = new State("CANCELLED", true);

            private readonly string name;

            private State(string name, bool finished)
            {
                this.name = name;
                IsFinished = finished;
            }

            public bool IsFinished { get; }

            public override string ToString()
            {
                return name;
            }
        }
    }

    public abstract class ListenableWorker : Java.Lang.Object
    {
        protected ListenableWorker(Context appContext, WorkerParameters workerParams)
        {
            ApplicationContext = appContext;
            InputData = workerParams.InputData;
        }

        public Context ApplicationContext { get; }

        public Data InputData { get; }

        public abstract IListenableFuture StartWork();

        public abstract class Result : Java.Lang.Object
        {
            public static Result InvokeSuccess()
            {
                return new Success();
            }

            public static Result InvokeFailure()
            {
                return new Failure();
            }

            public static Result InvokeRetry()
            {
                return new Retry();
            }

            public sealed class Success : Result
            {
            }

            public sealed class Failure : Result
            {
            }

            public sealed class Retry : Result
            {
            }
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {
        }

        public abstract Result DoWork();

        /// <summary>
        /// This returns null here, unlike WorkManager, where it runs DoWork on a background thread
        /// and returns a future of its Result. Run calls DoWork directly for a Worker instead.
        /// </summary>
        public override IListenableFuture StartWork()
        {
            return null;
        }
    }

    public sealed class WorkManager : Java.Lang.Object
    {
        private sealed class Unique
        {
            public WorkRequest Request;
            public WorkInfo.State State = WorkInfo.State.Enqueued;
            public bool Cancelled;
            public LiveData Data = new LiveData();
            // Append: the work this one waits for, and the end of this one.
            public Unique Previous;
            public TaskCompletionSource<WorkInfo.State> Done = new TaskCompletionSource<WorkInfo.State>();
        }

        private static readonly WorkManager instance = new WorkManager();
        private readonly Dictionary<string, Unique> unique = new Dictionary<string, Unique>();

        public static WorkManager GetInstance(Context context)
        {
            return instance;
        }

        public void Enqueue(WorkRequest request)
        {
            Run(request, new Unique { Request = request }, "work", 0);
        }

        public void EnqueueUniqueWork(string uniqueWorkName, ExistingWorkPolicy existingWorkPolicy, OneTimeWorkRequest work)
        {
            Unique entry;
            lock (unique)
            {
                if (unique.TryGetValue(uniqueWorkName, out Unique old) && !old.State.IsFinished && existingWorkPolicy == ExistingWorkPolicy.Keep)
                {
                    return;
                }
                bool append = (existingWorkPolicy == ExistingWorkPolicy.Append || existingWorkPolicy == ExistingWorkPolicy.AppendOrReplace) && old != null && !old.State.IsFinished;
                for (Unique e = append ? null : old; e != null; e = e.Previous)
                {
                    e.Cancelled = true;
                }
                entry = new Unique { Request = work, Previous = append ? old : null };
                if (old != null)
                {
                    entry.Data = old.Data;
                }
                unique[uniqueWorkName] = entry;
            }
            Publish(entry);
            Run(work, entry, uniqueWorkName, 0);
        }

        public void CancelUniqueWork(string uniqueWorkName)
        {
            lock (unique)
            {
                if (unique.TryGetValue(uniqueWorkName, out Unique entry) && !entry.State.IsFinished)
                {
                    for (Unique e = entry; e != null && !e.State.IsFinished; e = e.Previous)
                    {
                        e.Cancelled = true;
                        e.State = WorkInfo.State.Cancelled;
                        e.Done.TrySetResult(e.State);
                    }
                    Publish(entry);
                }
            }
        }

        public LiveData GetWorkInfosForUniqueWorkLiveData(string uniqueWorkName)
        {
            lock (unique)
            {
                // An unknown name gets a finished placeholder. Its LiveData posts nothing until
                // work is enqueued under that name, and that work then takes over the same
                // LiveData. WorkManager would report an empty list at once.
                if (!unique.TryGetValue(uniqueWorkName, out Unique entry))
                {
                    entry = new Unique { State = WorkInfo.State.Succeeded };
                    unique[uniqueWorkName] = entry;
                }
                return entry.Data;
            }
        }

        /// <summary>
        /// Only the newest entry's WorkInfo is posted, so the list holds one item even for an
        /// appended chain. WorkManager would list each work in the chain.
        /// </summary>
        private static void Publish(Unique entry)
        {
            if (entry.Request != null)
            {
                entry.Data.PostValue(new Android.Runtime.JavaList<WorkInfo>(new[] { new WorkInfo(entry.Request.Id, entry.State) }));
            }
        }

        private static void Run(WorkRequest request, Unique entry, string name, int attempt)
        {
            Task.Run(async () =>
            {
                if (entry.Previous != null && attempt == 0)
                {
                    // Appended work starts when the work before it ends, and shares its failure.
                    WorkInfo.State before = await entry.Previous.Done.Task;
                    if (before != WorkInfo.State.Succeeded)
                    {
                        entry.State = before;
                        entry.Done.TrySetResult(before);
                        Publish(entry);
                        return;
                    }
                }
                if (attempt > 0)
                {
                    await Task.Delay(TimeSpan.FromSeconds(30 * Math.Pow(2, attempt - 1)));
                }
                // Work that needs the network waits until the host's network is connected.
                while (request.Constraints.RequiredNetworkType == NetworkType.Connected && !Android.Net.NetworkInfo.Connected && !entry.Cancelled)
                {
                    await Task.Delay(100);
                }
                if (entry.Cancelled)
                {
                    entry.Done.TrySetResult(WorkInfo.State.Cancelled);
                    return;
                }
                // Running is set but never posted, so observers of the LiveData never see it,
                // unlike WorkManager, which reports RUNNING.
                entry.State = WorkInfo.State.Running;
                ListenableWorker.Result result;
                try
                {
                    ListenableWorker worker = (ListenableWorker)Activator.CreateInstance(request.WorkerType, Host.AppContext, new WorkerParameters(request));
                    if (worker is Worker plain)
                    {
                        result = plain.DoWork();
                    }
                    else
                    {
                        var future = (AndroidX.Concurrent.Futures.CallbackToFutureAdapter.Future)worker.StartWork();
                        result = (ListenableWorker.Result)await future.Source.Task;
                    }
                }
                catch (Exception e)
                {
                    Android.Util.Log.Error("WorkManager", e.ToString());
                    result = ListenableWorker.Result.InvokeFailure();
                }
                if (entry.Cancelled)
                {
                    entry.Done.TrySetResult(WorkInfo.State.Cancelled);
                    return;
                }
                if (result is ListenableWorker.Result.Retry)
                {
                    entry.State = WorkInfo.State.Enqueued;
                    Run(request, entry, name, attempt + 1);
                    return;
                }
                entry.State = result is ListenableWorker.Result.Success ? WorkInfo.State.Succeeded : WorkInfo.State.Failed;
                entry.Done.TrySetResult(entry.State);
                Host.Record("work " + name + ": " + entry.State);
                Publish(entry);
            });
        }
    }
}
