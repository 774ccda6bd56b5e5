/*
 * Shows the start buttons for a walk-test session and decides which are visible from the stored
 * course settings. OnViewCreated wires the two buttons to events, marks the view as ready and
 * calls UpdateView once. Callers can run UpdateView again later with fresh settings; it does
 * nothing before the view exists or when the settings are null.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Java.Lang;

namespace ECGSmartTrainer
{
    public class StartSmwtFragment : Fragment
    {
        public StartSmwtFragment() : base(Resource.Layout.start_smwt_fragment)
        {
        }

        /// <summary>
        /// Both events use the same delegate. The planned button passes true and the extra button
        /// passes false, which is how a handler tells them apart.
        /// </summary>
        public event StartSession OnStartSmwt;
        public event StartSession OnStartExtraSmwt;

        /// <summary>
        /// Set in OnViewCreated, so UpdateView, which reads View, does nothing if it is called
        /// before the layout exists.
        /// </summary>
        bool _isViewCreated;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.start_smwt_fragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _isViewCreated = true;

            view.FindViewById<Button>(Resource.Id.btnStartSmwt).Click += delegate
            {
                OnStartSmwt?.Invoke(true);
            };

            view.FindViewById<Button>(Resource.Id.btn_start_extra_smwt).Click += delegate
            {
                OnStartExtraSmwt?.Invoke(false);
            };

            var courseSettings = Repository.GetCourseSettings();
            UpdateView(courseSettings);
        }

        public void UpdateView(CourseSettings cs)
        {
            if (!_isViewCreated)
                return;

            if (cs == null)
                return;

            var btnStart = View.FindViewById<Button>(Resource.Id.btnStartSmwt);
            var btnStartExtraTraining = View.FindViewById<Button>(Resource.Id.btn_start_extra_smwt);

            // For Rehab courses, a planned session shows the start button and an allowed extra
            // session shows the extra button. Each applies only when the server API version is at
            // least the one that can change session type; with an older server, or when neither
            // case holds, both buttons stay hidden.
            if (cs.CourseType == CourseType.Rehab)
            {
                if (Course.IsTherePlannedSessionForToday())
                {
                    if (Course.ServerApiVersion >= Course.API_VERSION_WHICH_CAN_CHANGE_SESSION_TYPE)
                    {
                        btnStart.Visibility = ViewStates.Visible;
                        btnStartExtraTraining.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        btnStart.Visibility = ViewStates.Gone;
                        btnStartExtraTraining.Visibility = ViewStates.Gone;
                    }
                }
                else if (Course.CanStartExtraSessionToday())
                {
                    if (Course.ServerApiVersion >= Course.API_VERSION_WHICH_CAN_CHANGE_SESSION_TYPE)
                    {
                        btnStart.Visibility = ViewStates.Gone;
                        btnStartExtraTraining.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        btnStart.Visibility = ViewStates.Gone;
                        btnStartExtraTraining.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    btnStart.Visibility = ViewStates.Gone;
                    btnStartExtraTraining.Visibility = ViewStates.Gone;
                }

            }
            else
            {
                // Because && binds tighter than ||, the start button shows for a Telemetry course
                // on a new enough server, or for any offline course. The extra button's visibility
                // is not changed in this branch.
                btnStart.Visibility = (cs.CourseType == CourseType.Telemetry && Course.ServerApiVersion >= Course.API_VERSION_WHICH_CAN_CHANGE_SESSION_TYPE ||
                    cs.IsOffline) ? ViewStates.Visible : ViewStates.Gone;
            }
        }
    }
}
