// Stand-in for the Android host: AndroidX fragments, whose lifecycle follows their activity as on a phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    internal enum FragmentState
    {
        None,
        Attached,
        Created,
        ViewCreated,
        Started,
        Resumed
    }

    public class Fragment : Java.Lang.Object, AndroidX.Lifecycle.ILifecycleOwner
    {
        private readonly int contentLayoutId;
        private FragmentManager childManager;

        public Fragment()
        {
        }

        public Fragment(int contentLayoutId)
        {
            this.contentLayoutId = contentLayoutId;
        }

        internal FragmentState State { get; set; }

        internal FragmentManager Manager { get; set; }

        internal ViewGroup Container { get; set; }

        public FragmentActivity Activity
        {
            get { return Manager?.Activity; }
        }

        public Context Context
        {
            get { return Activity; }
        }

        public View View { get; internal set; }

        public Bundle Arguments { get; set; }

        public bool IsAdded
        {
            get { return Manager != null && State >= FragmentState.Attached; }
        }

        public Resources Resources
        {
            // Unlike AndroidX, where a detached fragment's Resources throws because there is no
            // context, this stub returns the shared Resources instance even when nothing is
            // attached.
            get { return Resources.Instance; }
        }

        public LayoutInflater LayoutInflater
        {
            get { return LayoutInflater.From(Activity ?? Host.AppContext); }
        }

        public FragmentManager ChildFragmentManager
        {
            // Unlike AndroidX, which throws IllegalStateException when a fragment that has not
            // been attached asks for its child manager, this stub creates one at any time.
            get { return childManager ?? (childManager = new FragmentManager(() => Activity, this)); }
        }

        internal FragmentManager ChildManagerOrNull
        {
            get { return childManager; }
            set { childManager = value; }
        }

        public string GetString(int resId)
        {
            RequireAdded();
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            RequireAdded();
            return Resources.GetString(resId, formatArgs);
        }

        public string GetText(int resId)
        {
            RequireAdded();
            return Resources.GetText(resId);
        }

        private void RequireAdded()
        {
            if (Activity == null)
            {
                throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to a context.");
            }
        }

        public void StartActivity(Intent intent)
        {
            RequireAdded();
            Host.StartActivity(intent, Activity);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            RequireAdded();
            Host.StartActivity(intent, Activity, requestCode, (code, result, data) => OnActivityResult(code, (int)result, data));
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // Unlike Android, this stub shows no prompt: every permission the host does not refuse
            // counts as granted. It also does not throw when the fragment is not attached, as
            // Android does.
            Permission[] granted = permissions.Select(p => Host.IsRefused(p) ? Permission.Denied : Permission.Granted).ToArray();
            // As on Android, the result reaches the fragment that asked only while it is added.
            Host.Post(() =>
            {
                if (IsAdded)
                {
                    OnRequestPermissionsResult(requestCode, permissions, granted);
                }
            }, 0);
        }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return contentLayoutId != 0 ? inflater.Inflate(contentLayoutId, container, false) : null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public class FragmentActivity : Activity
    {
        private FragmentManager manager;

        public FragmentManager SupportFragmentManager
        {
            get { return manager ?? (manager = new FragmentManager(() => this, null)); }
        }

        public override void OnBackPressed()
        {
            if (manager != null && manager.BackStackEntryCount > 0)
            {
                // Unlike Android, which pops at once when back is pressed, this stub only posts
                // the pop to the host queue, so the stack still holds the entry when this method
                // returns.
                manager.PopBackStack();
                return;
            }
            base.OnBackPressed();
        }

        internal override void MoveFragments()
        {
            manager?.MoveAll();
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        private sealed class Op
        {
            public int ContainerId;
            public Fragment Added;
            public List<Fragment> Removed = new List<Fragment>();
        }

        private sealed class BackStackRecord
        {
            public string Name;
            public List<Op> Ops;
        }

        private readonly Func<FragmentActivity> activity;
        private readonly Fragment parent;
        private readonly List<Fragment> added = new List<Fragment>();
        private readonly List<BackStackRecord> backStack = new List<BackStackRecord>();

        internal FragmentManager(Func<FragmentActivity> activity, Fragment parent)
        {
            this.activity = activity;
            this.parent = parent;
        }

        internal FragmentActivity Activity
        {
            get { return activity(); }
        }

        public int BackStackEntryCount
        {
            get { return backStack.Count; }
        }

        public event EventHandler BackStackChanged;

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public void PopBackStack()
        {
            Host.Post(() => Pop(null, 0), 0);
        }

        public void PopBackStack(string name, int flags)
        {
            Host.Post(() => Pop(name, flags), 0);
        }

        private void Pop(string name, int flags)
        {
            int index;
            if (name == null)
            {
                index = backStack.Count - 1;
            }
            else
            {
                index = backStack.FindLastIndex(r => r.Name == name);
                if (index < 0)
                {
                    return;
                }
                if ((flags & PopBackStackInclusive) != 0)
                {
                    while (index > 0 && backStack[index - 1].Name == name)
                    {
                        index--;
                    }
                }
                else
                {
                    index++;
                }
            }
            if (index < 0 || index >= backStack.Count)
            {
                return;
            }
            for (int i = backStack.Count - 1; i >= index; i--)
            {
                BackStackRecord record = backStack[i];
                backStack.RemoveAt(i);
                foreach (Op op in Enumerable.Reverse(record.Ops))
                {
                    if (op.Added != null)
                    {
                        RemoveFragment(op.Added, false);
                    }
                    foreach (Fragment f in op.Removed)
                    {
                        AddFragment(op.ContainerId, f);
                    }
                }
            }
            // As on Android, listeners hear of the pop after the transactions pending with it
            // (a pop and a new tab committed together report the stack with the new tab on it).
            Host.Post(() => BackStackChanged?.Invoke(this, EventArgs.Empty), 0);
        }

        internal void Execute(List<KeyValuePair<int, Fragment>> replaces, bool toBackStack, string name)
        {
            // A child manager whose fragment's view has gone drops its pending work; the fragment
            // commits again when its view is made anew.
            if (parent != null && parent.View == null)
            {
                return;
            }
            List<Op> ops = new List<Op>();
            foreach (var pair in replaces)
            {
                // A fragment that is already in the container stays, and popping leaves it there.
                bool present = added.Contains(pair.Value);
                Op op = new Op { ContainerId = pair.Key, Added = present ? null : pair.Value };
                foreach (Fragment f in added.Where(f => f.Container != null && f.Container.Id == pair.Key && f != pair.Value).ToList())
                {
                    RemoveFragment(f, toBackStack);
                    op.Removed.Add(f);
                }
                if (!present)
                {
                    AddFragment(pair.Key, pair.Value);
                }
                ops.Add(op);
            }
            if (toBackStack)
            {
                backStack.Add(new BackStackRecord { Name = name, Ops = ops });
                BackStackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void AddFragment(int containerId, Fragment fragment)
        {
            View root = parent != null ? parent.View : Activity?.ContentView;
            ViewGroup container = root?.FindViewById(containerId) as ViewGroup;
            if (container == null)
            {
                throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + containerId.ToString("x")
                    + " (" + ResourceTable.GetName("Id", containerId) + ") for fragment " + fragment.GetType().Name);
            }
            AddFragment(container, fragment);
        }

        /// <summary>Adds a fragment whose view goes into the given container (a ViewPager2 page uses this).</summary>
        internal void AddFragment(ViewGroup container, Fragment fragment)
        {
            fragment.Manager = this;
            fragment.Container = container;
            added.Add(fragment);
            Move(fragment, Target());
        }

        internal void RemoveFragment(Fragment fragment, bool keep)
        {
            added.Remove(fragment);
            Move(fragment, keep ? FragmentState.Created : FragmentState.None);
            if (!keep)
            {
                fragment.Manager = null;
            }
        }

        internal void MoveAll()
        {
            FragmentState target = Target();
            foreach (Fragment f in added.ToList())
            {
                Move(f, target);
            }
        }

        private FragmentState Target()
        {
            if (parent != null)
            {
                return parent.State;
            }
            switch (Activity?.State)
            {
                case Android.App.Activity.Stage.Created:
                case Android.App.Activity.Stage.Stopped:
                    return FragmentState.ViewCreated;
                case Android.App.Activity.Stage.Started:
                case Android.App.Activity.Stage.Paused:
                    return FragmentState.Started;
                case Android.App.Activity.Stage.Resumed:
                    return FragmentState.Resumed;
                default:
                    return FragmentState.None;
            }
        }

        private void Move(Fragment f, FragmentState target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case FragmentState.None:
                        f.State = FragmentState.Attached;
                        f.OnAttach(Activity);
                        break;
                    case FragmentState.Attached:
                        f.State = FragmentState.Created;
                        // Unlike Android, which passes the saved bundle when it recreates a
                        // fragment, this stub always passes null as savedInstanceState, and
                        // OnSaveInstanceState is never called.
                        f.OnCreate(null);
                        break;
                    case FragmentState.Created:
                        View view = f.OnCreateView(LayoutInflater.From(Activity), f.Container, null);
                        f.View = view;
                        if (view != null)
                        {
                            if (view.Parent is ViewGroup old)
                            {
                                old.RemoveView(view);
                            }
                            f.Container.AddView(view);
                        }
                        f.State = FragmentState.ViewCreated;
                        if (view != null)
                        {
                            f.OnViewCreated(view, null);
                        }
                        break;
                    case FragmentState.ViewCreated:
                        f.State = FragmentState.Started;
                        f.OnStart();
                        break;
                    case FragmentState.Started:
                        f.State = FragmentState.Resumed;
                        f.OnResume();
                        break;
                }
                f.ChildManagerOrNull?.MoveAll();
            }
            while (f.State > target)
            {
                switch (f.State)
                {
                    case FragmentState.Resumed:
                        f.State = FragmentState.Started;
                        f.ChildManagerOrNull?.MoveAll();
                        f.OnPause();
                        break;
                    case FragmentState.Started:
                        f.State = FragmentState.ViewCreated;
                        f.ChildManagerOrNull?.MoveAll();
                        f.OnStop();
                        break;
                    case FragmentState.ViewCreated:
                        f.State = FragmentState.Created;
                        f.ChildManagerOrNull?.MoveAll();
                        f.OnDestroyView();
                        if (f.View?.Parent is ViewGroup container)
                        {
                            container.RemoveView(f.View);
                        }
                        f.View = null;
                        break;
                    case FragmentState.Created:
                        f.State = FragmentState.Attached;
                        f.ChildManagerOrNull?.MoveAll();
                        f.OnDestroy();
                        break;
                    case FragmentState.Attached:
                        f.State = FragmentState.None;
                        f.ChildManagerOrNull?.MoveAll();
                        f.OnDetach();
                        // As on Android, a fragment that is gone loses its children: added again,
                        // it starts with a new child manager.
                        f.ChildManagerOrNull = null;
                        break;
                }
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<KeyValuePair<int, Fragment>> replaces = new List<KeyValuePair<int, Fragment>>();
        private bool toBackStack;
        private string backStackName;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            replaces.Add(new KeyValuePair<int, Fragment>(containerViewId, fragment));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            toBackStack = true;
            backStackName = name;
            return this;
        }

        public int Commit()
        {
            Host.Post(() => manager.Execute(replaces, toBackStack, backStackName), 0);
            // Unlike AndroidX, which returns the back stack entry id after AddToBackStack and a
            // negative number otherwise, this stub always returns 0.
            return 0;
        }
    }
}
