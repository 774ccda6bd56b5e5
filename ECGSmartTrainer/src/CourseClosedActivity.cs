using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Tells the patient after a session that the course has been closed by the clinic. OK returns
    /// Result.Ok; the caller then clears the course.
    /// </summary>
    [Activity(Label = "CourseClosedActivity")]
    public class CourseClosedActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_course_closed);

            FindViewById<TextView>(Resource.Id.textViewHeader).Text = GetString(Resource.String.string_course_closed_header);
            FindViewById<TextView>(Resource.Id.txtMessage).Text = GetString(Resource.String.string_course_closed_comment);
            FindViewById<Button>(Resource.Id.btnOk).Click += (sender, e) =>
            {
                SetResult(Result.Ok);
                Finish();
            };
        }
    }
}
