using Android.Content;
using Android.Util;
using Android.Widget;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Scale view of the measurement screens. TooglableYesNoButtonsView imports its static members
    /// with a using static directive but uses none of them, so only the layout constructor is here.
    /// </summary>
    public class MeasurementDescendencyScaleView : LinearLayout
    {
        public MeasurementDescendencyScaleView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
