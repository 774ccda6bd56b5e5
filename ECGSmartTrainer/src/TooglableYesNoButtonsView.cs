/*
 * A two-button yes/no toggle built on LinearLayout. Every constructor runs Init, which inflates
 * the buttons into this view. Their clicks restyle both buttons and set Value, which raises
 * ValueChanged; SetValue restyles the buttons and stores the value without raising the event.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using System;
using static ECGSmartTrainer.MeasurementDescendencyScaleView;
using Math = System.Math;

namespace ECGSmartTrainer
{
    class TooglableYesNoButtonsView : LinearLayout
    {
        public bool Value { 
            get
            {
                return _value;
            }
            // The setter has no equality check, so ValueChanged is raised on every click, even
            // when the value does not change.
            private set
            {
                _value = value;
                ValueChanged?.Invoke(_value);
            }
        }

        private Button _buttonYes;
        private Button _buttonNo;

        /// <summary>
        /// Starts false, but neither button is styled until SetValue is called or a button is
        /// clicked.
        /// </summary>
        private bool _value;

        //Changing the value programmatically won't trigger ValueChanged event
        public void SetValue(bool newValue)
        {
            _value = newValue;
            ChangeButtonState(_buttonYes, newValue);
            ChangeButtonState(_buttonNo, !newValue);
        }

        public delegate void ValueChangedEvent(bool newValue);
        public event ValueChangedEvent ValueChanged;


        public TooglableYesNoButtonsView(Context context) : base(context)
        {
            Init();
        }

        public TooglableYesNoButtonsView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public TooglableYesNoButtonsView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        void Init()
        {
            // attachToRoot true adds the inflated buttons as children of this layout, so
            // FindViewById on this view can find them.
            LayoutInflater.From(Context).Inflate(Resource.Layout.tooglable_buttons_view, this, true);
            _buttonYes = FindViewById<Button>(Resource.Id.buttonYes);
            _buttonNo = FindViewById<Button>(Resource.Id.buttonNo);

            _buttonYes.Click += delegate
            {
                ChangeButtonState(_buttonYes, true);
                ChangeButtonState(_buttonNo, false);
                // Both buttons are restyled before Value is set, so ValueChanged handlers run with
                // the new look already applied.
                Value = true;
            };

            _buttonNo.Click += delegate
            {
                ChangeButtonState(_buttonYes, false);
                ChangeButtonState(_buttonNo, true);
                Value = false;
            };
        }

        /// <summary>
        /// true applies the selected style (pressed text color, splash_active background); false
        /// applies the normal style.
        /// </summary>
        void ChangeButtonState(Button btn, bool enabled)
        {
            if (enabled)
            {
                btn.SetTextColor(new Color(Context.GetColor(Resource.Color.toggle_button_text_pressed)));
                btn.SetBackgroundResource(Resource.Drawable.splash_active);
            }
            else
            {
                btn.SetTextColor(new Color(Context.GetColor(Resource.Color.toggle_button_text_normal)));
                btn.SetBackgroundResource(Resource.Drawable.splash_normal);
            }
        }
    }
}
