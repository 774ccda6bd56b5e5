// Stand-in for the Android host: AppCompat activity and alert dialog.
using System;
using Android.App;
using Android.Content;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity, AndroidX.Lifecycle.ILifecycleOwner
    {
        public AndroidX.Lifecycle.Lifecycle Lifecycle
        {
            get { return new AndroidX.Lifecycle.Lifecycle(this); }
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
            private int viewLayout;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            /// <summary>
            /// The theme id is ignored, while Android applies that theme to the dialog.
            /// </summary>
            public Builder(Context context, int overrideThemeResId) : this(context)
            {
            }

            public Builder SetTitle(string title)
            {
                dialog.TitleText = title;
                return this;
            }

            public Builder SetTitle(int titleId)
            {
                return SetTitle(dialog.Context.GetString(titleId));
            }

            public Builder SetMessage(string message)
            {
                dialog.MessageText = message;
                return this;
            }

            public Builder SetMessage(int messageId)
            {
                return SetMessage(dialog.Context.GetString(messageId));
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(DialogButtonType.Positive, text, handler);
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetPositiveButton(dialog.Context.GetString(textId), handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(DialogButtonType.Negative, text, handler);
                return this;
            }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetNegativeButton(dialog.Context.GetString(textId), handler);
            }

            public Builder SetView(View view)
            {
                dialog.ContentView = view;
                return this;
            }

            public Builder SetView(int layoutResId)
            {
                viewLayout = layoutResId;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                dialog.SetCancelable(cancelable);
                return this;
            }

            /// <summary>
            /// Every call returns the one dialog the setters changed in place, while Android's
            /// create builds a new dialog each time.
            /// </summary>
            public AlertDialog Create()
            {
                if (viewLayout != 0 && dialog.ContentView == null)
                {
                    dialog.ContentView = LayoutInflater.From(dialog.Context).Inflate(viewLayout, null);
                }
                return dialog;
            }

            public AlertDialog Show()
            {
                AlertDialog created = Create();
                created.Show();
                return created;
            }
        }
    }
}
