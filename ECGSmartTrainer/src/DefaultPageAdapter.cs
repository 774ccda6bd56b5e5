/*
 * Supplies ViewPager2 with a fixed, caller-built list of fragments. The page count is the list
 * size, and each position returns the fragment already in the list rather than creating a new one.
 * All three constructors keep the caller's list itself, so changes to it change the pages.
 */
using System.Collections.Generic;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.ViewPager2.Adapter;

namespace ECGSmartTrainer
{
    public class DefaultPageAdapter : FragmentStateAdapter
    {
        private readonly List<Fragment> _items = new List<Fragment>();

        public DefaultPageAdapter(Fragment fragment, List<Fragment> items) : base(fragment)
        {
            _items = items;
        }

        public DefaultPageAdapter(FragmentActivity fragment, List<Fragment> items) : base(fragment)
        {
            _items = items;
        }

        public DefaultPageAdapter(FragmentManager fragment, Lifecycle lifecycle, List<Fragment> items) : base(fragment, lifecycle)
        {
            _items = items;
        }


        public override int ItemCount
        {
            get
            {
                return _items.Count;
            }
        }

        /// <summary>
        /// The position is used directly as a list index, so ViewPager2 must not ask for a position
        /// past ItemCount.
        /// </summary>
        public override Fragment CreateFragment(int p0)
        {
            return _items[p0];
        }
    }
}
