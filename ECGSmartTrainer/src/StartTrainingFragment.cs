/*
 * Shows start, extra-start, cancel and postpone buttons for a training session and sets which are
 * visible from the course settings. OnViewCreated subscribes each button to raise its event, marks
 * the view as ready and runs UpdateView with the stored settings; callers may run UpdateView again
 * later. The start events carry true for the planned session and false for the extra one, while
 * cancel and postpone carry no data.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using System;
using Xamarin.Essentials;
using static Android.Icu.Text.CaseMap;

namespace ECGSmartTrainer
{
    public class StartTrainingFragment : Fragment
    {
        public StartTrainingFragment() : base(Resource.Layout.start_training_fragment)
        {
        }

        public event CancelTraining OnCancelSession;
        public event CancelTraining OnPostponeSession;
        public event StartSession OnStartSession;
        public event StartSession OnStartExtraSession;

        /// <summary>
        /// Lets UpdateView skip its work until OnViewCreated has run.
        /// </summary>
        bool _isViewCreated;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.start_training_fragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _isViewCreated = true;

            view.FindViewById<Button>(Resource.Id.btnStartSession).Click += delegate
            {
                OnStartSession?.Invoke(true);
            };

            view.FindViewById<Button>(Resource.Id.btn_start_extra_training).Click += delegate
            {
                OnStartExtraSession?.Invoke(false);
            };

            view.FindViewById<Button>(Resource.Id.btnCancel).Click += delegate
            {
                OnCancelSession?.Invoke();
            };

            view.FindViewById<Button>(Resource.Id.btnPostpone).Click += delegate
            {
                OnPostponeSession?.Invoke();
            };


            var courseSettings = Repository.GetCourseSettings();
            UpdateView(courseSettings);
        }

        /// <summary>
        /// Parameterless delegate shared by the cancel and postpone events.
        /// </summary>
        public delegate void CancelTraining();

        public void UpdateView(CourseSettings cs)
        {
            if (!_isViewCreated)
                return;

            // Also requires View and Context, since both are used below to find the buttons and
            // load strings.
            if (this.View == null || this.Context == null)
                return;

            if (cs == null)
                return;

            var btnStart = View.FindViewById<Button>(Resource.Id.btnStartSession);
            var btnStartExtraTraining = View.FindViewById<Button>(Resource.Id.btn_start_extra_training); 
            var btnCancel = View.FindViewById<Button>(Resource.Id.btnCancel);
            var btnPostpone = View.FindViewById<Button>(Resource.Id.btnPostpone);

            if (cs.CourseType == CourseType.Rehab)
            {
                // A planned session today can always be started. Postpone and cancel appear only
                // when Course permits each, and the extra button stays hidden.
                if (Course.IsTherePlannedSessionForToday())
                {
                    btnPostpone.Visibility = Course.CanPostpone() ? ViewStates.Visible : ViewStates.Gone;
                    btnCancel.Visibility = Course.CanCancel() ? ViewStates.Visible : ViewStates.Gone;
                    btnStart.Visibility = ViewStates.Visible;
                    btnStartExtraTraining.Visibility = ViewStates.Gone;
                }
                else if (Course.CanStartExtraSessionToday())
                {
                    btnPostpone.Visibility = ViewStates.Gone;
                    btnStart.Visibility = ViewStates.Gone;
                    btnStartExtraTraining.Visibility = ViewStates.Visible;
                    btnCancel.Visibility = ViewStates.Gone;

                    // Only the extra button is offered here, and the message view is set to the
                    // dashboard_no_more_sessions string.
                    View.FindViewById <TextView>(Resource.Id.tvDoExtraSession).Text = Context.GetString(Resource.String.dashboard_no_more_sessions);
                }
                else
                {
                    // No session is planned and no extra session is allowed, so every button is
                    // hidden.
                    btnPostpone.Visibility = ViewStates.Gone;
                    btnStart.Visibility = ViewStates.Gone;
                    btnStartExtraTraining.Visibility = ViewStates.Gone;
                    btnCancel.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                // Non-Rehab courses offer only a plain start, with the button relabelled from the
                // start_new_session_text string. Cancel, postpone and extra are hidden.
                btnStart.Text = GetText(Resource.String.start_new_session_text);
                btnPostpone.Visibility = ViewStates.Gone;
                btnStart.Visibility = ViewStates.Visible;
                btnStartExtraTraining.Visibility = ViewStates.Gone;
                btnCancel.Visibility = ViewStates.Gone ;
            }
        }
    }
}
