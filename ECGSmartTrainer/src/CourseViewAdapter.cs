/*
 * Shows the current course's trainings in a RecyclerView, one card per training, with its date,
 * its status, and either a distance panel or an efficiency and duration panel. The constructor
 * calls UpdateList, which fills trainingList from Repository and sorts it newest first. ItemCount,
 * GetItemViewType, OnBindViewHolder and GetTrainingByIndex all index that same list, so a position
 * means the same training in each of them. UpdateList does not notify the RecyclerView itself, so
 * callers that refresh data must do that. OnCreateViewHolder hands OnClick and OnLongClick to each
 * TrainingViewHolder, which raise ItemClick and ItemLongClick with the tapped position.
 */
using Android.Content.Res;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Views;
using AndroidX.Core.Content;
using Android.App;
using System.Linq;
using Android.Widget;
using Android.Content;

namespace ECGSmartTrainer
{
    public class CourseViewAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View-type codes returned by GetItemViewType; OnCreateViewHolder inflates the same layout
        /// for every code, so they only make RecyclerView recycle holders separately per status
        /// group.
        /// </summary>
        const string TAG = nameof(CourseViewAdapter);
        const int ITEM_PLANNED = 0;
        const int ITEM_COMPLETED = 1;
        const int ITEM_MISSED = 2;
        const int ITEM_CANCELED = 3;
        const int ITEM_COMPLETED_UNFULFILLED_GOALS = 4;
        /// <summary>
        /// Created from the first parent's context in OnCreateViewHolder and reused for every later
        /// row.
        /// </summary>
        LayoutInflater layoutInflater;
        /// <summary>
        /// Sorted snapshot of the trainings on screen; UpdateList replaces it as a whole rather
        /// than editing it in place.
        /// </summary>
        List<Training> trainingList;

        /// <summary>
        /// Overwritten on every OnCreateViewHolder call, so it only ever holds the most recently
        /// inflated row.
        /// </summary>
        View itemView;

        /// <summary>
        /// Both events carry the row position reported by TrainingViewHolder; subscribers can turn
        /// it back into a Training with GetTrainingByIndex.
        /// </summary>
        public event EventHandler<int> ItemClick;
        public event EventHandler<int> ItemLongClick;

        public CourseViewAdapter()
        {
            UpdateList();
        }

        /// <summary>
        /// index is a position in the sorted trainingList; an index outside 0..ItemCount-1 throws
        /// from List indexing.
        /// </summary>
        public Training GetTrainingByIndex(int index)
        {
            return trainingList[index];
        }

        public override int ItemCount => trainingList.Count;

        void OnClick(int position) => ItemClick?.Invoke(this, position);

        void OnLongClick(int position) => ItemLongClick?.Invoke(this, position);

        /// <summary>
        /// Planned and Active map to transparent, and Missed and Canceled to red. A status not
        /// listed returns 0, because new() on int yields zero.
        /// </summary>
        int GetStatusColorResourceId(int position)
        {
            Training model = trainingList[position];
            int colorId = new();
            switch (model.Status)
            {
                case TrainingStatus.Planned:
                    colorId = Resource.Color.transparent;
                    break;
                case TrainingStatus.Active:
                    colorId = Resource.Color.transparent;
                    break;
                // A completed training is colored notAchievedGoal only when IsTrainingGoalsAchived
                // returns NotAchieved; any other result gives grayBlueTrainingText.
                case TrainingStatus.Completed:
                    // Проверка goal/выполнен ли goal  
                    colorId = model.IsTrainingGoalsAchived().Equals(Training.GoalAchievementStatus.NotAchieved) ? Resource.Color.notAchievedGoal : Resource.Color.grayBlueTrainingText;
                    break;
                case TrainingStatus.Missed:
                    colorId = Resource.Color.red;
                    break;
                case TrainingStatus.Canceled:
                    colorId = Resource.Color.red;
                    break;
            }
            return colorId;
        }
        /// <summary>
        /// Active reuses the planned label and Canceled reuses the absent label, so the status text
        /// cannot tell those pairs apart. A status not listed returns 0.
        /// </summary>
        int GetStatusTextResourseId(int position)
        {
            int resourceId = new();
            TrainingStatus status = trainingList[position].Status;
            switch (status)
            {
                case TrainingStatus.Planned:
                    resourceId = Resource.String.trainingStatus_planed;
                    break;
                case TrainingStatus.Active:
                    resourceId = Resource.String.trainingStatus_planed;
                    break;
                case TrainingStatus.Completed:
                    resourceId = Resource.String.trainingStatus_complited;
                    break;
                case TrainingStatus.Missed:
                    resourceId = Resource.String.trainingStatus_absent;
                    break;
                case TrainingStatus.Canceled:
                    resourceId = Resource.String.trainingStatus_absent;
                    break;
            }
            return resourceId;

        }

