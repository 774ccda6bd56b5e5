/*
 * Shows a screen asking why a schedule entry is postponed or cancelled. The header text follows
 * the action passed in the starting intent, and picking a preset radio option copies its label
 * into the comment field. OK returns the comment text to the caller as the "comment" extra, while
 * Cancel returns a cancelled result with no data.
 */
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Android.App;
using Xamarin.Essentials;
using AndroidX.Fragment.App;

namespace ECGSmartTrainer
{
    [Activity(Label = "CancelOrPostponeReasonActivity")]
    public class CancelOrPostponeReasonActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.content_cancelpostponereason);

            var radioGroup = FindViewById<RadioGroup>(Resource.Id.radioGr);
            radioGroup.CheckedChange += Rg_CheckedChange;

            FindViewById<Button>(Resource.Id.okbtn).Click += Okbtn_Click;
            FindViewById<Button>(Resource.Id.cancelbtn).Click += Cancelbtn_Click;

            TextView tvHeader = FindViewById<TextView>(Resource.Id.header);
            // Reads the action from the "type" extra, using 1 when it is absent; any value not
            // matched below keeps the header text from the layout.
            switch ((ChangeSheduleAction)Intent.GetIntExtra("type", 1))
            {
                case ChangeSheduleAction.Postpone:
                    tvHeader.Text = GetString(Resource.String.tsPostponeReasonHeader);
                    break;
                case ChangeSheduleAction.Cancel:
                    tvHeader.Text = GetString(Resource.String.tssCancelReasonHeader);
                    break;
            }
        }

        private void Cancelbtn_Click(object sender, EventArgs e)
        {
            SetResult(Result.Canceled);
            Finish();
        }

        private void Okbtn_Click(object sender, EventArgs e)
        {
            var editTextComment = FindViewById<TextView>(Resource.Id.commentEditText);

            Intent intent = new Intent();
            // The caller reads the reason from this extra. It holds whatever is in the field, so
            // it may be a preset label, edited text or an empty string.
            intent.PutExtra("comment", editTextComment.Text);

            SetResult(Result.Ok, intent);
            Finish();
        }

        void Rg_CheckedChange(object sender, Android.Widget.RadioGroup.CheckedChangeEventArgs e)
        {
            var editTextComment = FindViewById<TextView>(Resource.Id.commentEditText);

            // e.CheckedId is the view id of the chosen radio button; overwriting the field
            // discards anything typed before the choice.
            RadioButton radioButton = FindViewById<RadioButton>(e.CheckedId);
            editTextComment.Text = radioButton.Text;
        }
    }
}
