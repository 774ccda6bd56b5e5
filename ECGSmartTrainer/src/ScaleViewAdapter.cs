/*
 * Adapts a list of scale items to RecyclerView rows and tracks one highlighted row. Each holder
 * reports clicks back to OnClick, which records the selection, rebinds all rows so the old
 * highlight clears, and then calls the listener given to the constructor with the clicked
 * position.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace ECGSmartTrainer
{
    class ScaleViewAdapter : RecyclerView.Adapter
    {
        public List<ScaleViewHolder.ScaleItem> ScaleItems { get; private set; }
        /// <summary>
        /// Index of the highlighted row; -1 means no row is highlighted.
        /// </summary>
        private int _selectedItem = -1;
        private Action<int> _listener;
        public ScaleViewAdapter(List<ScaleViewHolder.ScaleItem> scaleItems, Action<int> listener)
        {
            ScaleItems = scaleItems;
            _listener = listener;
        }

        public override int ItemCount => ScaleItems.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ScaleViewHolder h = holder as ScaleViewHolder;
            h.TextView.Text = ScaleItems[position].Description;
            h.NumberView.Text = ScaleItems[position].Value.ToString();
            // The number cell always shows the item's own color; only the description cell changes
            // with selection.
            h.NumberView.SetBackgroundColor(ScaleItems[position].BgColor);

            if (position == _selectedItem)
            {
                h.TextView.SetBackgroundColor(Application.Context.Resources.GetColor(Resource.Color.scaleElementBackgroundPressed, null));
                h.TextView.SetTextColor(Application.Context.Resources.GetColor(Resource.Color.scaleElementTextPressed, null));
            }
            else
            {
                h.TextView.SetBackgroundColor(Android.Graphics.Color.Transparent);
                h.TextView.SetTextColor(Application.Context.Resources.GetColor(Resource.Color.scaleElementText, null));
            }

        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.scale_view_elem, parent, false);
            return new ScaleViewHolder(itemView, OnClick);
        }

        void OnClick(int position)
        {
            _selectedItem = position;
            // Rebinding every row is what removes the highlight from the previously selected row.
            NotifyDataSetChanged();
            _listener(position);
        }

        public void SetActiveItemPosition(int position)
        {
            // Accepts -1 to clear the highlight, or any index below ItemCount. Other values are
            // silently ignored: with 5 items, 5 does nothing. Unlike OnClick, this does not call
            // the listener.
            if (position < ItemCount && position >= -1)
            {
                _selectedItem = position;
                NotifyDataSetChanged();
            }
        }
    }
}
