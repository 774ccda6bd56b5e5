using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Microcharts.Droid;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Session page with the heart rate, its chart and, while electrodes are off, the electrode
    /// contact view in place of the chart. TrainingFragment fills and switches these views.
    /// </summary>
    public class TrainingInfoFragment : Fragment
    {
        public TextView textViewHR;
        public ChartView chartView;
        public ImpedanceView impedanceView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            inflater.Inflate(Resource.Layout.TrainingInfoFragment, container, false);

        /// <summary>
        /// Fields stay null until the view exists, so callers must check them before the page is
        /// laid out.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            textViewHR = view.FindViewById<TextView>(Resource.Id.textViewHR);
            chartView = view.FindViewById<ChartView>(Resource.Id.chartView);

            impedanceView = view.FindViewById<ImpedanceView>(Resource.Id.impedanceView);
            impedanceView.Montage = Course.GetCurrentMontage();
            impedanceView.DrawNumericImpedances = Course.DisplayNumericImpedances;
        }
    }
}
