/*
 * Shows a selectable list of ratings valued 6 through 20 and returns the chosen value to the
 * calling activity. Each rating row has a label view and a value view, both wired to the same
 * click handler, which maps the tapped view's id back to a row in scales, highlights that row's
 * value view and enables the OK button. Pressing OK with a row selected puts the row's value into
 * the result Intent under the key value and finishes; with nothing selected it does nothing.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace ECGSmartTrainer
{
    [Activity(Label = "BorgScaleActivity")]
    public class BorgScaleActivity : Activity
    {
        /// <summary>
        /// Index into scales of the highlighted row, or -1 while nothing has been chosen; OK
        /// ignores presses in that state.
        /// </summary>
        int selectedIndex = -1;

        /// <summary>
        /// One entry per rating row in display order: textViewId is the label view, frameId is the
        /// view that gets highlighted, and value is the number returned. Position in the array, not
        /// the resource name, decides the value, so entry 4 (textView11) returns 10 and entry 12
        /// (textView1) returns 18.
        /// </summary>
        readonly (int textViewId, int frameId, int value)[] scales = new (int textViewId, int frameId, int value)[]{(Resource.Id.textView19Label, Resource.Id.textView19,  6),
                                                                                                                    (Resource.Id.textView20Label, Resource.Id.textView20,  7),
                                                                                                                    (Resource.Id.textView21Label, Resource.Id.textView21,  8),
                                                                                                                    (Resource.Id.textView22Label, Resource.Id.textView22,  9),
                                                                                                                    (Resource.Id.textView11Label, Resource.Id.textView11, 10),
                                                                                                                    (Resource.Id.textView12Label, Resource.Id.textView12, 11),
                                                                                                                    (Resource.Id.textView13Label, Resource.Id.textView13, 12),
                                                                                                                    (Resource.Id.textView14Label, Resource.Id.textView14, 13),
                                                                                                                    (Resource.Id.textView15Label, Resource.Id.textView15, 14),
                                                                                                                    (Resource.Id.textView16Label, Resource.Id.textView16, 15),
                                                                                                                    (Resource.Id.textView17Label, Resource.Id.textView17, 16),
                                                                                                                    (Resource.Id.textView18Label, Resource.Id.textView18, 17),
                                                                                                                    (Resource.Id.textView1Label,  Resource.Id.textView1,  18),
                                                                                                                    (Resource.Id.textView2Label,  Resource.Id.textView2,  19),
                                                                                                                    (Resource.Id.textView3Label,  Resource.Id.textView3,  20) };
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_borg);
            // Both views of all 15 rows get the same handler so a tap on either the label or the
            // number selects the row; any row added to scales also needs its two views subscribed
            // here, or tapping them does nothing.
            FindViewById<TextView>(Resource.Id.textView19).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView19Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView20).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView20Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView21).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView21Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView22).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView22Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView11).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView11Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView12).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView12Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView13).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView13Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView14).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView14Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView15).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView15Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView16).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView16Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView17).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView17Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView18).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView18Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView1).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView1Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView2).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView2Label).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView3).Click += Tv_Click;
            FindViewById<TextView>(Resource.Id.textView3Label).Click += Tv_Click;
            // OK is the only path that sets an Ok result; leaving the activity any other way
            // returns none.
            FindViewById<Button>(Resource.Id.btnOK).Click += BorgScaleActivity_Click;
        }

        private void BorgScaleActivity_Click(object sender, EventArgs e)
        {
            if (selectedIndex != -1)
            {
                var result = new Intent();
                // The rating itself (6 to 20) is returned, not the row index; callers read it as
                // an int extra named value.
                result.PutExtra("value", scales[selectedIndex].value);
                SetResult(Result.Ok, result);
                Finish();
            }
        }

        private void Tv_Click(object sender, EventArgs e)
        {

            // Holds the id of whichever view was tapped, label or value view, and is matched
            // against both columns of scales.
            var frameId = (sender as TextView).Id;
            int index = 0;
            // Linear search over the 15 rows; if no row matches, index ends at scales.Length and
            // the tap is ignored.
            for (; index < scales.Length; ++index)
            {
                // Example: a tap on textView13Label matches entry 6 through textViewId, so the
                // highlight goes to textView13 and OK would return 12.
                if (scales[index].frameId == frameId || scales[index].textViewId == frameId)
                    break;
            }
            if (index < scales.Length)
            {
                // Tapping the already selected row changes nothing, so its highlight is not reset
                // and reapplied.
                if (index == selectedIndex)
                    return;
                // Only the value view of the old row was highlighted, so only it is restored to a
                // transparent background and black text.
                if (selectedIndex != -1)
                {
                    var prevLabel = FindViewById<TextView>(scales[selectedIndex].frameId);
                    prevLabel.SetBackgroundColor(Color.Transparent);
                    prevLabel.SetTextColor(Color.Black);
                }
                selectedIndex = index;
                var label = FindViewById<TextView>(scales[index].frameId);
                // The primary color resource is read as a string and parsed, so it must be in a
                // form Color.ParseColor accepts, such as #RRGGBB.
                label.SetBackgroundColor(Color.ParseColor(Resources.GetString(Resource.Color.colorPrimary)));
                label.SetTextColor(Color.White);
                // OK is restyled and enabled on each new selection; selectedIndex can move between
                // rows but never returns to -1, so OK stays active.
                var btn = FindViewById<Button>(Resource.Id.btnOK);
                btn.SetBackgroundResource(Resource.Drawable.bright_button_background_drawable);
                btn.Enabled = true;
            }
        }
    }
}
