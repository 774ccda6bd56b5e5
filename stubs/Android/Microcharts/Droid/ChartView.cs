// Stand-in for the Android host: the Microcharts view, drawing its chart on the view's canvas.
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Microcharts.Droid
{
    public class ChartView : View
    {
        private Chart chart;

        public ChartView(Context context) : base(context)
        {
        }

        public ChartView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Chart Chart
        {
            get { return chart; }
            set
            {
                chart = value;
                Invalidate();
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            chart?.Draw(canvas.Sk, Width, Height);
        }
    }
}
