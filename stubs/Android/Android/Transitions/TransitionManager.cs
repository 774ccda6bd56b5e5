// Stand-in for the Android host: transitions, which animate nothing here.
using Android.Views;

namespace Android.Transitions
{
    public class TransitionManager : Java.Lang.Object
    {
        public static void BeginDelayedTransition(ViewGroup sceneRoot)
        {
        }
    }
}
