/*
 * Inflates the impedance page and, once its view exists, looks up the status block, image and
 * text, then sets up the ImpedanceView with the current montage and the numeric-impedance display
 * setting from Course. These public fields stay null until OnViewCreated has run, so code that
 * reads them must wait until the view is created.
 */
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Microcharts.Droid;
using MelraVex.Common;

namespace ECGSmartTrainer
{
    public class PreparingImpendanceFragment : Fragment
    {
        private const string TAG = "PreparingImpendanceFragment";

        public ImpedanceView impedanceView;
        public ViewGroup prepStatusBlock;
        public ImageView prepStatusImage;
        public TextView textViewPrepStatus;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            inflater.Inflate(Resource.Layout.PreparingImpendanceFragment, container, false);

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            prepStatusBlock = view.FindViewById<ViewGroup>(Resource.Id.prepStatusBlock);
            prepStatusImage = view.FindViewById<ImageView>(Resource.Id.prepStatusImage);
            textViewPrepStatus = view.FindViewById<TextView>(Resource.Id.textViewPrepStatus);

            impedanceView = view.FindViewById<ImpedanceView>(Resource.Id.impedanceView);
            // Montage and display flag are read once, when the view is created; later changes in
            // Course appear only after the view is rebuilt.
            impedanceView.Montage = Course.GetCurrentMontage();
            impedanceView.DrawNumericImpedances = Course.DisplayNumericImpedances;
        }
    }
}
