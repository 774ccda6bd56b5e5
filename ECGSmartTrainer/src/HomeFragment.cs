using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Home tab. Hosts the session and 6MWT start panels, makes the chosen session the active
    /// one and opens PreparingActivity, and asks CancelOrPostponeReasonActivity for a reason
    /// before today's session is cancelled or postponed.
    /// </summary>
    public class HomeFragment : Fragment
    {
        private StartTrainingFragment _startTrainingFragment;
        private StartSmwtFragment _startSmwtFragment;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.home_fragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _startTrainingFragment = new StartTrainingFragment();
            _startTrainingFragment.OnStartSession += StartTrainingFragment_OnStartSession;
            _startTrainingFragment.OnStartExtraSession += StartTrainingFragment_OnStartSession;
            _startTrainingFragment.OnCancelSession += StartTrainingFragment_OnCancelSession;
            _startTrainingFragment.OnPostponeSession += StartTrainingFragment_OnPostponeSession;

            _startSmwtFragment = new StartSmwtFragment();
            _startSmwtFragment.OnStartSmwt += StartSmwtFragment_OnStartSmwt;
            _startSmwtFragment.OnStartExtraSmwt += StartSmwtFragment_OnStartSmwt;

            ChildFragmentManager.BeginTransaction()
                .Replace(Resource.Id.start_training_container, _startTrainingFragment)
                .Replace(Resource.Id.start_smwt_container, _startSmwtFragment)
                .Commit();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Coming back from a session or the reason screen, today's plan may have changed.
            // Trainings made for starts that never began (recording clears their flag) are dropped
            // first, so the buttons do not offer them.
            Course.DeleteTemporaryTrainings();
            UpdateView();
        }

        private void UpdateView()
        {
            CourseSettings cs = Repository.GetCourseSettings();
            _startTrainingFragment?.UpdateView(cs);
            _startSmwtFragment?.UpdateView(cs);
        }

        private void StartTrainingFragment_OnStartSession(bool isPlanned)
        {
            StartPreparing(isPlanned, false);
        }

        private void StartSmwtFragment_OnStartSmwt(bool isPlanned)
        {
            StartPreparing(isPlanned, true);
        }

        /// <summary>
        /// TrainingController takes the session to record from the active training id, so the
        /// chosen session is stored there before preparation starts. A planned start takes its
        /// session from TryGetPlannedTraining, which for a Rehab course first marks overdue sessions
        /// missed; a Rehab session also gets the type the user picked. An extra start, and a 6MWT
        /// outside a Rehab plan, gets a new temporary training.
        /// </summary>
        private void StartPreparing(bool isPlanned, bool isSmwt)
        {
            CourseSettings cs = Repository.GetCourseSettings();
            if (cs == null)
                return;

            // Trainings made for earlier starts that never began are dropped, with the active id
            // that may still point at one of them.
            Course.DeleteTemporaryTrainings();
            Course.ResetPlannedTraining();

            Training training;
            if (isPlanned && cs.CourseType == CourseType.Rehab)
            {
                training = Course.TryGetPlannedTraining();
                if (training != null)
                {
                    bool plannedAsSmwt = training.TrainingType == (int)TrainingTypes.Walk6minTraining;
                    if (isSmwt)
                        training.TrainingTypeChange = plannedAsSmwt ? Training.SessionTypeChange.NoChange : Training.SessionTypeChange.ConvertTo6MWT;
                    else
                        training.TrainingTypeChange = plannedAsSmwt ? Training.SessionTypeChange.ConvertToOrdinary : Training.SessionTypeChange.NoChange;
                }
            }
            else if (isSmwt)
                training = Course.CreateNewSmwt(cs);
            else if (isPlanned)
                training = Course.TryGetPlannedTraining();
            else
                training = Course.CreateNewTraining(cs, true);

            // Deleting the temporary trainings can take away the session the buttons were
            // shown for; the buttons then show what is left.
            if (training == null)
            {
                UpdateView();
                return;
            }

            // CreateNewSmwt and the type change leave their changes unsaved.
            Repository.SaveTraining(training);
            Course.MakeTheSessionPlanned(training);

            StartActivity(new Intent(Context, typeof(PreparingActivity)));
        }

        private void StartTrainingFragment_OnCancelSession()
        {
            AskReason(ChangeSheduleAction.Cancel);
        }

        private void StartTrainingFragment_OnPostponeSession()
        {
            AskReason(ChangeSheduleAction.Postpone);
        }

        /// <summary>
        /// The action doubles as the request code, so the result tells which one was asked for.
        /// </summary>
        private void AskReason(ChangeSheduleAction action)
        {
            Intent intent = new Intent(Context, typeof(CancelOrPostponeReasonActivity));
            intent.PutExtra("type", (int)action);
            StartActivityForResult(intent, (int)action);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode != (int)Result.Ok)
                return;

            string comment = data?.GetStringExtra("comment");
            // Both changes need today's session; the checks are the ones that showed the buttons.
            switch ((ChangeSheduleAction)requestCode)
            {
                case ChangeSheduleAction.Cancel:
                    if (Course.CanCancel())
                        Course.DoCancelTodaySession(comment);
                    break;
                case ChangeSheduleAction.Postpone:
                    if (Course.CanPostpone())
                        Course.DoPostponeTodaySession(comment);
                    break;
            }
            UpdateView();
        }
    }
}
