// Stand-in for the Android host: RecyclerView, which binds every item of its adapter into child views.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup, IItemHost
    {
        private Adapter adapter;
        private LayoutManager layoutManager;
        private bool rebuildPosted;
        private readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        private readonly List<ViewHolder> holders = new List<ViewHolder>();

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            if (this.adapter != null)
            {
                this.adapter.Changed -= Rebuild;
            }
            this.adapter = adapter;
            if (adapter != null)
            {
                adapter.Changed += Rebuild;
            }
            Rebuild();
        }

        public Adapter GetAdapter()
        {
            return adapter;
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            layoutManager = layout;
            layout.Owner = this;
        }

        public LayoutManager GetLayoutManager()
        {
            return layoutManager;
        }

        /// <summary>
        /// Decorations are ignored here, unlike AndroidX, where each decoration's offsets and
        /// drawing apply to every item.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor)
        {
        }

        public void AddOnScrollListener(OnScrollListener listener)
        {
            scrollListeners.Add(listener);
        }

        /// <summary>
        /// The position is ignored and nothing moves, since every item is already a child.
        /// Listeners only get OnScrolled with zero deltas, after the post.
        /// </summary>
        public void ScrollToPosition(int position)
        {
            Host.Post(() =>
            {
                foreach (OnScrollListener listener in scrollListeners.ToArray())
                {
                    listener.OnScrolled(this, 0, 0);
                }
            }, 0);
        }

        internal int ItemCountShown
        {
            get { return holders.Count; }
        }

        /// <summary>
        /// Each change gives every item a fresh holder, unlike AndroidX, which binds only the items
        /// on screen and recycles holders. Changes made before the posted rebuild runs collapse
        /// into one rebuild.
        /// </summary>
        private void Rebuild()
        {
            if (rebuildPosted)
            {
                return;
            }
            rebuildPosted = true;
            Host.Post(() =>
            {
                rebuildPosted = false;
                RemoveAllViews();
                holders.Clear();
                for (int i = 0; adapter != null && i < adapter.ItemCount; i++)
                {
                    ViewHolder holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                    holder.Position = i;
                    adapter.OnBindViewHolder(holder, i);
                    holders.Add(holder);
                    AddView(holder.ItemView);
                }
            }, 0);
        }

        void IItemHost.TapItem(int position)
        {
            holders[position].ItemView.PerformClick();
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal event Action Changed;

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public void NotifyDataSetChanged()
            {
                Changed?.Invoke();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
            }

            public View ItemView { get; }

            internal int Position { get; set; } = -1;

            public int LayoutPosition
            {
                get { return Position; }
            }

            public int BindingAdapterPosition
            {
                get { return Position; }
            }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Owner { get; set; }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state)
            {
            }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }
        }

        public class State : Java.Lang.Object
        {
        }
    }

    /// <summary>Every item counts as completely visible, as on a tall screen.</summary>
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context)
        {
        }

        /// <summary>
        /// This is ignored here. AndroidX would lay the items out from the bottom.
        /// </summary>
        public bool StackFromEnd { get; set; }

        public int FindFirstCompletelyVisibleItemPosition()
        {
            return Owner == null || Owner.ItemCountShown == 0 ? -1 : 0;
        }

        public int FindLastCompletelyVisibleItemPosition()
        {
            return Owner == null ? -1 : Owner.ItemCountShown - 1;
        }
    }
}
