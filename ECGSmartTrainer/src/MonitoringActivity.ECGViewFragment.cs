/*
 * Hosts a multichannel ECG strip. It builds one round-buffered curve per channel, feeds them to a
 * CurveViewer, and lets the user step time and amplitude scales and switch two filters on or off.
 * Samples arrive through UpdateCurves, which passes each channel through a trend filter and then a
 * 35 Hz low-pass before writing all channels to the curve set, whose listener is the viewer. Scale
 * indices are read from Preferences and written back on every change, so they persist between
 * sessions. Code that touches views assumes OnViewCreated has run: UpdateCurves and SetMonitoring
 * check for this, but ShowAddUserEventBtn does not.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using ECGSmartTrainer.Curves;
using MelraVex.Common;
using MelraVex.MathLib.Filters;
using MelraVex.MathLib.FuncApproximation;
using Xamarin.Essentials;
using Filter = MelraVex.MathLib.Filters.Filter;

namespace ECGSmartTrainer
{
    public class ECGViewFragment : Fragment
    {
        public event EventHandler UserEventClicked;
        public event EventHandler UserCommentRequested;
        /// <summary>
        /// Index into scaleXvalues, kept in the range 0 to 3 by the button enable and disable
        /// logic.
        /// </summary>
        private int scaleXindex;
        /// <summary>
        /// These defaults apply when Android recreates the fragment through the parameterless
        /// constructor.
        /// </summary>
        private int channelsCount = 1;
        private int samplingFrequency = 250;
        /// <summary>
        /// Index into scaleYvalues, managed the same way as scaleXindex.
        /// </summary>
        private int scaleYindex;

        public static readonly string[] leadNamesStandard = new string[] { "I", "II", "III", "aVR", "aVL", "aVF", "V1", "V2", "V3", "V4", "V5", "V6" };
        public static readonly string[] leadNamesCR2 = new string[] { "CM5", "CM1" };
        private static readonly float[] scaleXvalues = new float[] { 5, 10, 25, 50 };
        private static readonly float[] scaleYvalues = new float[] { 2.5f, 5, 10, 20 };
        /// <summary>
        /// One list per channel of filters that run on each incoming block. Each list currently
        /// holds a single TrendFilter.
        /// </summary>
        private List<Filter>[] filters;
        /// <summary>
        /// One list per channel of filters that run after the online filters. Each list holds a 35
        /// Hz low-pass whose output can be bypassed.
        /// </summary>
        private List<IOfflineFilter<float, float>>[] offlineFilters;
        private Button scaleUpXbutton, scaleDownXbutton, scaleUpYbutton, scaleDownYbutton, addUserEventBtn;
        private ToggleButton trandFilterBtn, lf35HzFilterBtn;
        private TextView scaleInfoX, scaleInfoY;
        private CurveViewer cv;
        private CurveSet curves;
        private Drawable defBG;
        private GradientDrawable grayBG = new GradientDrawable();
        private bool isLf35HzFilterEnabled = true;
        private bool showUserEventBtn = false;

        public ECGViewFragment() { }
        /// <summary>
        /// Sets the channel count and sampling rate that OnViewCreated later uses to size filters,
        /// curves and icons. Changing them after the view exists has no effect on what is already
        /// built.
        /// </summary>
        public ECGViewFragment(int count, int frequency, bool showUserEventBtn = false)
        {
            channelsCount = count;
            samplingFrequency = frequency;
            this.showUserEventBtn = showUserEventBtn;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.activity_monitoring_curve_veiwer_controls, container, false);
            return view;
        }

        /// <summary>
        /// The order matters here. Filters and curves are sized from channelsCount, the viewer is
        /// configured before the curves are attached, and the curve set is told to forward incoming
        /// data to the viewer. Only then are buttons wired and the stored scales restored.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            cv = view.FindViewById<CurveViewer>(Resource.Id.curveViewer);
            cv.ClipToOutline = true;

            filters = new List<Filter>[channelsCount];
            offlineFilters = new List<IOfflineFilter<float, float>>[channelsCount];
            for (int i = 0; i < filters.Length; i++)
            {
                filters[i] = new List<Filter>()
                {
                    new TrendFilter (3, samplingFrequency)
                    {
                        Active = true
                    }
                };
                offlineFilters[i] = new List<IOfflineFilter<float, float>>()
                {
                    new OnlineButterworthIIRFilter_Float(35f, samplingFrequency, 3, FilterType.ITYPE_LOW_PASS)
                };
            }
            cv.InitView();
            cv.GetDrawingRect(new Rect());
            cv.SetGraphPaperColor(Color.Rgb(234, 236, 236));
            cv.SetGraphPaperLinesColor(Color.Rgb(202, 199, 202));
            cv.SetCurvePenWidth(4f);
            // At most six channels are shown per page. For example, 12 channels give 6 per page,
            // while 2 channels give 2.
            cv.SetCurvesPerPage(channelsCount <= 6 ? channelsCount : 6);
            cv.SetEnableTextboxes(false);
            cv.SetDrawNinePatchScrollBar(false);
            cv.SetDrawScrollBar(false);
            cv.SetChannelsIcons(GetChannelsIcons());
            PrepareCurves();
            cv.SetCurves(curves);
            curves.incomingDataListener = cv;

            scaleInfoX = view.FindViewById<TextView>(Resource.Id.scaleInfoX);
            scaleInfoY = view.FindViewById<TextView>(Resource.Id.scaleInfoY);

            scaleUpXbutton = view.FindViewById<Button>(Resource.Id.scaleXup);
            scaleUpXbutton.Click += OnScaleUpXClick;

            scaleDownXbutton = view.FindViewById<Button>(Resource.Id.scaleXdown);
            scaleDownXbutton.Click += OnScaleDownXClick;

            scaleUpYbutton = view.FindViewById<Button>(Resource.Id.scaleYup);
            scaleUpYbutton.Click += OnScaleUpYClick;

            scaleDownYbutton = view.FindViewById<Button>(Resource.Id.scaleYdown);
            scaleDownYbutton.Click += OnScaleDownYClick;

            trandFilterBtn = view.FindViewById<ToggleButton>(Resource.Id.trandFilterToggleButton);
            trandFilterBtn.CheckedChange += TrandFilterBtn_CheckedChange;

            lf35HzFilterBtn = view.FindViewById<ToggleButton>(Resource.Id.lf35HzFilterToggleButton);
            lf35HzFilterBtn.CheckedChange += Lf35HzFilterBtn_CheckedChange;

            addUserEventBtn = view.FindViewById<Button>(Resource.Id.addUserEventBtn);
            addUserEventBtn.Click += AddUserEventBtn_Click;
            addUserEventBtn.LongClick += AddUserEventBtn_LongClick;

            if (showUserEventBtn)
                ShowAddUserEventBtn();

            // Background used to restore a button that DisableButton grayed out.
            defBG = Context.GetDrawable(Resource.Drawable.buttons);

            grayBG.SetColor(Android.Graphics.Color.ParseColor("#9eaab8"));
            grayBG.SetCornerRadius(14);
            scaleXindex = Preferences.Get(Resources.GetText(Resource.String.option_curveXscaleIndex_key), 0);
            scaleYindex = Preferences.Get(Resources.GetText(Resource.String.option_curveYscaleIndex_key), 0);
            // Button states are set from the restored index. Index 0 grays out the down button,
            // and index 3 grays out the up button.
            if (scaleXindex == scaleXvalues.Length - 1)
                DisableButton(scaleUpXbutton);
            if (scaleXindex == 0)
                DisableButton(scaleDownXbutton);

            if (scaleYindex == scaleYvalues.Length - 1)
                DisableButton(scaleUpYbutton);
            if (scaleYindex == 0)
                DisableButton(scaleDownYbutton);

            UpdateScales();
        }

        private void AddUserEventBtn_LongClick(object sender, View.LongClickEventArgs e)
        {
            UserCommentRequested?.Invoke(sender, e);
        }

        private void Lf35HzFilterBtn_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // This only records the choice. UpdateCurves still runs the low-pass filter and
            // decides whether to use its output.
            isLf35HzFilterEnabled = e.IsChecked;
        }

        /// <summary>
        /// Switches every TrendFilter on all channels. The viewer's zero-line stabilization is set
        /// to the opposite state, so exactly one of the two is ever in effect.
        /// </summary>
        private void TrandFilterBtn_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (filters != null)
            {
                foreach (List<Filter> flist in filters)
                {
                    flist.ForEach(f =>
                    {
                        if (f is TrendFilter)
                            f.Active = e.IsChecked;
                    });
                }
            }
            cv.SetStabilizeZeroLine(!e.IsChecked);
        }

        /// <summary>
        /// Shows a short custom toast 450 pixels above the bottom edge, then raises
        /// UserEventClicked for the host to record the event.
        /// </summary>
        private void AddUserEventBtn_Click(object sender, EventArgs e)
        {//Confirm added
            View view = ((LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.custom_toast, null);
            TextView text = (TextView)view.FindViewById(Resource.Id.toast_text);
            text.SetText(Resource.String.monitoring_userEventAdded);

            Toast toast = new Toast(Context)
            {
                Duration = ToastLength.Short,
                View = view
            };
            toast.SetGravity(GravityFlags.Bottom, 0, 450);
            toast.Show();

            UserEventClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// Builds one MemoryCurve per channel, bound to hardware channel i and named by
        /// GetChannelName.
        /// </summary>
        private void PrepareCurves()
        {
            curves = new CurveSet();
            int c = channelsCount;
            for (int i = 0; i < c; i++)
            {
                // Each curve keeps 15 units of history at samplingFrequency, in a round buffer
                // that overwrites old samples.
                MemoryCurve curve = new MemoryCurve(15, CurveUnits.CURVE_YUNITS_MV, samplingFrequency, GetChannelName(i));
                curve.SetHardwareChannel(i);
                curve.SetRoundBuffer(true);
                curves.Add(curve);
            }
        }

        /// <summary>
        /// Saves both indices first, then refreshes the labels and the viewer scales. For example,
        /// a Y index of 2 selects 10, which becomes YScale 1.0.
        /// </summary>
        private void UpdateScales()
        {
            Preferences.Set(Resources.GetString(Resource.String.option_curveXscaleIndex_key), scaleXindex);
            Preferences.Set(Resources.GetString(Resource.String.option_curveYscaleIndex_key), scaleYindex);
            scaleInfoX.Text = String.Format("{0} {1}", scaleXvalues[scaleXindex], Context.GetString(Resource.String.main_KMin));
            scaleInfoY.Text = String.Format("{0} {1}", scaleYvalues[scaleYindex], Context.GetString(Resource.String.main_KMm));
            cv.XScale = scaleXvalues[scaleXindex];
            // The viewer takes centimetres a curve unit, and the curves are in mV.
            cv.YScale = scaleYvalues[scaleYindex] / 10.0f;
        }

        private void DisableButton(Button b)
        {
            b.Enabled = false;
            b.Background = grayBG;
        }

        private void EnableButton(Button b)
        {
            b.Enabled = true;
            b.Background = defBG;
        }

        /// <summary>
        /// The button logic keeps the index in range. Reaching the last index grays out the up
        /// button, and leaving 0 re-enables the down button.
        /// </summary>
        private void OnScaleUpXClick(object sender, EventArgs e)
        {
            scaleXindex++;
            if (scaleXindex == scaleXvalues.Length - 1)
                DisableButton(scaleUpXbutton);
            if (scaleXindex == 1)
                EnableButton(scaleDownXbutton);
            UpdateScales();
        }

        /// <summary>
        /// Reaching 0 grays out the down button. Landing on index 2, one below the top, re-enables
        /// the up button.
        /// </summary>
        private void OnScaleDownXClick(object sender, EventArgs e)
        {
            scaleXindex--;
            if (scaleXindex == 0)
                DisableButton(scaleDownXbutton);
            if (scaleXindex == scaleXvalues.Length - 2)
                EnableButton(scaleUpXbutton);
            UpdateScales();
        }

        private void OnScaleUpYClick(object sender, EventArgs e)
        {
            scaleYindex++;
            if (scaleYindex == scaleYvalues.Length - 1)
                DisableButton(scaleUpYbutton);
            if (scaleYindex == 1)
                EnableButton(scaleDownYbutton);
            UpdateScales();
        }

        private void OnScaleDownYClick(object sender, EventArgs e)
        {
            scaleYindex--;
            if (scaleYindex == 0)
            {
                scaleYindex = 0;
                DisableButton(scaleDownYbutton);
            }
            if (scaleYindex == scaleYvalues.Length - 2)
                EnableButton(scaleUpYbutton);
            UpdateScales();
        }

        /// <summary>
        /// Expects data as one sample array per channel, with at least channelsCount rows. Each
        /// channel's array is replaced with its trend-filtered copy, so the caller's outer array is
        /// changed. Any exception, such as too few rows, is logged, and the whole block is then not
        /// written.
        /// </summary>
        public void UpdateCurves(float[][] data)
        {
            // Curves exist only after OnViewCreated, so blocks arriving earlier are dropped.
            if (curves == null)
                return;
            var res = new float[channelsCount][];
            try
            {
                for (int i = 0; i < channelsCount; ++i)
                {
                    res[i] = new float[data[i].Length];
                    if (i < filters.Length)
                    {
                        filters[i].ForEach(f => f.DoFilter(data[i], res[i], 0, 0, data[i].Length));
                        // The trend-filtered output is copied back into data so the low-pass reads
                        // it, while res is reused for the low-pass output.
                        data[i] = (float[])res[i].Clone();
                        offlineFilters[i].ForEach(f => {
                            f.DoFilter(data[i], res[i], 0, 0, data[i].Length);                            
                            // When the 35 Hz filter is off, its output is replaced by the
                            // trend-filtered samples. The filter still runs, so its internal state
                            // keeps following the signal.
                            if (f is OnlineButterworthIIRFilter_Float && !isLf35HzFilterEnabled)
                                res[i] = data[i];
                        });
                    }                 
                    else
                    {
                        // Channels without a filter list are passed through unchanged.
                        res[i] = data[i];
                    }
                }
                // All channels are written together. The curve set then passes them to the viewer
                // through incomingDataListener.
                curves.Write(res, null);
            }
            catch (Exception ex)
            {
                Log.Error("ECGViewFragment", ex.Message);
            }
        }

        public void SetMonitoring(bool value)
        {
            // The null check makes this a no-op before the view exists.
            cv?.SetMonitoring(value);
        }

        /// <summary>
        /// Must be called after OnViewCreated, since addUserEventBtn is assigned there.
        /// </summary>
        public void ShowAddUserEventBtn()
        {
            addUserEventBtn.Visibility = ViewStates.Visible;
        }

        private Bitmap[] GetChannelsIcons()
        {
            Bitmap[] bitmaps = new Bitmap[channelsCount];
            for (int i = 0; i < channelsCount; ++i)
            {
                int channelIconID = GetChannelIconID(i);
                bitmaps[i] = GetBitmap(channelIconID);
            }
            return bitmaps;
        }

        /// <summary>
        /// With one or two channels, the two CM lead icons are used. Otherwise the index maps to
        /// the twelve standard leads. Any other index returns -1.
        /// </summary>
        private int GetChannelIconID(int channelNum)
        {
            int cIconID;
            if (channelsCount <= 2)
                switch (channelNum)
                {
                    case 0:
                        cIconID = Resource.Drawable.ECG_comb_CML1_blue;
                        break;
                    case 1:
                        cIconID = Resource.Drawable.ECG_comb_CML5_blue;
                        break;
                    default: cIconID = -1; break;
                }
            else
                switch (channelNum)
            {
                case 0: cIconID = Resource.Drawable.ECG_comb_I_blue; break;
                case 1: cIconID = Resource.Drawable.ECG_comb_II_blue; break;
                case 2: cIconID = Resource.Drawable.ECG_comb_III_blue; break;
                case 3: cIconID = Resource.Drawable.ECG_comb_aVR_blue; break;
                case 4: cIconID = Resource.Drawable.ECG_comb_aVL_blue; break;
                case 5: cIconID = Resource.Drawable.ECG_comb_aVF_blue; break;
                case 6: cIconID = Resource.Drawable.ECG_comb_V1_blue; break;
                case 7: cIconID = Resource.Drawable.ECG_comb_V2_blue; break;
                case 8: cIconID = Resource.Drawable.ECG_comb_V3_blue; break;
                case 9: cIconID = Resource.Drawable.ECG_comb_V4_blue; break;
                case 10: cIconID = Resource.Drawable.ECG_comb_V5_blue; break;
                case 11: cIconID = Resource.Drawable.ECG_comb_V6_blue; break;
                default: cIconID = -1; break;
            }
            return cIconID;
        }

        /// <summary>
        /// One or two channels take their names from leadNamesCR2, and every other count takes them
        /// from leadNamesStandard. An index beyond the chosen array throws.
        /// </summary>
        private string GetChannelName(int channelIndex)
        {
            string curveName;
            switch (channelsCount)
            {
                case 1:
                    curveName = leadNamesCR2[channelIndex];
                    break;
                case 2:
                    curveName = leadNamesCR2[channelIndex];
                    break;
                case 6:
                    curveName = leadNamesStandard[channelIndex];
                    break;
                case 12:
                    curveName = leadNamesStandard[channelIndex];
                    break;
                default: curveName = leadNamesStandard[channelIndex]; break;
            }
            return curveName;
        }

        /// <summary>
        /// Renders the drawable at its intrinsic size into a new ARGB_8888 bitmap for use as a
        /// channel icon.
        /// </summary>
        private Bitmap GetBitmap(int drawableRes)
        {
            Drawable drawable = Context.GetDrawable(drawableRes);
            Canvas canvas = new Canvas();
            Bitmap bitmap = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, Bitmap.Config.Argb8888);
            canvas.SetBitmap(bitmap);
            drawable.SetBounds(0, 0, drawable.IntrinsicWidth, drawable.IntrinsicHeight);
            drawable.Draw(canvas);
            return bitmap;
        }
    }
}
