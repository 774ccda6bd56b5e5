// Stand-in for the Android host: Android.App.Activity, whose lifecycle the host runs.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        internal enum Stage
        {
            New,
            Created,
            Started,
            Resumed,
            Paused,
            Stopped,
            Destroyed
        }

        private Window window;
        private View content;

        internal Stage State { get; private set; }

        internal Action<int, Result, Intent> ResultTarget { get; set; }

        internal int RequestCode { get; set; } = -1;

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        internal View ContentView
        {
            get { return content; }
        }

        public Intent Intent { get; set; }

        public Window Window
        {
            get { return window ?? (window = new Window()); }
        }

        public bool IsFinishing { get; internal set; }

        public bool HasWindowFocus
        {
            get { return Host.CurrentActivity == this && State == Stage.Resumed && !Host.HasOpenDialog; }
        }

        public LayoutInflater LayoutInflater
        {
            get { return LayoutInflater.From(this); }
        }

        public virtual void SetContentView(int layoutResID)
        {
            SetContentView(LayoutInflater.Inflate(layoutResID, null));
        }

        public virtual void SetContentView(View view)
        {
            content = view;
        }

        public View FindViewById(int id)
        {
            return content?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public void RunOnUiThread(Action action)
        {
            if (Host.IsUiThread)
            {
                action();
            }
            else
            {
                Host.Post(action, 0);
            }
        }

        public virtual void Finish()
        {
            Host.FinishActivity(this);
        }

        public void SetResult(Result resultCode)
        {
            ResultCode = resultCode;
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Host.StartActivity(intent, this, requestCode, OnActivityResult);
        }

        public override void StartActivity(Intent intent)
        {
            Host.StartActivity(intent, this);
        }

        public void Recreate()
        {
            Host.RecreateActivity(this);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Answers at once without asking anyone: each permission is granted unless the host
            // lists it as refused, and the result is posted to the UI thread, where Android shows
            // the user a request first.
            Permission[] granted = permissions.Select(p => Host.IsRefused(p) ? Permission.Denied : Permission.Granted).ToArray();
            Host.Post(() => OnRequestPermissionsResult(requestCode, permissions, granted), 0);
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnTrimMemory(TrimMemory level)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        internal virtual void MoveFragments()
        {
        }

        internal void PerformCreate(Bundle state)
        {
            State = Stage.Created;
            OnCreate(state);
            MoveFragments();
        }

        internal void PerformStart(bool restart)
        {
            if (restart)
            {
                OnRestart();
            }
            State = Stage.Started;
            OnStart();
            MoveFragments();
        }

        internal void PerformResume()
        {
            State = Stage.Resumed;
            OnResume();
            MoveFragments();
        }

        internal void PerformPause()
        {
            State = Stage.Paused;
            MoveFragments();
            OnPause();
        }

        internal void PerformStop()
        {
            State = Stage.Stopped;
            MoveFragments();
            OnStop();
        }

        internal void PerformDestroy()
        {
            State = Stage.Destroyed;
            MoveFragments();
            OnDestroy();
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        internal Bundle PerformSaveInstanceState()
        {
            Bundle outState = new Bundle();
            OnSaveInstanceState(outState);
            return outState;
        }

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }
    }
}
