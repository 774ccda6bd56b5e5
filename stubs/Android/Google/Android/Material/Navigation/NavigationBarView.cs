// Stand-in for the Android host: the navigation bar's listener interface.
using Android.Views;

namespace Google.Android.Material.Navigation
{
    public class NavigationBarView : global::Android.Widget.FrameLayout
    {
        private NavigationBarView(global::Android.Content.Context context) : base(context)
        {
        }

        public interface IOnItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }
    }
}
