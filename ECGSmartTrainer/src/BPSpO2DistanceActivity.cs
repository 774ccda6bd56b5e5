/*
 * Collects blood pressure and SpO2 readings, and optionally a distance, then returns them to the
 * calling activity as result extras. OnCreate reads the launching intent to decide whether the
 * distance field is shown. In that mode the OK button stays disabled until the distance box has
 * text. Okbtn_Click packs the entered values into a new intent, sets Result.Ok and finishes.
 * DecimalDigitsInputFilter limits what can be typed into the SpO2 box.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Text;
using Android.Views;
using System;
using System.Globalization;

namespace ECGSmartTrainer
{
    [Activity(Label = "BP_SpO2Activity")]
    public class BPSpO2DistanceActivity : Activity
    {
        /// <summary>
        /// Intent extra keys a caller sets: a boolean that turns on distance entry, and a step
        /// count that is shown as a message when positive.
        /// </summary>
        public const string EXTRA_REQUEST_DISTANCE = "request_distance";
        public const string EXTRA_STEPS_NUMBER = "steps_number";
        TextView header;
        Button okbtn;
        EditText spo2Edit;
        EditText diastolicEdit;
        EditText systolicEdit;
        EditText distanceEdit;
        TextView stepsNumber;
        LinearLayout distanceLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.bpspo2distance);
            header = FindViewById<TextView>(Resource.Id.Header);
            okbtn = FindViewById<Button>(Resource.Id.OK);
            okbtn.Click += Okbtn_Click;
            spo2Edit = FindViewById<EditText>(Resource.Id.Spo2Edit);
            // Allows two integer digits and one decimal digit, with 100 also accepted; see
            // FilterFormatted.
            spo2Edit.SetFilters(new IInputFilter[] { new DecimalDigitsInputFilter(2, 1) });
            systolicEdit = FindViewById<EditText>(Resource.Id.SystolicEdit);
            diastolicEdit = FindViewById<EditText>(Resource.Id.DiastolicEdit);
            distanceEdit = FindViewById<EditText>(Resource.Id.DistanceEdit);
            distanceLayout = FindViewById<LinearLayout>(Resource.Id.DistanceLayout);
            stepsNumber = FindViewById<TextView>(Resource.Id.StepsNumber);

            if (Intent.GetBooleanExtra(EXTRA_REQUEST_DISTANCE, false))
            {
                header.SetText(Resource.String.bp_spo2_edit_data);
                distanceLayout.Visibility = ViewStates.Visible;
                // A missing extra gives 0, which leaves the steps message hidden.
                int steps = Intent.GetIntExtra(EXTRA_STEPS_NUMBER, 0);
                if (steps > 0)
                {
                    stepsNumber.Visibility = ViewStates.Visible;
                    stepsNumber.Text = string.Format(GetString(Resource.String.pass_steps_message), steps);
                }

                distanceEdit.TextChanged += DistanceEdit_TextChanged;
                // Starts disabled; DistanceEdit_TextChanged enables it once the distance box is
                // non-empty, so OK cannot be pressed with a blank distance.
                SetButtonEnabled(false);
                return;
            }
            header.SetText(Resource.String.bp_spo2_value);
            distanceEdit.Visibility = ViewStates.Gone;
            distanceLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Keeps the button's enabled state and its blue or grey background in step.
        /// </summary>
        private void SetButtonEnabled(bool enable)
        {
            okbtn.Enabled = enable;
            if (enable)
            {
                okbtn.Background = GetDrawable(Resource.Drawable.btn_blue);
            }
            else
            {
                okbtn.Background = GetDrawable(Resource.Drawable.btn_grey);
            }
        }

        private void DistanceEdit_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            SetButtonEnabled(!string.IsNullOrEmpty(distanceEdit.Text));
        }

        private void Okbtn_Click(object sender, EventArgs e)
        {
            var i = new Intent();
            // Sent as text joined by a slash, e.g. "120/80"; the fields are not checked, so empty
            // boxes give "/".
            i.PutExtra("value_bp", systolicEdit.Text + '/' + diastolicEdit.Text);
            // A comma is read as the decimal point, as a dot is, in every culture. If parsing
            // fails, spo2 is 0 and the result is still returned.
            Double.TryParse(spo2Edit.Text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double spo2);
            i.PutExtra("value_spo2", spo2);
            // Reads the launching intent again, so "distance" is added, as raw text, only in
            // distance mode.
            if (Intent.GetBooleanExtra(EXTRA_REQUEST_DISTANCE, false))
            {
                i.PutExtra("distance", distanceEdit.Text);
            }
            SetResult(Result.Ok, i);
            Finish();
        }
    }

    /// <summary>
    /// Returning null keeps the typed text, and returning an empty string drops it.
    /// </summary>
    public class DecimalDigitsInputFilter : Java.Lang.Object, IInputFilter
    {
        int _intCount;
        int _decimalCount;
        readonly int _maxValue;

        /// <summary>
        /// With (2, 1), _maxValue is 10 squared = 100, the only value longer than two digits that
        /// is allowed.
        /// </summary>
        public DecimalDigitsInputFilter(int intCount, int decimalCount)
        {
            _intCount = intCount;
            _decimalCount = decimalCount;
            _maxValue = Convert.ToInt32(Math.Pow(10, _intCount));
        }

        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            try
            {
                // Builds the text as it would read after the edit by inserting source at dstart.
                string result = dest.ToString().Insert(dstart, source.ToString());

                if (result.Contains(".") || result.Contains(","))
                {
                    if (result.Equals(".") || result.Equals(","))
                    {
                        return new Java.Lang.String(string.Empty); // Return an empty string to remove the unwanted "."
                    }

                    // Rejects a separator typed after more than intCount digits, e.g. "100"
                    // followed by "." when intCount is 2.
                    if (result.Equals(".") || result.Equals(",") ||
                         (dest.ToString().Length > _intCount && ((source.ToString().Contains(".") || source.ToString().Contains(",")))))
                    {
                        return new Java.Lang.String(string.Empty); // Return an empty string to remove the unwanted "."
                    }

                    int decimalDotIndex = -1;
                    int decimalPartLength = dest.Length();
                    for (int i = 0; i < decimalPartLength; i++)
                    {
                        var c = dest.CharAt(i);
                        if (c == '.' || c == ',')
                        {
                            decimalDotIndex = i;
                            break;
                        }
                    }

                    if (decimalDotIndex >= 0)
                    {
                        if (source.ToString().Equals(".") || source.ToString().Equals(","))
                            return new Java.Lang.String(string.Empty);

                        // Edits before the existing separator are kept without further checks.
                        if (dend <= decimalDotIndex) return null;
                        // The difference counts the separator plus the digits after it: "98."
                        // gives 1 and accepts a digit, while "98.5" gives 2 and rejects more.
                        if (decimalPartLength - decimalDotIndex > _decimalCount)
                        {
                            return new Java.Lang.String(string.Empty);
                        }
                    }
                    return null;
                }
                // Without a separator, text of up to intCount digits or exactly _maxValue passes:
                // "99" and "100" are kept, "101" is dropped.
                if ((result.Length <= _intCount) || Convert.ToInt32(result) == _maxValue)
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Non-numeric text makes Convert.ToInt32 throw; the error is logged and the edit
                // falls through to rejection.
                System.Console.WriteLine("FilterFormatted Error: " + ex.Message);
            }
            return new Java.Lang.String(string.Empty);
        }
    }
}
