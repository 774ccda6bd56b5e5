/*
 * Collects one diary entry into a DiaryModel and returns it serialized. Each intensity scale
 * writes its value into the model as soon as a row is picked. The heart-pain toggle sets a
 * provisional attack count right away. The attack number, weight and comment are read from their
 * fields only when the send button is clicked, so text typed earlier has no effect until then.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Diary entry form: shortness of breath at rest and on exertion and pain behind the
    /// breastbone on the intensity scale, attacks of heart pain (yes/no, then how many), body
    /// weight and a comment. OK returns the entry as the "diary_json" extra with Result.Ok.
    /// </summary>
    [Activity(Label = "DiaryActivity")]
    public class DiaryActivity : Activity
    {
        /// <summary>
        /// Built lazily on first use and shared by all three scales and every instance of the
        /// activity, so the descriptions keep the strings resolved from Application.Context at that
        /// first use.
        /// </summary>
        private static List<ScaleViewHolder.ScaleItem> intensityScaleItems;

        /// <summary>
        /// 0 (none) to 4 (very severe), from green to red.
        /// </summary>
        internal static List<ScaleViewHolder.ScaleItem> IntensityScaleItems
        {
            get
            {
                if (intensityScaleItems == null)
                {
                    Context context = Application.Context;
                    intensityScaleItems = new List<ScaleViewHolder.ScaleItem>
                    {
                        new ScaleViewHolder.ScaleItem { Value = 0, BgColor = Color.ParseColor("#4CAF50"), Description = context.GetString(Resource.String.DIARY_NONE) },
                        new ScaleViewHolder.ScaleItem { Value = 1, BgColor = Color.ParseColor("#CDDC39"), Description = context.GetString(Resource.String.DIARY_INTENSITY_1) },
                        new ScaleViewHolder.ScaleItem { Value = 2, BgColor = Color.ParseColor("#FFC107"), Description = context.GetString(Resource.String.DIARY_INTENSITY_2) },
                        new ScaleViewHolder.ScaleItem { Value = 3, BgColor = Color.ParseColor("#FF9800"), Description = context.GetString(Resource.String.DIARY_INTENSITY_3) },
                        new ScaleViewHolder.ScaleItem { Value = 4, BgColor = Color.ParseColor("#F44336"), Description = context.GetString(Resource.String.DIARY_INTENSITY_4) }
                    };
                }
                return intensityScaleItems;
            }
        }

        private readonly DiaryModel diary = new DiaryModel();
        private TooglableYesNoButtonsView heartPainToggle;
        private EditText heartPainAttacksNumber;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_diary);

            InitScale(Resource.Id.diaryBreathAtRestScale, value => diary.BreathShortnessAtRestIntensity = value);
            InitScale(Resource.Id.diaryBreathOnExertionScale, value => diary.BreathShortnessOnExertionIntensity = value);
            InitScale(Resource.Id.diaryPainBehindChestScale, value => diary.PainBehindChestIntensity = value);

            heartPainAttacksNumber = FindViewById<EditText>(Resource.Id.diaryHeartPainAttacksNumber);
            heartPainAttacksNumber.Visibility = ViewStates.Gone;
            heartPainToggle = FindViewById<TooglableYesNoButtonsView>(Resource.Id.diaryHeartPainToggle);
            heartPainToggle.ValueChanged += (hadAttacks) =>
            {
                heartPainAttacksNumber.Visibility = hadAttacks ? ViewStates.Visible : ViewStates.Gone;
                // Yes shows the field and leaves the count null until send parses a number; No
                // hides the field and records 0 attacks at once.
                diary.HeartPainAttacksNumber = hadAttacks ? (int?)null : 0;
            };

            FindViewById<Button>(Resource.Id.diarySendButton).Click += SendButton_Click;
        }

        private void InitScale(int recyclerViewId, Action<int> setValue)
        {
            var recyclerView = FindViewById<RecyclerView>(recyclerViewId);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            // The adapter's callback gives a row position; a negative position is ignored, and
            // otherwise the position indexes IntensityScaleItems, where position 2 gives Value 2.
            recyclerView.SetAdapter(new ScaleViewAdapter(IntensityScaleItems, position =>
            {
                if (position >= 0)
                {
                    setValue(IntensityScaleItems[position].Value);
                }
            }));
        }

        private void SendButton_Click(object sender, EventArgs e)
        {
            // With Yes and a field that is empty or not a whole number, the count keeps the null
            // set by the toggle; with No, the field is not read.
            if (heartPainToggle.Value && int.TryParse(heartPainAttacksNumber.Text, out int attacks))
            {
                diary.HeartPainAttacksNumber = attacks;
            }

            // A comma is turned into a dot and the text is parsed with the invariant culture, so
            // both "72,5" and "72.5" give 72.5; empty or unparsable text leaves BodyWeigth
            // unchanged.
            string weight = FindViewById<EditText>(Resource.Id.diaryBodyWeight).Text?.Replace(',', '.');
            if (double.TryParse(weight, NumberStyles.Float, CultureInfo.InvariantCulture, out double bodyWeight))
            {
                diary.BodyWeigth = bodyWeight;
            }

            string comment = FindViewById<EditText>(Resource.Id.diaryComment).Text;
            // A comment that is empty or only whitespace is stored as null rather than as text.
            diary.Comment = string.IsNullOrWhiteSpace(comment) ? null : comment;

            var result = new Intent();
            result.PutExtra("diary_json", diary.Serialize());
            SetResult(Result.Ok, result);
            Finish();
        }
    }
}
