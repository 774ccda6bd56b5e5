// Stand-in for the Android host: dialogs, recorded by the host, whose buttons the host can press.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons =
            new SortedDictionary<int, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        internal bool Cancelable = true;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        internal string TitleText { get; set; }

        internal string MessageText { get; set; }

        internal View ContentView { get; set; }

        private readonly Dictionary<int, Android.Widget.Button> buttonViews = new Dictionary<int, Android.Widget.Button>();

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public Android.Widget.Button GetButton(int whichButton)
        {
            if (!Buttons.ContainsKey(whichButton))
            {
                return null;
            }
            if (!buttonViews.TryGetValue(whichButton, out Android.Widget.Button button))
            {
                button = new Android.Widget.Button(Context) { Text = Buttons[whichButton].Key };
                button.Click += (sender, e) => Press(whichButton);
                buttonViews[whichButton] = button;
            }
            return button;
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public virtual void Show()
        {
            if (IsShowing)
            {
                return;
            }
            IsShowing = true;
            Host.ShowDialog(this);
        }

        public void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            Host.CloseDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            if (IsShowing)
            {
                CancelEvent?.Invoke(this, EventArgs.Empty);
            }
            Dismiss();
        }

        internal void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            Buttons[(int)which] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
        }

        internal void Press(int which)
        {
            Buttons[which].Value?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            if (!string.IsNullOrEmpty(TitleText))
            {
                parts.Add(TitleText);
            }
            if (!string.IsNullOrEmpty(MessageText))
            {
                parts.Add(MessageText);
            }
            foreach (var b in Buttons)
            {
                parts.Add("[" + ((DialogButtonType)b.Key).ToString().ToLowerInvariant() + ": " + b.Value.Key + "]");
            }
            return string.Join(" | ", parts);
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                dialog.TitleText = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.MessageText = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(DialogButtonType.Positive, text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(DialogButtonType.Negative, text, handler);
                return this;
            }

            public AlertDialog Create()
            {
                // Every call returns the one dialog this builder has been filling in, unlike
                // Android, where each Create builds a new AlertDialog.
                return dialog;
            }
        }
    }
}
