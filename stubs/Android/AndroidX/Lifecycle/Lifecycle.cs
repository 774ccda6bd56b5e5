// Stand-in for the Android host: the AndroidX lifecycle state of an activity.
using System.Collections.Generic;
using Android.App;

namespace AndroidX.Lifecycle
{
    public class Lifecycle : Java.Lang.Object
    {
        private readonly Activity activity;

        internal Lifecycle(Activity activity)
        {
            this.activity = activity;
        }

        public State CurrentState
        {
            get
            {
                switch (activity.State)
                {
                    case Activity.Stage.Resumed:
                        return State.Resumed;
                    case Activity.Stage.Started:
                    case Activity.Stage.Paused:
                        return State.Started;
                    case Activity.Stage.Created:
                    case Activity.Stage.Stopped:
                        return State.Created;
                    case Activity.Stage.Destroyed:
                        return State.Destroyed;
                    default:
                        return State.Initialized;
                }
            }
        }

        public sealed class State : Java.Lang.Object
        {
            public static readonly State Destroyed = new State(0);
            public static readonly State Initialized = new State(1);
            public static readonly State Created = new State(2);
            public static readonly State Started = new State(3);
            public static readonly State Resumed = new State(4);

            private readonly int order;

            private State(int order)
            {
                this.order = order;
            }

            public bool IsAtLeast(State state)
            {
                return order >= state.order;
            }
        }
    }

    public interface ILifecycleOwner
    {
    }

    public interface IObserver
    {
        void OnChanged(Java.Lang.Object value);
    }

    public class LiveData : Java.Lang.Object
    {
        private readonly List<IObserver> observers = new List<IObserver>();
        private Java.Lang.Object value;

        /// <summary>
        /// The owner is ignored, so the observer gets values whatever its lifecycle state, while
        /// Android delivers only while the owner is at least started and removes it on destroy; a
        /// value set to null is also never replayed here.
        /// </summary>
        public void Observe(ILifecycleOwner owner, IObserver observer)
        {
            lock (observers)
            {
                observers.Add(observer);
            }
            if (value != null)
            {
                Java.Lang.Object current = value;
                Android.App.Host.Post(() => observer.OnChanged(current), 0);
            }
        }

        internal void PostValue(Java.Lang.Object newValue)
        {
            value = newValue;
            IObserver[] targets;
            lock (observers)
            {
                targets = observers.ToArray();
            }
            foreach (IObserver observer in targets)
            {
                Android.App.Host.Post(() => observer.OnChanged(newValue), 0);
            }
        }
    }
}