        /// <summary>
        /// Holders are recycled, so each view this method touches has to be set or hidden on every
        /// bind. Otherwise it would keep content from the training it showed before.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            Training model = trainingList[position];
            TrainingViewHolder TVholder = (TrainingViewHolder)holder;
            // A completed training is dated by when it actually started; any other training by its
            // planned Date. When date is null, DateView is not assigned.
            DateTime? date = model.Status.Equals(TrainingStatus.Completed) ? model.DateStart : model.Date;
            string datePattern = AppResources.Get(Application.Context, Resource.String.training_dataFormat);
            if (date.HasValue)
            {
                // datePattern receives the date as argument 0; day 5 of month 3 renders as "05.03"
                // followed by the current culture's abbreviated day name.
                TVholder.DateView.Text = String.Format(datePattern, ((DateTime)date).ToString("dd.MM ddd"));
            }
            TVholder.StatusView.Text = Application.Context.GetString(GetStatusTextResourseId(position));
            // The status color is set here, but the Is6MWT branch below overrides it for completed
            // trainings of that kind.
            TVholder.StatusView.SetTextColor(new Color(ContextCompat.GetColor(Application.Context, GetStatusColorResourceId(position))));

            // Both panels are hidden first, and only the panel for a completed training is shown
            // again below.
            TVholder.SMWTInfo.Visibility = ViewStates.Gone;
            TVholder.TrainingInfo.Visibility = ViewStates.Gone;
            if (model.Status.Equals(TrainingStatus.Completed))
            {
                // A result of 1 from Is6MWT selects the distance panel; any other value shows
                // efficiency and duration.
                if (model.Is6MWT().Equals(1))
                {
                    TVholder.SMWTInfo.Visibility = ViewStates.Visible;
                    TVholder.TrainingInfo.Visibility = ViewStates.Gone;
                    TVholder.DistanceView.Text = String.Format("{0} {1}", model.Distance, Application.Context.GetString(Resource.String.sessions_distance_meters));
                    // This replaces the color from GetStatusColorResourceId, so these trainings
                    // show grayBlueTrainingText even when goals were not achieved.
                    TVholder.StatusView.SetTextColor(new Color(ContextCompat.GetColor(Application.Context, Resource.Color.grayBlueTrainingText)));
                }
                else
                {
                    TVholder.TrainingInfo.Visibility = ViewStates.Visible;
                    TVholder.SMWTInfo.Visibility = ViewStates.Gone;

                    // Efficiency set to holder
                    if (model.TrainingEfficiency != null)
                    {
                        // TrainingEfficiency is scaled from a fraction; 0.874 becomes 87.4, which
                        // F0 rounds to "87%". The icon tint follows HeartRateGoalAchived.
                        TVholder.EfficiencyView.Text = String.Format("{0:F0}%", model.TrainingEfficiency * 100);
                        var heartRateGoalStatus = model.HeartRateGoalAchived();

                        if (heartRateGoalStatus.Equals(Training.GoalAchievementStatus.NotAchieved))
                        {
                            TVholder.EffciencyIcon.SetColorFilter(new Color(ContextCompat.GetColor(Application.Context, Resource.Color.notAchievedGoal)));
                        }
                        else
                        {
                            TVholder.EffciencyIcon.SetColorFilter(new Color(ContextCompat.GetColor(Application.Context, Resource.Color.achievedGoal)));
                        }
                    }
                    else
                    {
                        // With no efficiency, a dash is shown and the icon gets the achieved tint.
                        // Both branches set the filter, so a recycled icon never keeps an earlier
                        // tint.
                        TVholder.EfficiencyView.Text = "—";
                        TVholder.EffciencyIcon.SetColorFilter(new Color(ContextCompat.GetColor(Application.Context, Resource.Color.achievedGoal)));
                    }
                    // Duration set to holder
                    string durationText = "—";

                    if (model.DateEnd != null && model.DateStart != null)
                    {
                        // Whole minutes between start and end, truncated toward zero; 47.9 minutes
                        // gives 47. Both ends were checked for null, so .Value cannot throw here.
                        int trainingDuration = (int)((model.DateEnd - model.DateStart).Value.TotalMinutes);
                        // The goal figure appears only when a Duration goal exists and
                        // DurationGoalAchived reports NotAchieved. training_duration_number gets
                        // the actual minutes and model.Duration as arguments 0 and 1; the no_goal
                        // string gets only the minutes.
                        if (model.Duration != null)
                        {
                            var trainingDurationGoalStatus = model.DurationGoalAchived();
                            if (trainingDurationGoalStatus.Equals(Training.GoalAchievementStatus.NotAchieved))
                            {
                                durationText = String.Format($"{Application.Context.GetString(Resource.String.training_duration_number)}", trainingDuration, model.Duration);
                            }
                            else
                            {
                                durationText = String.Format($"{Application.Context.GetString(Resource.String.training_duration_number_no_goal)}", trainingDuration);
                            }
                        }
                        else
                        {
                            durationText = String.Format($"{Application.Context.GetString(Resource.String.training_duration_number_no_goal)}", trainingDuration);
                        }

                    }
                    TVholder.DurationView.Text = durationText;

                    // The icon tint comes from DurationGoalAchived whether or not the dates or
                    // Duration are set, so the dash text can appear with either tint.
                    var trainingDurationGoalAchievStatus = model.DurationGoalAchived();
                    if (trainingDurationGoalAchievStatus.Equals(Training.GoalAchievementStatus.NotAchieved))
                    {
                        TVholder.DurationIcon.SetColorFilter(new Color(ContextCompat.GetColor(Application.Context, Resource.Color.notAchievedGoal)));
                    }
                    else
                    {
                        TVholder.DurationIcon.SetColorFilter(new Color(ContextCompat.GetColor(Application.Context, Resource.Color.achievedGoal)));
                    }
                }
                // Only completed trainings set TimeView. It shows the date in local time as HH:mm,
                // for example "14:05", inside the same datePattern used for DateView.
                TVholder.TimeView.Text = date == null ? "" : string.Format(datePattern, ((DateTime)date).ToLocalTime().ToString("HH:mm"));
            }

