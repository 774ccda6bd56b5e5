// Stand-in for the Android host: text views, buttons and editable text.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        private string text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual string Text
        {
            get { return text; }
            set
            {
                string before = text;
                text = value ?? string.Empty;
                TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(text), 0, before.Length, text.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(text)));
            }
        }

        public InputTypes InputType { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void SetText(int resid)
        {
            Text = Context.GetString(resid);
        }

        /// <summary>
        /// Empty body: colors, like typefaces below, are ignored, while Android restyles the text.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        public void SetTypeface(Typeface tf)
        {
        }

        internal override string DescribeText()
        {
            return text;
        }
    }

    public class EditText : TextView
    {
        private IInputFilter[] filters = new IInputFilter[0];

        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Null becomes an empty filter list here, while Android's TextView throws
        /// IllegalArgumentException for null.
        /// </summary>
        public void SetFilters(IInputFilter[] filters)
        {
            this.filters = filters ?? new IInputFilter[0];
        }

        /// <summary>Types text at the end, one character at a time through the input filters, as a keyboard would.</summary>
        internal virtual void TypeText(string typed)
        {
            foreach (char c in typed)
            {
                Java.Lang.ICharSequence source = new Java.Lang.String(c.ToString());
                foreach (IInputFilter filter in filters)
                {
                    string current = Text;
                    Java.Lang.ICharSequence result = filter.FilterFormatted(source, 0, source.ToString().Length, new SpannedString(current), current.Length, current.Length);
                    if (result != null)
                    {
                        source = result;
                    }
                }
                if (source.ToString().Length > 0)
                {
                    Text = Text + source.ToString();
                }
            }
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        private bool isChecked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.ChildChecked(this);
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public override bool PerformClick()
        {
            if (!Enabled)
            {
                return false;
            }
            if (this is RadioButton)
            {
                Checked = true;
            }
            else
            {
                Checked = !Checked;
            }
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }

        internal override string DescribeText()
        {
            return base.DescribeText() + (Checked ? " [checked]" : string.Empty);
        }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context)
        {
        }

        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        public Toast(Context context)
        {
        }

        private Toast(string text, ToastLength duration)
        {
            this.text = text;
            Duration = duration;
        }

        public ToastLength Duration { get; set; }

        public View View { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text, duration);
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return new Toast(context.GetString(resId), duration);
        }

        /// <summary>
        /// Empty body: gravity and offsets are ignored.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        /// <summary>
        /// Nothing appears on screen; the text, or the joined texts of a custom view's text views,
        /// is recorded with the host instead.
        /// </summary>
        public void Show()
        {
            string shown = text;
            if (shown == null && View != null)
            {
                List<TextView> texts = new List<TextView>();
                View.CollectOfType(texts);
                shown = string.Join(" ", texts.ConvertAll(t => t.Text));
            }
            Android.App.Host.Record("toast: " + shown);
        }
    }
}
