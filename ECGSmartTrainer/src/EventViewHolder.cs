using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Caches the time and title views of one events_item row.
    /// </summary>
    public class EventViewHolder : RecyclerView.ViewHolder
    {
        public TextView EventTime { get; set; }
        public TextView EventTitle { get; set; }

        public EventViewHolder(View itemView) : base(itemView)
        {
            EventTime = itemView.FindViewById<TextView>(Resource.Id.event_time);
            EventTitle = itemView.FindViewById<TextView>(Resource.Id.event_title);
        }
    }
}
