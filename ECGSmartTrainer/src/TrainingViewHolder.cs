/*
 * Holds the child views of one training row, looked up once, so CourseViewAdapter can refill them
 * on every bind without searching the view tree again. It also turns clicks and long clicks
 * anywhere on the row into callbacks that carry the row's position. A property is null when the
 * inflated layout has no view with that id; the adapter checks only NotUploadedStatus for null.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace ECGSmartTrainer
{
    public class TrainingViewHolder : RecyclerView.ViewHolder
    {
        public TextView DateView { get; set; }
        public TextView TimeView { get; set; }
        public TextView StatusView { get; set; }
        public TextView DistanceView { get; set; }
        public TextView DurationView { get; set; }
        public TextView EfficiencyView { get; set; }
        public ImageView DurationIcon { get; set; }
        public ImageView EffciencyIcon { get; set; }

        public LinearLayout SMWTInfo { get; set; }
        public LinearLayout TrainingInfo { get; set; }
        public LinearLayout NotUploadedStatus { get; set; }

        /// <summary>
        /// Both listeners are captured by the row's event handlers and stay attached for the
        /// holder's whole lifetime.
        /// </summary>
        public TrainingViewHolder(View itemView, Action<int> clickListener,
                            Action<int> longClickListener) : base(itemView)
        {
            // Locate and cache the view references:
            DateView = itemView.FindViewById<TextView>(Resource.Id.trainingDate);
            TimeView = itemView.FindViewById<TextView>(Resource.Id.trainingTime);
            StatusView = itemView.FindViewById<TextView>(Resource.Id.trainingStatus);
            DistanceView = itemView.FindViewById<TextView>(Resource.Id.SMWT_Distance);
            DurationView = itemView.FindViewById<TextView>(Resource.Id.training_duration_value);
            // The efficiency value and icon are looked up by the serialNumber ids.
            EfficiencyView = itemView.FindViewById<TextView>(Resource.Id.serialNumberValue);
            DurationIcon = itemView.FindViewById<ImageView>(Resource.Id.training_duration_icon);
            EffciencyIcon = itemView.FindViewById<ImageView>(Resource.Id.serialNumberIcon);
            SMWTInfo = itemView.FindViewById<LinearLayout>(Resource.Id.SMWT_training_state);
            TrainingInfo = itemView.FindViewById<LinearLayout>(Resource.Id.training_state);
            NotUploadedStatus = itemView.FindViewById<LinearLayout>(Resource.Id.trainingNotUploadedStatus);

            // Detect user clicks on the item view and report which item
            // was clicked (by layout position) to the listener:
            itemView.Click += (sender, e) =>
            {
                clickListener(base.LayoutPosition);
            };
            itemView.LongClick += (sender, e) =>
            {
                longClickListener(base.LayoutPosition);
            };
        }
    }
}
