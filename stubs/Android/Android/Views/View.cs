// Stand-in for the Android host: Android.Views.View and ViewGroup, a plain view tree whose views fill their parent.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum OverScrollMode
    {
        Always = 0,
        Never = 2
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 17,
        Bottom = 80
    }

    public interface IViewParent
    {
    }

    /// <summary>A list view whose items the host can tap by position.</summary>
    internal interface IItemHost
    {
        void TapItem(int position);
    }

    public class View : Java.Lang.Object
    {
        private ViewStates visibility = ViewStates.Visible;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer)
        {
            // Wraps no Java object here; the view takes the host's app context.
            Context = Android.App.Host.AppContext;
        }

        public Context Context { get; }

        public Resources Resources
        {
            get { return Resources.Instance; }
        }

        public int Id { get; set; } = -1;

        public IViewParent Parent { get; internal set; }

        public virtual ViewStates Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }

        public virtual bool Enabled { get; set; } = true;

        public bool FocusableInTouchMode { get; set; }

        public bool ClipToOutline { get; set; }

        public bool IsInEditMode
        {
            get { return false; }
        }

        /// <summary>
        /// Starts as match-parent width by wrap-content height here. On Android the parameters are
        /// null until the view is given some or added to a parent.
        /// </summary>
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Padding always stays 0 here. Android takes it from layout attributes and the background.
        /// </summary>
        public int PaddingLeft { get; }

        public int PaddingTop { get; }

        public int PaddingRight { get; }

        public int PaddingBottom { get; }

        public IBinder WindowToken
        {
            // Always null here. Android gives null only for a view that is not attached to a
            // window.
            get { return null; }
        }

        public Drawable Background { get; set; }

        public OverScrollMode OverScrollMode { get; set; }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public virtual bool PerformClick()
        {
            // A disabled view gives false here without raising Click. Android's performClick calls
            // the click listener even when the view is disabled.
            if (!Enabled || Click == null)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>A long press: what a test does with a view it found.</summary>
        public bool PerformLongClick()
        {
            if (!Enabled || LongClick == null)
            {
                return false;
            }
            // Handled starts true and is not read back, so this returns true whatever the handler
            // does. Android returns whether the listener consumed the long click.
            LongClick(this, new LongClickEventArgs(true));
            return true;
        }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void SetBackgroundResource(int resid)
        {
            Background = Context.GetDrawable(resid);
        }

        public bool RequestFocus()
        {
            // Raises FocusChange with true on every call and returns true, and no view ever loses
            // focus. Android moves focus only to a focusable view and reports real changes.
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }

        public void Invalidate()
        {
        }

        public void PostInvalidate()
        {
        }

        public bool Post(Action action)
        {
            Android.App.Host.Post(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Android.App.Host.Post(action, delayMillis);
            return true;
        }

        public ViewPropertyAnimator Animate()
        {
            // Returns a new animator each call that changes no property. Android's animator
            // animates the view.
            return new ViewPropertyAnimator();
        }

        public void GetDrawingRect(Rect outRect)
        {
            outRect.Set(0, 0, Width, Height);
        }

        public View FindViewById(int id)
        {
            // An id of -1 matches a view whose Id was never set, so FindViewById(-1) can return
            // this view. Android returns null for NO_ID.
            if (id == Id)
            {
                return this;
            }
            if (this is ViewGroup group)
            {
                foreach (View child in group.Children)
                {
                    View found = child.FindViewById(id);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public virtual void Draw(Canvas canvas)
        {
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public virtual void ComputeScroll()
        {
        }

        /// <summary>Gives the view its size, as a layout pass would.</summary>
        internal void Layout(int width, int height)
        {
            // OnMeasure gets plain pixel sizes here. Android passes MeasureSpec values that carry
            // a mode in their top bits.
            OnMeasure(width, height);
            int oldw = Width;
            int oldh = Height;
            Width = width;
            Height = height;
            if (oldw != width || oldh != height)
            {
                OnSizeChanged(width, height, oldw, oldh);
            }
        }

        /// <summary>A plain layout pass: the view and each child that is not gone fill the given size.</summary>
        internal void LayoutTree(int width, int height)
        {
            Layout(width, height);
            if (this is ViewGroup group)
            {
                foreach (View child in group.Children)
                {
                    if (child.Visibility != ViewStates.Gone)
                    {
                        child.LayoutTree(width, height);
                    }
                }
            }
        }

        internal void Collect(int id, List<View> found)
        {
            if (Id == id && Visibility == ViewStates.Visible)
            {
                found.Add(this);
            }
            if (this is ViewGroup group && Visibility == ViewStates.Visible)
            {
                foreach (View child in group.Children)
                {
                    child.Collect(id, found);
                }
            }
        }

        internal void CollectOfType<T>(List<T> found) where T : View
        {
            if (this is T match)
            {
                found.Add(match);
            }
            if (this is ViewGroup group)
            {
                foreach (View child in group.Children)
                {
                    child.CollectOfType(found);
                }
            }
        }

        /// <summary>One line for the host's screen text: type, id name, text, state.</summary>
        internal string Describe()
        {
            StringBuilder sb = new StringBuilder(DescribeName());
            if (Id != -1)
            {
                sb.Append(" #").Append(ResourceTable.GetName("Id", Id) ?? Id.ToString());
            }
            string text = DescribeText();
            if (!string.IsNullOrEmpty(text))
            {
                sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            }
            if (Visibility != ViewStates.Visible)
            {
                sb.Append(" [").Append(Visibility.ToString().ToLowerInvariant()).Append(']');
            }
            if (!Enabled)
            {
                sb.Append(" [disabled]");
            }
            return sb.ToString();
        }

        internal virtual string DescribeName()
        {
            return GetType().Name;
        }

        internal virtual string DescribeText()
        {
            return null;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal virtual IReadOnlyList<View> Children
        {
            get { return children.ToArray(); }
        }

        /// <summary>Draws the view, then each visible child over it.</summary>
        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            foreach (View child in Children)
            {
                if (child.Visibility == ViewStates.Visible)
                {
                    child.Draw(canvas);
                }
            }
        }

        internal virtual void AddView(View child)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.Parent = this;
            children.Add(child);
        }

        internal virtual void RemoveView(View view)
        {
            if (children.Remove(view))
            {
                view.Parent = null;
            }
        }

        internal virtual void RemoveAllViews()
        {
            foreach (View child in children)
            {
                child.Parent = null;
            }
            children.Clear();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
            {
                Width = source.Width;
                Height = source.Height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        public ViewPropertyAnimator Alpha(float value)
        {
            return this;
        }

        public ViewPropertyAnimator TranslationY(float value)
        {
            return this;
        }
    }

    public sealed class Window : Java.Lang.Object
    {
        public void SetStatusBarColor(Color color)
        {
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay
        {
            get { return new Display(); }
        }
    }

    public sealed class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            DisplayMetrics m = Resources.Instance.DisplayMetrics;
            outMetrics.Density = m.Density;
            outMetrics.Xdpi = m.Xdpi;
            outMetrics.Ydpi = m.Ydpi;
            outMetrics.WidthPixels = m.WidthPixels;
            outMetrics.HeightPixels = m.HeightPixels;
        }
    }
}
