// Stand-in for the Android host: tabs over a ViewPager2.
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager2.Widget;

namespace Google.Android.Material.Tabs
{
    /// <summary>
    /// Tabs for a ViewPager2: the mediator builds one tab for each adapter item, and the layout
    /// stars the pager's current one.
    /// </summary>
    public class TabLayout : ViewGroup
    {
        internal readonly List<Tab> Tabs = new List<Tab>();

        public TabLayout(Context context) : base(context)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal ViewPager2 Pager { get; set; }

        internal override string DescribeText()
        {
            List<string> names = new List<string>();
            for (int i = 0; i < Tabs.Count; i++)
            {
                names.Add((Tabs[i].Text ?? i.ToString()) + (Pager != null && Pager.CurrentItem == i ? " *" : string.Empty));
            }
            return string.Join(", ", names);
        }

        public class Tab : Java.Lang.Object
        {
            internal Tab(Context context)
            {
                Context = context;
            }

            internal Context Context { get; }

            public string Text { get; private set; }

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            public Tab SetText(int resId)
            {
                Text = Context.GetString(resId);
                return this;
            }
        }
    }

    public class TabLayoutMediator : Java.Lang.Object
    {
        private readonly TabLayout tabLayout;
        private readonly ViewPager2 viewPager;
        private readonly ITabConfigurationStrategy strategy;

        /// <summary>
        /// autoRefresh is ignored here; in Material, true makes the mediator rebuild the tabs when
        /// the adapter's data changes.
        /// </summary>
        public TabLayoutMediator(TabLayout tabLayout, ViewPager2 viewPager, bool autoRefresh, ITabConfigurationStrategy tabConfigurationStrategy)
        {
            this.tabLayout = tabLayout;
            this.viewPager = viewPager;
            strategy = tabConfigurationStrategy;
        }

        public void Attach()
        {
            tabLayout.Pager = viewPager;
            tabLayout.Tabs.Clear();
            for (int i = 0; viewPager.Adapter != null && i < viewPager.Adapter.ItemCount; i++)
            {
                TabLayout.Tab tab = new TabLayout.Tab(tabLayout.Context);
                strategy.OnConfigureTab(tab, i);
                tabLayout.Tabs.Add(tab);
            }
        }

        public interface ITabConfigurationStrategy
        {
            void OnConfigureTab(TabLayout.Tab tab, int position);
        }
    }
}
