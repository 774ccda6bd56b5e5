// Stand-in for the Android host: the bottom navigation bar, with its items from the app's menu XML.
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.BottomNavigation
{
    /// <summary>
    /// A bottom navigation bar whose items come from the menu resource named in its XML attributes;
    /// it keeps the selected item's id and lists every item, starring the selected one.
    /// </summary>
    public class BottomNavigationView : FrameLayout
    {
        private readonly Menu menu;
        private IOnNavigationItemSelectedListener listener;
        private int selectedId;

        public BottomNavigationView(Context context) : base(context)
        {
            menu = new Menu();
        }

        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            string menuRes = attrs?.GetAttributeValue(null, "menu");
            menu = menuRes == null ? new Menu() : global::Android.Views.Menu.Load(ResourceTable.GetId("Menu", menuRes.Substring(menuRes.IndexOf('/') + 1)));
            selectedId = menu.Items.Count > 0 ? menu.Items[0].ItemId : 0;
        }

        public IMenu Menu
        {
            get { return menu; }
        }

        internal Menu MenuItems
        {
            get { return menu; }
        }

        public void SetOnNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener)
        {
            this.listener = listener;
        }

        /// <summary>A tap on an item, as the user would make it.</summary>
        internal void Select(IMenuItem item)
        {
            if (!item.IsEnabled || !item.IsVisible)
            {
                return;
            }
            if (listener == null || listener.OnNavigationItemSelected(item))
            {
                selectedId = item.ItemId;
            }
        }

        internal override string DescribeText()
        {
            System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
            foreach (MenuItem item in menu.Items)
            {
                items.Add(item + (item.ItemId == selectedId ? " *" : string.Empty));
            }
            return string.Join(", ", items);
        }

        public interface IOnNavigationItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }
    }
}
