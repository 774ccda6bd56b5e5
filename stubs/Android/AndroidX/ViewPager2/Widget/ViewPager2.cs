// Stand-in for the Android host: ViewPager2, showing the current page's fragment view.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager2.Adapter;

namespace AndroidX.ViewPager2.Widget
{
    public class ViewPager2 : ViewGroup
    {
        private readonly List<OnPageChangeCallback> callbacks = new List<OnPageChangeCallback>();
        private readonly List<AndroidX.Fragment.App.Fragment> pages = new List<AndroidX.Fragment.App.Fragment>();
        private FragmentStateAdapter adapter;
        private bool pagesPending;

        public ViewPager2(Context context) : base(context)
        {
        }

        public ViewPager2(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int CurrentItem { get; private set; }

        internal int PageCount
        {
            get { return pages.Count; }
        }

        public FragmentStateAdapter Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                CurrentItem = 0;
                pagesPending = true;
                NotifySelected();
            }
        }

        /// <summary>As on Android, the pages' fragments are made by the first layout after the adapter is set, before the next message.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            if (!pagesPending)
            {
                return;
            }
            pagesPending = false;
            pages.Clear();
            for (int i = 0; i < adapter.ItemCount; i++)
            {
                AndroidX.Fragment.App.Fragment page = adapter.CreateFragment(i);
                pages.Add(page);
                adapter.Manager.AddFragment(this, page);
            }
        }

        /// <summary>Only the current page's view is a child on screen.</summary>
        internal override IReadOnlyList<View> Children
        {
            get
            {
                if (CurrentItem < pages.Count && pages[CurrentItem].View != null)
                {
                    return new[] { pages[CurrentItem].View };
                }
                return new View[0];
            }
        }

        /// <summary>
        /// smoothScroll is ignored: the page switches at once, and callbacks get only
        /// OnPageSelected. AndroidX also reports scroll progress and scroll state.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (item == CurrentItem)
            {
                return;
            }
            CurrentItem = item;
            NotifySelected();
        }

        public void RegisterOnPageChangeCallback(OnPageChangeCallback callback)
        {
            callbacks.Add(callback);
        }

        private void NotifySelected()
        {
            int position = CurrentItem;
            Host.Post(() =>
            {
                foreach (OnPageChangeCallback callback in callbacks.ToArray())
                {
                    callback.OnPageSelected(position);
                }
            }, 0);
        }

        public abstract class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageSelected(int position)
            {
            }
        }
    }
}
