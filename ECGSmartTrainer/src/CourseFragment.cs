/*
 * Shows the course screen: a RecyclerView of trainings plus labels for the course status, end date
 * and completed-training count, filled from Repository and Course in OnViewCreated. For a linked
 * course it observes the unique "dalnodex_changelog" work and syncs on open and on
 * pull-to-refresh. SyncCourseData races Course.SyncCourseAsync against a 15-second delay, handles
 * a lost token by clearing the course and refreshing MainActivity, then updates the end date and
 * reloads the adapter. Item clicks open details only for completed trainings, and long clicks
 * renew queued changelog work. The swipe and worker handlers are detached in OnDestroyView.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.Work;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ECGSmartTrainer
{
    public class CourseFragment : Fragment
    {
        RecyclerView recyclerView;
        LinearLayoutManager layoutManager;
        CourseViewAdapter viewAdapter;
        SwipeRefreshLayout swipeRefresh;
        /// <summary>
        /// Created only for a linked course and null otherwise, which OnDestroyView checks before
        /// unsubscribing.
        /// </summary>
        ChangelogWorkerObserver workerObserver;
        /// <summary>
        /// Written at view creation and rewritten by SyncCourseData after each successful sync of a
        /// Rehab course.
        /// </summary>
        TextView courseEndDate;

        const string TAG = "CourseFragment";

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.course_view, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            layoutManager = new LinearLayoutManager(Context);
            recyclerView.SetLayoutManager(layoutManager);

            viewAdapter = new CourseViewAdapter();
            viewAdapter.ItemClick += ViewAdapter_OnItemClick;
            viewAdapter.ItemLongClick += ViewAdapter_ItemLongClick;

            recyclerView.SetAdapter(viewAdapter);
            // Spacing between list items comes from a dimension resource, and the float pixel
            // value is truncated to int.
            SpacingItemDecorator itemDecorator = new SpacingItemDecorator((int)Resources.GetDimension(Resource.Dimension.rv_item_decorator_height));
            recyclerView.AddItemDecoration(itemDecorator);

            courseEndDate = view.FindViewById<TextView>(Resource.Id.course_end_date);
            var courseLinkStatus = Course.GetCourseLinkStatus();

            // An unlinked course shows the "not actual" label and returns early, so swipeRefresh
            // is never looked up or hooked, workerObserver stays null, and neither the list nor
            // the counter is filled here.
            if (courseLinkStatus.Equals(CourseLinkStatus.NotLinked))
            {
                courseEndDate.Text = this.Activity.GetString(Resource.String.course_label_date_not_actual);
                return;
            }

            // A null course skips the labels and the counter, but the sync below still runs for a
            // linked course.
            var course = Repository.GetCourseSettings();
            if (course != null)
            {
                var courseDaysLeft = view.FindViewById<TextView>(Resource.Id.course_days_left);
                // An offline course hides the end date and loads the list straight from the
                // repository, with no sync.
                if (course.IsOffline)
                {
                    courseDaysLeft.Text = this.Activity.GetString(Resource.String.course_label_status_offline);
                    courseEndDate.Visibility = ViewStates.Gone;
                    UpdateTrainingsList();
                }
                else
                {
                    courseDaysLeft.Text = String.Format(this.Activity.GetString(Resource.String.course_label_status_remained_value), course.Id);
                    switch (course.CourseType)
                    {
                        case CourseType.Rehab:
                            // The dash stays when there are no trainings or no CloseDate;
                            // otherwise CloseDate is converted to local time, e.g. 5 March gives
                            // "05.03".
                            string dateStr = "—";
                            if (Repository.GetTrainigsCount() > 0)
                            {
                                if (course.CloseDate != null)
                                {
                                    dateStr = String.Format(this.Activity.GetString(Resource.String.course_label_end_until), ((DateTime)course.CloseDate).ToLocalTime().ToString("dd.MM"));
                                }
                            }
                            courseEndDate.Text = String.Format(this.Activity.GetString(Resource.String.course_label_end_x_value), dateStr);
                            break;
                        // Course types not listed in this switch leave the end-date label as it
                        // is.
                        case CourseType.Telemetry:
                            courseEndDate.Text = this.Activity.GetString(Resource.String.course_label_end_indefinite);
                            break;
                        case CourseType.SingleSession:
                            courseEndDate.Text = this.Activity.GetString(Resource.String.course_label_end_single);
                            break;
                    }
                }
            }

            swipeRefresh = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefresh);
            swipeRefresh.Refresh += SwipeRefresh_Refresh;

            // Sync and observation run only for Linked; other statuses that are not NotLinked
            // reach here but skip them.
            if (courseLinkStatus.Equals(CourseLinkStatus.Linked))
            {
                workerObserver = new ChangelogWorkerObserver();
                workerObserver.workFinishedSuccessfully += WorkerObserver_workFinishedSuccessfully;
                // The fragment is the lifecycle owner, so updates arrive only while it is active
                // and each success reloads the list.
                WorkManager.GetInstance(Context).GetWorkInfosForUniqueWorkLiveData("dalnodex_changelog")
                    .Observe(this, workerObserver);
                // SyncCourseData is async void, so control comes back at its first await and
                // Refreshing is reset right after the call, not when the sync finishes.
                swipeRefresh.Refreshing = true;
                SyncCourseData();
                swipeRefresh.Refreshing = false;
            }

            if (course != null)
            {
                if (course.CourseType.Equals(CourseType.Rehab))
                {
                    // The counter shows completed against total trainings, e.g. 3 completed of 10
                    // is formatted with (3, 10).
                    var trainingsList = Repository.GetTrainings();
                    int trainingsCount = trainingsList.Count;
                    int completedCount = trainingsList.FindAll(t => t.Status == TrainingStatus.Completed).Count;
                    var textViewTrainingsCounterFormat = view.FindViewById<TextView>(Resource.Id.tv_trainings_couter_format);
                    textViewTrainingsCounterFormat.Visibility = ViewStates.Visible;
                    textViewTrainingsCounterFormat.Text = String.Format(this.Activity.GetString(Resource.String.course_label_format_trainings_value), completedCount, trainingsCount);
                }
            }
        }

        void WorkerObserver_workFinishedSuccessfully(object sender, EventArgs e)
        {
            UpdateTrainingsList();
        }

        /// <summary>
        /// The pull gesture syncs only a linked course, and the indicator is cleared as soon as
        /// SyncCourseData yields.
        /// </summary>
        void SwipeRefresh_Refresh(object sender, EventArgs e)
        {
            if (Course.GetCourseLinkStatus().Equals(CourseLinkStatus.Linked))
            {
                SyncCourseData();
            }

            swipeRefresh.Refreshing = false;
        }

        private async void SyncCourseData()
        {
            // Guards against running after the fragment is detached, since the method uses
            // Activity, Context and Resources.
            if (!this.IsAdded)
                return;

            // Without a network connection nothing is synced and the list is not reloaded.
            if (WebHelper.IsNetworkConnected())
            {
                try
                {
                    // The token reaches SyncCourseAsync and is cancelled only when the timeout
                    // wins.
                    CancellationTokenSource cts = new CancellationTokenSource();
                    var ct = cts.Token;
                    var task = Course.SyncCourseAsync(ct);

                    // WhenAny yields whichever task finishes first; if the sync is not done within
                    // 15000 ms the delay wins and the else branch cancels it.
                    if (task == await Task.WhenAny(task, Task.Delay(15000)))
                    {
                        // The task is already complete here, so awaiting it just yields the result
                        // or rethrows its exception into the catch below.
                        var result = await task;
                        // On a lost token the user is told, the course is cleared and MainActivity
                        // refreshes its preferences and navigation; the code then goes on to
                        // re-read the settings.
                        if (result.Code == Course.SyncResultCode.TokenLost)
                        {
                            AlertDialog.Builder builderAccept = new AlertDialog.Builder(Context);
                            builderAccept.SetTitle(this.Resources.GetText(Resource.String.label_message));
                            builderAccept.SetMessage(this.Activity.GetString(Resource.String.course_label_message_courselost));
                            builderAccept.SetPositiveButton(Resources.GetText(Resource.String.label_ok), (senderAlert, args) => { });

                            Android.App.Dialog dialog = builderAccept.Create();
                            dialog.Show();

                            Course.ClearCourse(false, true);

                            (Activity as MainActivity)!.UpdatePreferences();
                            (Activity as MainActivity)!.UpdateNavigation();
                            (Activity as MainActivity)!.UpdateNavSwitch();
                        }

                        // Settings are read again because the sync may have changed CloseDate;
                        // unlike OnViewCreated, the trainings count is not checked here.
                        var course = Repository.GetCourseSettings();

                        if ((course != null) && (course.CourseType == CourseType.Rehab))
                        {
                            string dateStr = "—";
                            if (course.CloseDate != null)
                            {
                                dateStr = String.Format(this.Activity.GetString(Resource.String.course_label_end_until), ((DateTime)course.CloseDate).ToLocalTime().ToString("dd.MM"));
                            }
                            courseEndDate.Text = String.Format(this.Activity.GetString(Resource.String.course_label_end_x_value), dateStr);
                        }
                    }
                    else
                    {
                        cts.Cancel();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a faulted sync task, is only written to the console
                    // and the list is still reloaded below.
                    Console.Write(ex);
                }

                // Reached after success, timeout or exception, as long as the network was
                // connected.
                UpdateTrainingsList();
            }
        }

        private void UpdateTrainingsList()
        {
            // The adapter reloads its data first, then the whole list is redrawn.
            viewAdapter?.UpdateList();
            viewAdapter?.NotifyDataSetChanged();
        }

        void ViewAdapter_OnItemClick(object sender, int position)
        {
            var training = viewAdapter.GetTrainingByIndex(position);
            // Only completed trainings open DetailsActivity, with their Id passed as the
            // TRAINING_ID extra.
            if (training.Status != TrainingStatus.Completed)
            {
                return;
            }

            Intent intent = new Intent(Context, typeof(DetailsActivity));
            intent.PutExtra("TRAINING_ID", training.Id);

            StartActivity(intent);
        }

        private void ViewAdapter_ItemLongClick(object sender, int position)
        {
            // Acts only when the session has pending changesets and the course is not offline;
            // then it shows a toast and cancels and renews the queued changelog work.
            if (Repository.SessionHasChangesets(viewAdapter.GetTrainingByIndex(position).Guid) && !Repository.GetCourseSettings().IsOffline)
            {
                Toast.MakeText(Context, Resource.String.training_label_reject_all_changes, ToastLength.Short).Show();

                ChangelogWorker.CancelWorksInQueueAndRenewWorkers();
            }
        }

        public override void OnDestroyView()
        {
            // swipeRefresh is null when OnViewCreated returned early for an unlinked course.
            if (swipeRefresh != null)
                swipeRefresh.Refresh -= SwipeRefresh_Refresh;

            if (workerObserver != null)
                workerObserver.workFinishedSuccessfully -= WorkerObserver_workFinishedSuccessfully;

            base.OnDestroyView();
        }
    }
}
