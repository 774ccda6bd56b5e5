/*
 * Turns the intent extras of an ended session into the summary screen and returns the patient's
 * comment as the activity result. OnCreate reads each extra once. The finish state picks the
 * header, the durations and optional values either fill their text views or hide them, and the OK
 * handler builds the result intent and closes the activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Result of a finished session as TrainingActivity passes it in the extras: how it ended,
    /// the duration against the target, the time in the heart rate zone and, for a 6-minute walk,
    /// the walking time and distance. OK returns Result.Ok with the patient's "comment".
    /// </summary>
    [Activity(Label = "TrainingFinishedActivity")]
    public class TrainingFinishedActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_training_finished);

            // A missing extra reads as FINISH_STATE_UNKNOWN, which falls to the default header, as
            // does any state without its own case.
            int state = Intent.GetIntExtra(TrainingActivity.FINISH_EXTRA_STATE, TrainingActivity.FINISH_STATE_UNKNOWN);
            int header;
            switch (state)
            {
                case TrainingActivity.FINISH_STATE_ACCOMPLISHED:
                    header = Resource.String.string_training_finished_success;
                    break;
                case TrainingActivity.FINISH_STATE_FAILED:
                    header = Resource.String.string_training_finished_failed;
                    break;
                case TrainingActivity.FINISH_STATE_AUTOSTOPPED:
                    header = Resource.String.session_finished_auto_comment;
                    break;
                case TrainingActivity.FINISH_STATE_SPACE_RUNNING_OUT:
                    header = Resource.String.session_finished_storage_ran_out_comment;
                    break;
                default:
                    header = Resource.String.session_finished_comment;
                    break;
            }
            FindViewById<TextView>(Resource.Id.textViewHeader).Text = GetString(header);

            // The target duration is in minutes and is present only when the session had one.
            TimeSpan actual = TimeSpan.FromSeconds(Intent.GetDoubleExtra(TrainingActivity.FINISH_EXTRA_ACTUAL_DURATION, 0));
            // Left null when the extra is absent, so GetDurationText gets null rather than zero
            // minutes; an extra of 30 becomes 30 minutes, while the actual duration is read in
            // seconds.
            TimeSpan? target = null;
            if (Intent.HasExtra(TrainingActivity.FINISH_EXTRA_TARGET_DURATION))
                target = TimeSpan.FromMinutes(Intent.GetIntExtra(TrainingActivity.FINISH_EXTRA_TARGET_DURATION, 0));
            FindViewById<TextView>(Resource.Id.textViewDuration).Text =
                GetString(Resource.String.string_duration) + ": " + TrainingFragment.GetDurationText(actual, target);

            // A negative efficiency means it could not be worked out.
            TextView efficiencyView = FindViewById<TextView>(Resource.Id.textViewEfficiency);
            // Defaulting to -1 hides the view when the extra is missing, while a real 0 still
            // shows as "0%".
            int efficiency = Intent.GetIntExtra("efficiency", -1);
            if (efficiency >= 0)
                efficiencyView.Text = GetString(Resource.String.string_efficiency_header) + ": " + efficiency + "%";
            else
                efficiencyView.Visibility = ViewStates.Gone;

            TextView smwtView = FindViewById<TextView>(Resource.Id.textViewSmwt);
            // The walk line appears only when is_smwt is true; its time extra is in seconds, and a
            // missing one is passed as a zero duration.
            if (Intent.GetBooleanExtra("is_smwt", false))
            {
                string text = TrainingFragment.GetDurationText(TimeSpan.FromSeconds(Intent.GetDoubleExtra("smwt_time", 0)), null);
                // Distance is appended only when its extra exists, so a missing distance is not
                // printed as 0.
                if (Intent.HasExtra("smwt_distance"))
                    text += ", " + GetString(Resource.String.string_distance_header) + ": " + Intent.GetIntExtra("smwt_distance", 0);
                smwtView.Text = text;
            }
            else
                smwtView.Visibility = ViewStates.Gone;

            FindViewById<TextView>(Resource.Id.textViewPowerOff).Text = GetString(Resource.String.training_finished_suggest_power_off);

            EditText commentView = FindViewById<EditText>(Resource.Id.commentEditText);
            // The comment is read when OK is pressed, not at creation, so it holds what was typed;
            // leaving the screen any other way sets no result here.
            FindViewById<Button>(Resource.Id.btnOk).Click += (sender, e) =>
            {
                Intent data = new Intent();
                data.PutExtra("comment", commentView.Text);
                SetResult(Result.Ok, data);
                Finish();
            };
        }
    }
}
