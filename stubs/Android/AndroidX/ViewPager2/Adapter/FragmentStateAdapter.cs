// Stand-in for the Android host: the fragment pager adapter.
using AndroidX.Fragment.App;

namespace AndroidX.ViewPager2.Adapter
{
    public abstract class FragmentStateAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        protected FragmentStateAdapter(FragmentActivity fragmentActivity)
        {
            Manager = fragmentActivity.SupportFragmentManager;
        }

        protected FragmentStateAdapter(AndroidX.Fragment.App.Fragment fragment)
        {
            Manager = fragment.ChildFragmentManager;
        }

        protected FragmentStateAdapter(FragmentManager fragmentManager, AndroidX.Lifecycle.Lifecycle lifecycle)
        {
            Manager = fragmentManager;
        }

        internal FragmentManager Manager { get; }

        public abstract AndroidX.Fragment.App.Fragment CreateFragment(int position);

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            // This returns null here, unlike AndroidX, which gives a holder with a container for
            // the page's fragment.
            return null;
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
        }
    }
}
