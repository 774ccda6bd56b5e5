// Stand-in for the Android host: layouts, images, progress bars, lists and the scroller.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// The defStyleAttr argument is dropped here, while Android applies that default style to
        /// the layout.
        /// </summary>
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
                if (source is LayoutParams linear)
                {
                    Weight = linear.Weight;
                }
            }

            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>A container the app's layouts use; the app itself calls nothing on it.</summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int CheckedId { get; private set; } = -1;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; }
        }

        internal void AfterInflate()
        {
            CompoundButton button = Children.OfType<RadioButton>().FirstOrDefault(b => b.Checked);
            CheckedId = button != null ? button.Id : -1;
        }

        internal void ChildChecked(CompoundButton button)
        {
            if (!button.Checked || CheckedId == button.Id)
            {
                return;
            }
            CheckedId = button.Id;
            foreach (RadioButton other in Children.OfType<RadioButton>())
            {
                if (other != button)
                {
                    other.Checked = false;
                }
            }
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal int ImageResource { get; private set; }

        public void SetImageResource(int resId)
        {
            ImageResource = resId;
        }

        /// <summary>
        /// Empty body: the filter is ignored, while Android tints the image with the color.
        /// </summary>
        public void SetColorFilter(Color color)
        {
        }

        internal override string DescribeText()
        {
            return ImageResource == 0 ? null : "@drawable/" + Android.Content.Res.ResourceTable.GetName("Drawable", ImageResource);
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int Max { get; set; } = 100;

        public int Min { get; set; }

        /// <summary>
        /// Progress is stored as set, with no clamping, while Android's ProgressBar clamps it to
        /// the Min to Max range.
        /// </summary>
        public int Progress { get; set; }

        internal override string DescribeText()
        {
            return Progress + "/" + Max;
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);
    }

    internal interface IItemText
    {
        string ItemText(int position);
    }

    public class ArrayAdapter<T> : BaseAdapter, IItemText
    {
        private readonly List<T> items;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            // The list is copied and textViewResourceId is ignored, so later changes to objects
            // never reach this adapter; Android's ArrayAdapter keeps the caller's list and
            // inflates rows from that resource.
            items = objects.ToList();
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return items[position] as Java.Lang.Object;
        }

        string IItemText.ItemText(int position)
        {
            return items[position]?.ToString();
        }
    }

    public class ListView : ViewGroup, IItemHost
    {
        private BaseAdapter adapter;

        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public BaseAdapter Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                RemoveAllViews();
                // Rows are built once, as plain text views, when the adapter is set; Android asks
                // the adapter for views lazily.
                for (int i = 0; value != null && i < value.Count; i++)
                {
                    TextView item = new TextView(Context);
                    item.Text = (value as IItemText)?.ItemText(i) ?? value.GetItem(i)?.ToString() ?? string.Empty;
                    AddView(item);
                }
            }
        }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public Java.Lang.Object GetItemAtPosition(int position)
        {
            return adapter?.GetItem(position);
        }

        void IItemHost.TapItem(int position)
        {
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(Children[position], position, position));
        }
    }

    public static class AdapterView
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(View view, int position, long id)
            {
                View = view;
                Position = position;
                Id = id;
            }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    public class Scroller : Java.Lang.Object
    {
        public Scroller(Context context)
        {
        }

        public bool IsFinished { get; private set; } = true;

        public int CurrX { get; private set; }

        public int CurrY { get; private set; }

        public int StartX { get; private set; }

        public int StartY { get; private set; }

        public int FinalY { get; set; }

        /// <summary>
        /// Velocity and bounds are ignored: the scroller stays at the start and is finished at
        /// once, whereas Android animates a fling.
        /// </summary>
        public void Fling(int startX, int startY, int velocityX, int velocityY, int minX, int maxX, int minY, int maxY)
        {
            StartX = CurrX = startX;
            StartY = CurrY = startY;
            IsFinished = true;
        }

        /// <summary>
        /// The duration is ignored and the position jumps to the end at once, so
        /// ComputeScrollOffset reports true only one time.
        /// </summary>
        public void StartScroll(int startX, int startY, int dx, int dy, int duration)
        {
            StartX = startX;
            StartY = startY;
            CurrX = startX + dx;
            CurrY = FinalY = startY + dy;
            IsFinished = false;
        }

        public bool ComputeScrollOffset()
        {
            if (IsFinished)
            {
                return false;
            }
            IsFinished = true;
            return true;
        }

        public void AbortAnimation()
        {
            IsFinished = true;
        }

        public void ForceFinished(bool finished)
        {
            IsFinished = finished;
        }
    }
}
