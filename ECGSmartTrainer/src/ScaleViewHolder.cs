/*
 * Holds the two text cells of one scale row and forwards row clicks to a callback; ScaleItem is
 * the data bound into those cells.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace ECGSmartTrainer
{
    class ScaleViewHolder : RecyclerView.ViewHolder
    {
        public TextView TextView { get; private set; }
        public TextView NumberView { get; private set; }

        public ScaleViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            NumberView = itemView.FindViewById<TextView>(Resource.Id.txMeasurementElemValue);
            TextView = itemView.FindViewById<TextView>(Resource.Id.txMeasurementElemDescription);
            // BindingAdapterPosition is read at click time, so a recycled holder reports the row
            // it currently shows, not the one it was created for.
            itemView.Click += (sender, e) => listener(BindingAdapterPosition);
        }

        public class ScaleItem
        {
            public Color BgColor { get; set; }
            public int Value { get; set; }
            public string Description { get; set; }
        }
    }
}
