/*
 * Shows one training's details and offers actions on it: sharing its ECG file with a text summary,
 * uploading the ECG again, and editing the comment. The training comes from SetTraining, or from
 * the Repository by saved id in OnCreate after recreation. OnViewCreated fills every field and
 * wires every button only when a training is present, so SetTraining has to run before the view is
 * created. The menu button shows or hides action labels held in additionalActionsList. Each action
 * first hides the menu, and the comment editor uses IsCourseOffline, which OnViewCreated sets, to
 * decide whether to queue a changeset for upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AndroidX.Core.Content;
using SkiaSharp;
using MelraVex.DalvaLix.AnalysisOfECGEpisodes;
using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Content;
using Android.Net;
using Microcharts;
using Microcharts.Droid;
using Android.Util;
using Google.Android.Material.Dialog;
using Android.Views.InputMethods;
using Java.IO;
using Newtonsoft.Json;

namespace ECGSmartTrainer
{
    public class DetailsFragment : Fragment
    {
        /// <summary>
        /// Set by SetTraining or restored in OnCreate; while it is null, OnViewCreated leaves the
        /// layout as inflated and wires no buttons.
        /// </summary>
        private Training training;

        const string TAG = "DetailsFragment";

        /// <summary>
        /// The bundle stores the local training.Id under this key, and OnCreate reads it back with
        /// -1 as the "absent" default.
        /// </summary>
        const string TRAINING_DATA_KEY = "TRAINING_DATA_KEY";

        TextView textViewID;
        TextView textViewDate;
        TextView textViewDuration;
        TextView textViewComment;
        TextView textViewRangeHR;
        TextView textViewAverageHR;
        TextView textViewActualTimeInterval;
        TextView textViewDetailsPulseInRange;
        TextView textViewDistance;
        TextView textViewStepRate;

        TextView commentTextView;
        TextView noCommentView;
        RecyclerView trainingEventsView;

        EventsViewAdapter viewAdapter;

        RelativeLayout shareECGLabel;

        RelativeLayout uploadECGLabel;

        RelativeLayout editCommentLabel;

        RelativeLayout geoDistanceLayout;

        LinearLayout detailsEventsLayout;

        ChartView chartView;

        /// <summary>
        /// True when the training has an ECG file name; it decides whether the reupload button is
        /// wired and which labels the menu shows.
        /// </summary>
        bool ShowEcgActions;
        /// <summary>
        /// Read from the course settings in OnViewCreated; EditComment reuses it to skip building
        /// and queuing a changeset when the course is offline.
        /// </summary>
        bool IsCourseOffline;

        Button reuploadECGBtn;

        Button shareECGBtn;

        Button editCommentBtn;

        private Button menuBtn;
        private bool isMenuOpen = false;
        /// <summary>
        /// Each pair holds an action label and a dimension resource id for how far ShowMenu moves
        /// that label up; ShowMenu and HideMenu walk it in order.
        /// </summary>
        private List<(View, int)> additionalActionsList = new List<(View, int)>();

        public DetailsFragment() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (savedInstanceState != null)
            {
                // Ids start at 0, so the -1 default means no training was saved and the field
                // stays null.
                int id = savedInstanceState.GetInt(TRAINING_DATA_KEY, -1);
                if (id > -1)
                {
                    training = Repository.GetTraining(id);
                }
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The id is saved only when a training has been set, either through SetTraining before
            // the fragment is shown or restored in OnCreate.
            if (training != null)
            {
                outState.PutInt(TRAINING_DATA_KEY, training.Id);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.details_fragment, container, false);
        }

        /// <summary>
        /// Computes a time-weighted mean heart rate from the JSON rhythmogram, giving each interval
        /// the heart rate at its end. For timeValues [0,10,30] and hrValues [80,90,120], the
        /// intervals are 10 at 90 and 20 at 120, so (900+2400)/30 = 110. It returns -1 for a null
        /// or empty string or for fewer than two samples, and callers show a dash for any result
        /// that is not positive.
        /// </summary>
        private static int CalculateAverageHR(string rhythmogram)
        {
            if (string.IsNullOrEmpty(rhythmogram))
            {
                return -1;
            }

            var data = JsonConvert.DeserializeObject<HRData>(rhythmogram);

            if (data.hrValues.Count < 2)
            {
                return -1;
            }

            double amount = 0;
            double totalTime = 0;
            // Starts at 1 because each step needs the previous time; the first heart-rate value
            // only marks the start and carries no weight.
            for (int i = 1; i < data.hrValues.Count; i++)
            {
                var timeInterval = data.timeValues[i] - data.timeValues[i - 1];
                totalTime += timeInterval;
                amount += timeInterval * data.hrValues[i];
            }
            amount /= totalTime;

            // Rounds half up, so a mean of 72.5 gives 73 and 72.4 gives 72.
            return (int)Math.Floor(amount + 0.5);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            textViewID = view.FindViewById<TextView>(Resource.Id.details_id);
            textViewDate = view.FindViewById<TextView>(Resource.Id.details_date);
            textViewDuration = view.FindViewById<TextView>(Resource.Id.details_duration);
            textViewActualTimeInterval = view.FindViewById<TextView>(Resource.Id.details_period);
            textViewDetailsPulseInRange = view.FindViewById<TextView>(Resource.Id.details_HR_proportion);
            textViewDistance = view.FindViewById<TextView>(Resource.Id.details_distance);
            textViewStepRate = view.FindViewById<TextView>(Resource.Id.details_stepquantity);
            textViewComment = view.FindViewById<TextView>(Resource.Id.details_comment);
            textViewRangeHR = view.FindViewById<TextView>(Resource.Id.details_HR_range);
            textViewAverageHR = view.FindViewById<TextView>(Resource.Id.details_AvHR_value);
            chartView = view.FindViewById<ChartView>(Resource.Id.details_chart);
            uploadECGLabel = view.FindViewById<RelativeLayout>(Resource.Id.upload_ecg_view);
            shareECGLabel = view.FindViewById<RelativeLayout>(Resource.Id.share_ecg_view);
            editCommentLabel = view.FindViewById<RelativeLayout>(Resource.Id.edit_comment_view);
            geoDistanceLayout = view.FindViewById<RelativeLayout>(Resource.Id.geo_distance_layout);
            detailsEventsLayout = view.FindViewById<LinearLayout>(Resource.Id.details_events_layout);

            // Rebuilt on every view creation so that a recreated view never animates labels from
            // an older view.
            additionalActionsList = new List<(View, int)>();

            // Field filling, chart building and button wiring all depend on a training; without
            // one the menu button keeps its layout visibility.
            if (training != null)
            {
                menuBtn = view.FindViewById<Button>(Resource.Id.menu_btn);
                menuBtn.Click += MenuBtn_Click;
                menuBtn.Visibility = ViewStates.Visible;

                editCommentBtn = view.FindViewById<Button>(Resource.Id.edit_comment_btn);
                editCommentBtn.Click += EditComment;

                shareECGBtn = view.FindViewById<Button>(Resource.Id.share_ecg_btn);
                shareECGBtn.Click += ShareECG;

                // The reupload handler is attached only when there is an ECG file to send again.
                ShowEcgActions = !string.IsNullOrEmpty(training.Filename);
                if (ShowEcgActions)
                {
                    reuploadECGBtn = view.FindViewById<Button>(Resource.Id.reupload_ecg_btn);
                    reuploadECGBtn.Click += ReuploadEcg;
                }

                IsCourseOffline = Repository.GetCourseSettings().IsOffline;

                // With a file and an online course, all three labels stack at three distances.
                // Otherwise the upload label is left out, and share and comment take the first two
                // distances so no gap remains.
                if (ShowEcgActions && !IsCourseOffline)
                {
                    additionalActionsList.Add((uploadECGLabel, Resource.Dimension.ecg_upload_drop_distance));
                    additionalActionsList.Add((shareECGLabel, Resource.Dimension.ecg_share_drop_distance));
                    additionalActionsList.Add((editCommentLabel, Resource.Dimension.edit_comment_drop_distance));
                }
                else
                {
                    additionalActionsList.Add((shareECGLabel, Resource.Dimension.ecg_upload_drop_distance));
                    additionalActionsList.Add((editCommentLabel, Resource.Dimension.ecg_share_drop_distance));
                }


                // An online course shows the server-side TrainingId and an offline course shows
                // the local Id.
                textViewID.Text = (!IsCourseOffline) ? training.TrainingId.ToString() : training.Id.ToString();
                // The "d" format is the short date pattern of the current culture; a null Date
                // leaves the field empty.
                textViewDate.Text = training.Date?.ToLocalTime().ToString("d");
                textViewDuration.Text  = GetDurationText(training);
                if (training.DateStart != null && training.DateEnd != null)
                {
                    textViewActualTimeInterval.Text = 
                        string.Format(
                            "{0:HH:mm} – {1:HH:mm}", 
                            ((DateTime)training.DateStart).ToLocalTime(), 
                            ((DateTime)training.DateEnd).ToLocalTime()
                        );
                }
                // Type 1 relabels the field as the six-minute walk distance and shows Distance;
                // any other type puts StepCount in the same field.
                if (training.TrainingType != null && training.TrainingType == 1)
                {
                    view.FindViewById<TextView>(Resource.Id.details_distance_title).Text =
                        Resources.GetText(Resource.String.detail_distance_6MWT);
                    textViewDistance.Text = training.Distance.ToString();
                }
                else
                {
                    textViewDistance.Text = training.StepCount.ToString();
                }
                // The geo-distance row becomes visible only when that value exists.
                if (training.GeoDistance != null)
                {
                    geoDistanceLayout.Visibility = ViewStates.Visible;
                    view.FindViewById<TextView>(Resource.Id.details_geo_distance).Text = training.GeoDistance.ToString();
                }
                // Steps per minute, rounded down: 3000 steps over 25 minutes gives 120.
                if (training.StepCount != null && training.DateEnd != null && training.DateStart != null)
                {
                    textViewStepRate.Text = 
                        string.Format("{0}", 
                            Math.Floor((double)training.StepCount / 
                                       ((DateTime)training.DateEnd - 
                                        (DateTime)training.DateStart).TotalMinutes));
                }
                textViewComment.Text = training.Description;

                // Six-minute walks hide the heart-rate range and the in-range share.
                if (training.Is6MWT() == 1)
                {
                    view.FindViewById<RelativeLayout>(Resource.Id.details_range_layout).Visibility = ViewStates.Gone;
                    view.FindViewById<RelativeLayout>(Resource.Id.details_pulse_in_range_layout).Visibility = ViewStates.Gone;
                }
                else
                {
                    if (training.HeartRateMin != null && training.HeartRateMax != null)
                    {
                        textViewRangeHR.Text = $"{training.HeartRateMin} – {training.HeartRateMax}";
                    }
                    if (training.TrainingEfficiency != null)
                    {
                        // TrainingEfficiency is a fraction; 0.834 prints as "83%" because F0
                        // rounds to a whole number.
                        textViewDetailsPulseInRange.Text = $"{training.TrainingEfficiency * 100:F0}%";
                    }
                }
                // A result of -1 from CalculateAverageHR shows as a dash.
                var averageHR = CalculateAverageHR(training.Rhytmogram);

                textViewAverageHR.Text = averageHR > 0 ? averageHR.ToString() : "—";

                // The rhythmogram is parsed again here. The chart needs more than two samples, so
                // exactly two samples give an average but no chart.
                if (training.Rhytmogram != null)
                {
                    var data = JsonConvert.DeserializeObject<HRData>(training.Rhytmogram);
                    if (data.hrValues.Count > 2)
                    {
                        var lineColor = SKColor.Parse(AppResources.Get(Context, Resource.Color.colorTangaroa));
                        var pointColor = SKColor.Parse(AppResources.Get(Context, Resource.Color.colorCornflower));
                        var areaColor = SKColor.Parse(AppResources.Get(Context, Resource.Color.colorHRLineChartArea));
                        // A missing maximum becomes Int32.MaxValue and a missing minimum becomes
                        // -1, values no heart rate reaches. The chart's displayed bounds below
                        // fall back to 0 instead.
                        var unacceptableAreaHigh = training.HeartRateMax ?? Int32.MaxValue;
                        var unacceptableAreaLow = training.HeartRateMin ?? -1;

                        var entries = ECGLineChart.CastHRDataToChartEntry(data, lineColor, areaColor, pointColor, unacceptableAreaHigh, unacceptableAreaLow, true);
                        var evaluatedChartView = new ECGLineChart
                        {
                            Margin = 1,
                            Entries = entries,
                            LineMode = LineMode.Straight,
                            PointMode = PointMode.None,
                            IsAnimated = false,
                            LowerHRBound = training.HeartRateMin ?? 0,
                            UpperHRBound = training.HeartRateMax ?? 0,
                            LabelTextSize = 48,
                            RangeTextColor = SKColor.Parse(AppResources.Get(Context, Resource.Color.colorGrey)),
                            BoundaryLinesColor = SKColor.Parse("#D9D9D9"),
                            LineAreaAlpha = 10,
                            ReferenceValues = new int[] { 60, 100, 140 },
                            MaxValue = 170, MinValue = 30
                        };

                        chartView.Chart = evaluatedChartView;
                    }
                }

                commentTextView = view.FindViewById<TextView>(Resource.Id.item_comment);
                noCommentView = view.FindViewById<TextView>(Resource.Id.details_no_comment);

                // With no comment, the comment views keep their state from the layout.
                if (!string.IsNullOrEmpty(training.Comment))
                {
                    ShowTrainingComment();
                }

                // ECGEpisodes is a JSON string, and only strings longer than two characters are
                // used, so an empty array "[]" builds no list.
                if (training.ECGEpisodes != null && training.ECGEpisodes.Length > 2)
                {
                    trainingEventsView = view.FindViewById<RecyclerView>(Resource.Id.events_list);
                    trainingEventsView.SetLayoutManager(new LinearLayoutManager(Context));

                    viewAdapter = new EventsViewAdapter(training.ECGEpisodes, Context);
                    trainingEventsView.SetAdapter(viewAdapter);

                    // The events section appears only when the adapter produced at least one item.
                    if (viewAdapter.ItemCount > 0)
                    {
                        detailsEventsLayout.Visibility = ViewStates.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the two comment views looked up in OnViewCreated, so it may run only after a view
        /// with a training exists; EditComment calls it again after saving.
        /// </summary>
        private void ShowTrainingComment()
        {
            noCommentView.Visibility = ViewStates.Gone;
            commentTextView.Visibility = ViewStates.Visible;
            commentTextView.Text = training.Comment;
        }

        /// <summary>
        /// Joins the actual length of the training and its planned limit with "/". With 1800
        /// seconds between start and end and a Duration of 30, the result is
        /// FormatTrainingTime(1800) + "/" + FormatTrainingTime(1800). Duration is in minutes, hence
        /// the "* 60". If neither part applies, the result is an empty string.
        /// </summary>
        private static string GetDurationText(Training training)
        {
            string trainingDuration = "";
            if (training.DateStart != null)
            {
                if (training.DateEnd != null)
                {
                    trainingDuration = EventsViewAdapter.FormatTrainingTime(
                        (int)((DateTime)training.DateEnd - (DateTime)training.DateStart).TotalSeconds);
                }
            }

            if (training.HasDurationLimit())
            {
                // The slash goes in only when an actual duration was written, so a training
                // without both times shows just the limit.
                if (trainingDuration != "") trainingDuration += "/";

                trainingDuration += EventsViewAdapter.FormatTrainingTime((int)training.Duration * 60);
            }

            return trainingDuration;
        }

        private void MenuBtn_Click(object sender, EventArgs e)
        {
            // isMenuOpen is the only record of menu state, so ShowMenu and HideMenu must both
            // update it.
            if (isMenuOpen)
            {
                HideMenu();
            }
            else
            {
                ShowMenu();
            }
        }

        /// <summary>
        /// Makes each listed label visible and animates it to full opacity while lifting it by its
        /// dimension, measured in pixels.
        /// </summary>
        private void ShowMenu()
        {
            isMenuOpen = true;
            menuBtn.SetBackgroundResource(Resource.Drawable.icon_menu_open);

            additionalActionsList.ForEach(actionView =>
            {
                actionView.Item1.Visibility = ViewStates.Visible;
                actionView.Item1.Animate().Alpha(1f);
                actionView.Item1.Animate().TranslationY(-Resources.GetDimension(actionView.Item2));
            });
        }

        /// <summary>
        /// Reverses ShowMenu by returning each label to no offset and zero opacity, then setting it
        /// Gone. Every action handler calls this first, which also resets isMenuOpen.
        /// </summary>
        private void HideMenu()
        {
            isMenuOpen = false;
            menuBtn.SetBackgroundResource(Resource.Drawable.main_menu_icon);
            
            additionalActionsList.ForEach(actionView =>
            {
                actionView.Item1.Animate().TranslationY(0);
                actionView.Item1.Animate().Alpha(0);
                actionView.Item1.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// An event handler, hence async void. If the session still has changesets waiting to
        /// upload, it sends nothing, shows a message and restarts the changelog workers instead.
        /// </summary>
        private async void ReuploadEcg(Object sender, EventArgs e)
        {
            HideMenu();

            if (training != null && !string.IsNullOrEmpty(training.Filename))
            {
                if (Repository.SessionHasChangesets(training.Guid))
                {
                    Toast.MakeText(Context, Resource.String.changes_not_uploaded_message, ToastLength.Short).Show();
                    ChangelogWorker.CancelWorksInQueueAndRenewWorkers();
                }
                else
                {
                    try
                    {
                        // The progress callback is empty, so no upload progress is shown; success
                        // is reported only when the response is not null.
                        var response = await Course.UploadECG(training.TrainingId,
                            training.Filename, (uploaded, size) => { }, Course.APIKey);

                        if (response != null)
                        {
                            Toast.MakeText(Context, Resource.String.ecg_upload_success, ToastLength.Short).Show();
                        }
                    }
                    catch (Course.ECGUploadException)
                    {
                        // Only ECGUploadException produces a message; any other exception is
                        // caught and ignored.
                        Toast.MakeText(Context, Resource.String.ecg_upload_error, ToastLength.Short).Show();
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Sends up to two content URIs in one ACTION_SEND_MULTIPLE intent, the ECG file when there
        /// is one and a generated text summary. Both go through the same FileProvider authority, so
        /// their paths have to be covered by that provider.
        /// </summary>
        private void ShareECG(Object sender, EventArgs e)
        {
            HideMenu();

            if (training != null)
            {
                try
                {
                    Intent intent = new Intent(Intent.ActionSendMultiple);
                    intent.SetType("text/xml");
                    List<IParcelable> list = new List<IParcelable>();

                    if (!string.IsNullOrEmpty(training.Filename))
                    {
                        var file = new Java.IO.File(training.Filename);
                        var uri = FileProvider.GetUriForFile(Context, Context.PackageName + ".AnalysisVerificationProgressFragment.provider", file);
                        list.Add(uri);
                    }

                    var txtResultFile = CreateTXTResultFile(Context, training);
                    if (txtResultFile != null)
                    {
                        var uri = FileProvider.GetUriForFile(Context, Context.PackageName + ".AnalysisVerificationProgressFragment.provider", txtResultFile);
                        list.Add(uri);
                    }

                    intent.PutParcelableArrayListExtra(Intent.ExtraStream, list);

                    var intentChooser = Intent.CreateChooser(intent, Context.GetString(Resource.String.textview_share_ecg_text));

                    // Any failure while building or starting the chooser is only logged.
                    StartActivity(intentChooser);
                }
                catch (Exception exception)
                {
                    Log.Error(TAG, exception.Message);
                }
            }
        }

        /// <summary>
        /// Opens a dialog with the current comment and saves the new text when it differs. For an
        /// online course it also records the change as a changeset queued for upload.
        /// </summary>
        private void EditComment(Object sender, EventArgs e)
        {
            HideMenu();

            var LayoutBuilder = new MaterialAlertDialogBuilder(this.Context, Resource.Style.MaterialAlertDialogStyle);
            View dialogView = LayoutInflater.Inflate(Resource.Layout.dialog_editcomment_layout, null);
            LayoutBuilder.SetView(dialogView);

            TextView titleText = dialogView.FindViewById<TextView>(Resource.Id.dialog_title);
            titleText.Text = Resources.GetText(Resource.String.textview_comment);

            EditText messageText = dialogView.FindViewById<EditText>(Resource.Id.dialog_message);
            if (messageText != null)
            {
                messageText.Text = training.Comment;

            }

            // Captured by both the OK handler and the dismiss handler, so the keyboard is hidden
            // however the dialog closes.
            var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            var dlg = LayoutBuilder.Show();

            dialogView.FindViewById<Button>(Resource.Id.dialog_ok_btn).Click += (a, c) =>
            {
                imm.HideSoftInputFromWindow(dialogView.WindowToken, 0);

                // Whitespace-only input returns before Dismiss, so the dialog stays open and
                // nothing is saved.
                if (string.IsNullOrWhiteSpace(messageText.Text))
                {
                    return;
                }

                // Text equal to the current comment skips saving, and the dialog is then simply
                // dismissed.
                if (!string.IsNullOrEmpty(messageText.Text) && !messageText.Text.Equals(training.Comment))
                {
                    var builder = new ChangesetBuilder();
                    if (!IsCourseOffline)
                    {
                        // Start runs before the comment is changed and Commit runs after it. The
                        // Id of the committed changeset is handed to ChangelogWorker.
                        builder.Start(training);
                    }

                    training.Comment = messageText.Text;

                    if (!IsCourseOffline)
                    {
                        ChangelogWorker.EnqueueWorker(builder.Commit(training.TrainingId, training.Guid, Course.APIKey).Id);
                    }
                    // The training is saved locally whether the course is online or offline.
                    Repository.SaveTraining(training);
                    ShowTrainingComment();
                }
                dlg?.Dismiss();
            };

            // Hides the keyboard when the dialog closes by any path, including cancel or back.
            dlg.DismissEvent += (f, h) => imm.HideSoftInputFromWindow(messageText.WindowToken, HideSoftInputFlags.NotAlways);

            messageText.FocusableInTouchMode = true;
            messageText.RequestFocus();
            // The keyboard is requested after 200 ms, once the edit text has taken focus.
            messageText.PostDelayed(() =>
            {
                imm.ShowSoftInput(messageText, 0);
            }, 200);
        }

        /// <summary>
        /// Writes a text summary of the training to the app's Personal folder as
        /// COURSE_{CourseId}_TRAINING_{id}.txt, one "label: value" line per field. Only fields that
        /// have values are written. A Java FileWriter opened this way truncates an existing file
        /// with the same name. On an IOException it prints the stack trace and returns null, which
        /// ShareECG treats as no summary.
        /// </summary>
        private static Java.IO.File CreateTXTResultFile(Context mContext, Training mTraining)
        {
            // Falls back to the local Id when TrainingId is 0, so the file name and the ID line
            // always name some training.
            int trainingId = string.IsNullOrEmpty(mTraining.TrainingId.ToString()) || mTraining.TrainingId == 0 ? mTraining.Id : mTraining.TrainingId;
            string filename = $"COURSE_{mTraining.CourseId}_TRAINING_{trainingId}.txt";
            var outputPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            Java.IO.File file = new Java.IO.File(outputPath, filename);

            try
            {
                FileWriter writer = new FileWriter(file);
                writer.Append($"{mContext.GetString(Resource.String.trainingID_textview)}: {trainingId}\n");
                writer.Append($"{mContext.GetString(Resource.String.textview_date)}: {mTraining.Date?.ToLocalTime().ToString("d")}\n");
                if (mTraining.DateStart != null && mTraining.DateEnd != null)
                {
                    writer.Append(
                        $"{mContext.GetString(Resource.String.textview_period)}: {((DateTime)mTraining.DateStart).ToLocalTime().ToString("HH:mm")} - {((DateTime)mTraining.DateEnd).ToLocalTime().ToString("HH:mm")}\n");
                }
                // Uses the same duration text and the same average heart-rate calculation as the
                // screen, so both agree.
                writer.Append($"{mContext.GetString(Resource.String.textview_duration)}: {GetDurationText(mTraining)}\n");
                var averageHR = CalculateAverageHR(mTraining.Rhytmogram);
                writer.Append($"{mContext.GetString(Resource.String.textview_AvHR)}: {(averageHR > 0 ? averageHR.ToString() : "-")}\n");
                if (mTraining.HasHeartRateLimits())
                {
                    writer.Append($"{mContext.GetString(Resource.String.textview_training_HR)}: {mTraining.HeartRateMin} - {mTraining.HeartRateMax}\n");
                }
                if (!string.IsNullOrEmpty(mTraining.Description))
                {
                    writer.Append($"{mContext.GetString(Resource.String.textview_comment)}: {mTraining.Description}\n");
                }
                if (mTraining.TrainingEfficiency != null)
                {
                    writer.Append($"{mContext.GetString(Resource.String.textview_HR_proportion)}: {mTraining.TrainingEfficiency * 100:F0}%\n");
                }

                if (mTraining.StepCount != null)
                {
                    writer.Append($"{mContext.GetString(Resource.String.textview_step_count)}: {mTraining.StepCount}\n");
                }
                if (mTraining.StepCount != null && mTraining.DateEnd != null && mTraining.DateStart != null)
                {
                    writer.Append(
                        $"{mContext.GetString(Resource.String.textview_step_rate)}: {Math.Floor((double)mTraining.StepCount / ((DateTime)mTraining.DateEnd - (DateTime)mTraining.DateStart).TotalMinutes)}\n");
                }
                // The six-minute-walk block writes saturations only when they are positive and
                // blood pressures only when longer than one character; the distance is always
                // written.
                if (mTraining.Is6MWT().Equals(1))
                {
                    if (mTraining.SaturationBefore != null && mTraining.SaturationBefore > 0)
                    {
                        writer.Append($"{mContext.GetString(Resource.String.textview_SaturationBefore)}: {mTraining.SaturationBefore}\n");
                    }
                    if (!string.IsNullOrEmpty(mTraining.BloodPressureBefore) && mTraining.BloodPressureBefore.Length > 1)
                    {
                        writer.Append($"{mContext.GetString(Resource.String.textview_BPBefore)}: {mTraining.BloodPressureBefore}\n");
                    }
                    if (mTraining.SaturationAfter != null && mTraining.SaturationAfter > 0)
                    {
                        writer.Append($"{mContext.GetString(Resource.String.textview_SaturationAfter)}: {mTraining.SaturationAfter}\n");
                    }
                    if (!string.IsNullOrEmpty(mTraining.BloodPressureAfter) && mTraining.BloodPressureAfter.Length > 1)
                    {
                        writer.Append($"{mContext.GetString(Resource.String.textview_BPAfter)}: {mTraining.BloodPressureAfter}\n");
                    }
                    writer.Append($"{mContext.GetString(Resource.String.detail_distance_6MWT)}: {mTraining.Distance}\n");
                }
                if (mTraining.BorgScale != null)
                {
                    writer.Append($"{mContext.GetString(Resource.String.textview_BorgScale)}: {mTraining.BorgScale}\n");
                }

                if (mTraining.ECGEpisodes != null && mTraining.ECGEpisodes.Length > 2)
                {
                    // Episodes are sorted by begin time so the file lists events in the order they
                    // happened.
                    var episodes = JsonConvert.DeserializeObject<List<ECGEpisode>>(mTraining.ECGEpisodes)
                        .OrderBy(i => i.beginTime).ToList();
                    // Names from ECGEpisodeTypeEnum and NonECGEpisodeEnum; later, episodes whose
                    // type is in this list get a time range, and all other types get a single time
                    // and their value.
                    var episodesType = new List<string>();
                    episodesType = Enum.GetValues(typeof(ECGEpisodeTypeEnum)).Cast<ECGEpisodeTypeEnum>()
                        .Select(i => i.ToString()).ToList();
                    episodesType.AddRange(Enum.GetValues(typeof(NonECGEpisodeEnum)).Cast<NonECGEpisodeEnum>()
                        .Select(i => i.ToString()));
                    Enum.GetValues(typeof(ECGMomentTypeEnum)).Cast<ECGMomentTypeEnum>()
                        .Select(i => i.ToString()).ToList();

                    // Removes episodes whose type has no localized text. j does not advance after
                    // RemoveAt, because the next episode has shifted into slot j and still has to
                    // be checked.
                    int j = 0;
                    while (j < episodes.Count)
                    {
                        if (!EventsLocalization.Localization.Keys.Contains(episodes[j].episodeType))
                        {
                            episodes.RemoveAt(j);
                            continue;
                        }
                        ++j;
                    }

                    // The events heading is written only when at least one episode survives the
                    // filter.
                    if (episodes.Count > 0)
                    {
                        writer.Append($"\n{mContext.GetString(Resource.String.teitle_training_events)}:\n");

                        foreach (var episode in episodes)
                        {
                            string timeString;
                            string desrString = EventsLocalization.Localization[episode.episodeType];
                            if (episodesType.Contains(episode.episodeType))
                            {
                                // An episode whose begin and end times are equal shows one time;
                                // otherwise it shows "begin - end".
                                timeString =
                                    (episode.beginTime.Equals(episode.endTime))
                                    ? (EventsViewAdapter.FormatTrainingTime(episode.beginTime) ?? "")
                                    : EventsViewAdapter.FormatTrainingTime(episode.beginTime) + " - " + EventsViewAdapter.FormatTrainingTime(episode.endTime);
                                // An electrode break also prints its value after the description.
                                if (episode.episodeType.Equals(NonECGEpisodeEnum.ElectrodeBreak.ToString()))
                                {
                                    desrString += " " + episode.value;
                                }
                            }
                            else
                            {
                                timeString = EventsViewAdapter.FormatTrainingTime(episode.beginTime);
                                desrString += " " + episode.value;
                            }

                            writer.Append($"{timeString} {desrString}\n"); //Время события, описание
                        }
                    }
                }

                // The writer is closed only on success; an IOException skips to the catch and the
                // method returns null.
                writer.Close();
                return file;
            }
            catch (Java.IO.IOException e)
            {
                e.PrintStackTrace();
            }

            return null;
        }

        /// <summary>
        /// Must be called before the fragment's view is created for OnViewCreated to fill anything
        /// in; OnSaveInstanceState then keeps the training's id across recreation.
        /// </summary>
        public void SetTraining(Training training)
        {
            this.training = training;
        }
    }
}