            // The null check lets a layout without the not-uploaded block still bind. The block is
            // visible only while Repository reports changesets for this Guid and the course
            // settings are not offline.
            if (TVholder.NotUploadedStatus != null)
            {
                TVholder.NotUploadedStatus.Visibility = Repository.SessionHasChangesets(model.Guid) && !Repository.GetCourseSettings().IsOffline ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// viewType is not consulted; every row gets the same layout, with taps routed through
        /// OnClick and OnLongClick.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (layoutInflater == null)
            {
                layoutInflater = LayoutInflater.From(parent.Context);
            }

            itemView = layoutInflater.Inflate(Resource.Layout.trainig_list_item, null, false);

            return new TrainingViewHolder(itemView, OnClick, OnLongClick);
        }

        /// <summary>
        /// Completed trainings are split by IsTrainingGoalsAchived, as in GetStatusColorResourceId;
        /// Active and any unlisted status fall back to ITEM_PLANNED.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            Training model = trainingList[position];
            switch (model.Status)
            {
                case TrainingStatus.Planned:
                    return ITEM_PLANNED;
                case TrainingStatus.Active:
                    return ITEM_PLANNED;
                case TrainingStatus.Completed:
                    return model.IsTrainingGoalsAchived() == Training.GoalAchievementStatus.NotAchieved ? ITEM_COMPLETED_UNFULFILLED_GOALS : ITEM_COMPLETED;
                case TrainingStatus.Missed:
                    return ITEM_MISSED;
                case TrainingStatus.Canceled:
                    return ITEM_CANCELED;
                default:
                    return ITEM_PLANNED;
            }
        }

        /// <summary>
        /// Получение списка отображаемых элементов
        /// </summary>
        public void UpdateList()
        {
            // Rebuilds trainingList from the course's link status and course type, then sorts it;
            // it runs once from the constructor and again whenever a caller needs fresh data.
            CourseLinkStatus linkStatus = Course.GetCourseLinkStatus();

            // При отвязанном курсе CurrentTrainingsList, TrainingResultsList, AvailableTrainings = null,
            // поэтому лучше использовать внутреннюю переменную
            if (linkStatus.Equals(CourseLinkStatus.NotLinked))
            {
                // Returning before the sort leaves an empty list, so ItemCount becomes 0.
                trainingList = new List<Training>();
                return;
            }

            // Rehab courses list every training; Telemetry and SingleSession list only completed
            // ones. Any other course type leaves trainingList as it was before this call.
            switch (Repository.GetCourseSettings().CourseType)
            {
                case CourseType.Rehab:
                    trainingList = Repository.GetTrainings();
                    break;
                case CourseType.Telemetry:
                    trainingList = Repository.GetTrainings().FindAll(t => t.Status == TrainingStatus.Completed);
                    break;
                case CourseType.SingleSession:
                    trainingList = Repository.GetTrainings().FindAll(t => t.Status == TrainingStatus.Completed);
                    break;
            }
            // sort all by date
            trainingList = trainingList.OrderByDescending(t =>
            {
                // Sorting is newest first. The key is the same date OnBindViewHolder shows:
                // DateStart for completed trainings, falling back to Date when DateStart is null,
                // and Date for all others. Null keys compare lowest, so undated trainings go last;
                // a training started on day 10 lists above one planned for day 8.
                if (!t.Status.Equals(TrainingStatus.Completed))
                {
                    return t.Date;
                }
                else
                {
                    var dateStart = t.DateStart;
                    return dateStart == null ? t.Date : dateStart;
                }
            }).ToList();
        }
    }
}
