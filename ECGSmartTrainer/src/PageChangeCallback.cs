/*
 * Lets code handle ViewPager2 page selection with a plain delegate, passing the newly selected
 * position after the base callback runs.
 */
using AndroidX.ViewPager2.Widget;

namespace ECGSmartTrainer
{
    public class PageChangeCallback : ViewPager2.OnPageChangeCallback
    {
        private readonly OnPageChanged _pageChanged;
        public PageChangeCallback(OnPageChanged pageChanged)
        {
            _pageChanged = pageChanged;
        }

        public override void OnPageSelected(int position)
        {
            base.OnPageSelected(position);

            _pageChanged(position);
        }

        public delegate void OnPageChanged(int pos);
    }
}
