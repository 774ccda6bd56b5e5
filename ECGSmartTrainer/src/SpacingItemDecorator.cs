/*
 * Puts a fixed gap under each RecyclerView item by setting only the bottom offset, in pixels, to
 * the value given at construction.
 */
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace ECGSmartTrainer
{
    public class SpacingItemDecorator : RecyclerView.ItemDecoration
    {
        private int verticalSpaceHeight;

        public SpacingItemDecorator(int verticalSpaceHeight)
        {
            this.verticalSpaceHeight = verticalSpaceHeight;
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            outRect.Bottom = verticalSpaceHeight;
        }
    }
}
