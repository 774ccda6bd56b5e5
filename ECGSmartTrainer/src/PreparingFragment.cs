/*
 * Runs the preparation screen inside PreparingActivity. The activity forwards service events
 * (connection state, battery charge, impedance and decoded ECG) into the Update methods here, and
 * most of those finish by calling UpdateStartState, which sets the start button and the status
 * block. The pager pages exist only after UpdateDeviceInfo, which the activity calls once its
 * service binding reports the channel count and sampling rate; until then the page fields are null
 * and UpdateImpedance returns early. Page switches go back out through OnPageChanged to the
 * activity, which sends the matching monitoring command to the service.
 */
using Android.OS;
using Android.Transitions;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using Google.Android.Material.Tabs;
using Microcharts.Droid;
using MelraVex.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using static Android.Views.ViewGroup;

namespace ECGSmartTrainer
{
    /// <summary>
    /// Hosts status icons, the start button and a two-page pager with live ECG and electrode
    /// contact.
    /// </summary>
    public class PreparingFragment : Fragment
    {
        private const string TAG = "PreparingFragment";

        /// <summary>
        /// Values must match the adapter's page order in InitFragments, since positions are cast to
        /// this enum.
        /// </summary>
        private enum PageNames
        {
            ECGViewPage,
            ImpedancePage
        }

        private PreparingImpendanceFragment impendanceFragment;
        private ECGViewFragment ecgViewFragment;

        private Button btStartTraining;
        private ImageView iwConnectionStatus;
        private ImageView iwBatteryStatus;
        private ImageView iwImpedanceStatus;

        private View layoutPrepBattery;
        private View layoutPrepImpedance;
        private ViewGroup prepHeader;
        private TextView prepECGBatteryValue;
        private TextView prepPhoneBatteryValue;

        private ViewPager2 viewPager;
        private TabLayout tabLayout;

        /// <summary>
        /// UpdateImpedance writes these on every report and UpdateStartState reads them; they keep
        /// their last values between reports and are not cleared by Reset.
        /// </summary>
        private bool IsImpedanceOk = false;
        private bool IsGreenOk = false;
        private int goodElectrodesCount = 0;
        private int batteryStateCount = 0;

        /// <summary>
        /// Defaults used only until UpdateDeviceInfo supplies the device's values.
        /// </summary>
        private int channelsCount = 1;
        private int samplingFrequency = 250;

        public PreparingFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            inflater.Inflate(Resource.Layout.PreparingFragment, container, false);

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            btStartTraining = view.FindViewById<Button>(Resource.Id.btStartTraining);
            // The handler is a method of the activity, so this fragment must be hosted by
            // PreparingActivity; with any other host this cast throws.
            btStartTraining.Click += ((PreparingActivity)Activity).BtStartTraining_Click;
            
            iwConnectionStatus = view.FindViewById<ImageView>(Resource.Id.iwConnectionStatus);
            iwBatteryStatus = view.FindViewById<ImageView>(Resource.Id.iwBatteryStatus);
            iwImpedanceStatus = view.FindViewById<ImageView>(Resource.Id.iwImpedanceStatus);

            layoutPrepBattery = view.FindViewById(Resource.Id.layoutPrepBattery);
            layoutPrepImpedance = view.FindViewById(Resource.Id.layoutPrepImpedance);
            prepHeader = view.FindViewById<ViewGroup>(Resource.Id.prepHeader);

            prepECGBatteryValue = view.FindViewById<TextView>(Resource.Id.prepECGBatteryValue);
            prepPhoneBatteryValue = view.FindViewById<TextView>(Resource.Id.prepPhoneBatteryValue);

            viewPager = view.FindViewById<ViewPager2>(Resource.Id.viewPager);
            tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabLayout);

            // Reset runs after the views are looked up because it writes btStartTraining and
            // iwConnectionStatus; on first creation impendanceFragment is still null, so only the
            // button and connection icon are reset.
            Reset();
        }

        /// <summary>
        /// Called on each service bind; registers a fresh page callback and attaches a new mediator
        /// every time.
        /// </summary>
        private void InitFragments()
        {
            // Each call builds new page instances from the channel count and rate that
            // UpdateDeviceInfo has just stored, replacing the references used by the update
            // methods.
            ecgViewFragment = new ECGViewFragment(channelsCount, samplingFrequency);
            impendanceFragment = new PreparingImpendanceFragment();
            // The list order sets pager positions: position 0 is the ECG page and position 1 the
            // impedance page, which is what the PageNames casts rely on.
            var adapter = new DefaultPageAdapter(this, new List<AndroidX.Fragment.App.Fragment>
            {
                ecgViewFragment,
                impendanceFragment
            });
            viewPager.RegisterOnPageChangeCallback(new PageChangeCallback(new PageChangeCallback.OnPageChanged(OnPageChanged)));
            viewPager.Adapter = adapter;
            // Opens on electrode contact; the page callback is registered first so this switch
            // tells the service to send impedance data.
            viewPager.SetCurrentItem((int)PageNames.ImpedancePage, false);
            new TabLayoutMediator(tabLayout, viewPager, true, new AppTabConfigurationStrategy()).Attach();
        }

        /// <summary>
        /// Positions other than the two PageNames values match no case and do nothing.
        /// </summary>
        public void OnPageChanged(int position)
        {
            var activity = (PreparingActivity)Activity;
            switch ((PageNames)position)
            {
                case PageNames.ECGViewPage:
                    // The chart and the service are switched together, so the ECG page only
                    // monitors while shown and the service is told which data the visible page
                    // needs.
                    ecgViewFragment?.SetMonitoring(true);
                    activity.ShowECGPage();
                    break;

                case PageNames.ImpedancePage:
                    ecgViewFragment?.SetMonitoring(false);
                    activity.ShowImpedancePage();
                    break;
            }
        }

        public void SetElementsVisibilityDueToDeviceConnection(bool isVisible = false)
        {
            // Gone rather than Invisible, so the hidden items give up their space in the header
            // layout.
            var state = isVisible ? ViewStates.Visible : ViewStates.Gone;

            // Animates the visibility changes made below on the next layout pass of prepHeader.
            TransitionManager.BeginDelayedTransition(prepHeader);
            iwBatteryStatus.Visibility = state;
            iwImpedanceStatus.Visibility = state;
            layoutPrepBattery.Visibility = state;
            layoutPrepImpedance.Visibility = state;
            // Throws if called before InitFragments has created the impedance page.
            impendanceFragment.impedanceView.Visibility = state;
            prepECGBatteryValue.Visibility = state;
        }

        public void UpdateConnectionState(bool value)
        {
            var activity = (PreparingActivity)Activity;
            if (value)
            {
                iwConnectionStatus.SetImageResource(Resource.Drawable.icon_success);
                // Uses the default throttle of 0, so each connection change beeps unless two
                // arrive at the same instant.
                activity.PlayNormalSound();
            }
            else
            {
                iwConnectionStatus.SetImageResource(Resource.Drawable.icon_error);
                activity.PlayFailSound();
            }
            // The activity sets DeviceConnected before calling this method, so the start state
            // below sees the new connection value.
            UpdateStartState();
        }

        public void UpdateBatteryState(bool value, int chargeValue)
        {
            // Only Reset sets the counter back to 0, so after a re-pair through the start button
            // the first report is skipped again.
            batteryStateCount++;
            // The first battery report after Reset is ignored; only the second and later ones
            // update the display.
            if (batteryStateCount < 2) return;

            TransitionManager.BeginDelayedTransition(prepHeader);
            layoutPrepBattery.Visibility = ViewStates.Visible;

            var activity = (PreparingActivity)Activity;
            // Activity is null once the fragment is detached; by then the battery layout has
            // already been made visible.
            if (activity == null) return;
            // Shows the level the activity stored just before calling, which equals chargeValue.
            prepECGBatteryValue.Text = $"{activity.BatteryLevel}%";
            // Phone charge comes as a 0..1 fraction, so 0.87 shows as 87%.
            prepPhoneBatteryValue.Text = $"{(int)(Battery.ChargeLevel * 100)}%";
            if (value)
            {
                iwBatteryStatus.SetImageResource(Resource.Drawable.icon_success);
                // A charged battery hides the status block here, but UpdateStartState, called at
                // the end, may show it again with its own message.
                impendanceFragment.prepStatusBlock.Visibility = ViewStates.Gone;
                activity.PlayNormalSound();
            }
            else
            {
                iwBatteryStatus.SetImageResource(Resource.Drawable.icon_error);
                activity.PlayFailSound();
            }
            UpdateStartState();
        }



        internal void UpdateCurves(float[][] data)
        {
            ecgViewFragment.UpdateCurves(data);
        }

        public void UpdateImpedance(ImpedanceDataArgs impedanceData)
        {
            // Until the impedance page and its view exist, a report changes nothing on screen.
            if (impendanceFragment == null || impendanceFragment.impedanceView == null) return;

            TransitionManager.BeginDelayedTransition(prepHeader);

            layoutPrepImpedance.Visibility = ViewStates.Visible;

            var activity = (PreparingActivity)Activity;
            if (activity == null) return;

            // The contact view is only shown when charged; the low-battery branch of
            // UpdateStartState hides it again.
            if (activity.BatteryCharged)
                impendanceFragment.impedanceView.Visibility = ViewStates.Visible;

            // Drops electrodes not in the current montage, mutating the caller's data before
            // counting.
            foreach (var excludedOldElectrode in
                impedanceData.Data.Where(t => !Course.GetMontageEnabledElectodes().Contains(t.Key)).Select(t => t.Key).ToArray())
            {
                impedanceData.Data.Remove(excludedOldElectrode);
            }

            // Recounted from zero on each report, so it reflects only the latest filtered set;
            // three montage electrodes with one bad give 2 good and IsImpedanceOk false.
            goodElectrodesCount = 0;

            foreach (var i in impedanceData.Data)
            {
                if (i.Value.bad == false) goodElectrodesCount++;
            }

            // All on an empty set is true, so no montage electrodes counts as all contacts good.
            IsImpedanceOk = impedanceData.Data.All(v => v.Value.bad == false);

            IsGreenOk = true;
            // An RA reading that is missing leaves IsGreenOk true; only a bad RA clears it.
            if (impedanceData.Data.ContainsKey(ECGElectrode.G) && impedanceData.Data[ECGElectrode.G].bad)
                IsGreenOk = false;

            // The per-electrode view is only refreshed while some electrode is bad; once all are
            // good, UpdateStartState hides it.
            if (!IsImpedanceOk)
                impendanceFragment.impedanceView?.SetImpedances(impedanceData);

            if (IsImpedanceOk)
            {
                iwImpedanceStatus.SetImageResource(Resource.Drawable.icon_success);
                // Repeated impedance reports beep at most once per 5 s when good and once per 2 s
                // when bad.
                activity.PlayNormalSound(5000);
            }
            else
            {
                iwImpedanceStatus.SetImageResource(Resource.Drawable.icon_error);
                activity.PlayFailSound(2000);
            }
            UpdateStartState();
        }

        internal void Reset()
        {
            if (impendanceFragment != null && impendanceFragment.prepStatusBlock != null)
                impendanceFragment.prepStatusBlock.Visibility = ViewStates.Gone;
            // Resource id 0 clears the connection icon, so no success or error mark shows until
            // the next connection event.
            iwConnectionStatus.SetImageResource(0);
            btStartTraining.Text = Resources.GetText(Resource.String.training_preparation_start);
            // The button stays disabled until UpdateStartState runs after the next
            // connection-state event.
            btStartTraining.Enabled = false;
            btStartTraining.SetBackgroundResource(Resource.Drawable.button_small_inactive);
            // Only the button, connection icon, status block and battery counter are reset here.
            batteryStateCount = 0;
        }

        /// <summary>
        /// Rules are checked in priority order: disconnected, low battery, all electrodes good,
        /// then at least two good including RA; otherwise start is disabled.
        /// </summary>
        public void UpdateStartState()
        {
            var activity = (PreparingActivity)Activity;
            if (activity == null) return;
            impendanceFragment.prepStatusImage.Visibility = ViewStates.Visible;
            impendanceFragment.textViewPrepStatus.Visibility = ViewStates.Visible;
            btStartTraining.Text = Resources.GetText(Resource.String.training_preparation_start);

            // The button is enabled while disconnected because the activity turns its click into a
            // reconnect attempt.
            if (!activity.DeviceConnected)
            {
                // The preference key is itself a string resource; with nothing stored the default
                // is used and formatted into the search message.
                var serialNumber = Preferences.Get(Resources.GetText(Resource.String.last_connected_device), "");
                impendanceFragment.textViewPrepStatus.Text = string.Format(Resources.GetText(Resource.String.device_search), serialNumber);
                impendanceFragment.prepStatusImage?.SetImageResource(Resource.Drawable.search);
                impendanceFragment.prepStatusBlock.Visibility = ViewStates.Visible;
                btStartTraining.Enabled = true;
                btStartTraining.SetBackgroundResource(Resource.Drawable.button_small);
                btStartTraining.Text = Resources.GetText(Resource.String.RePairDevice);
                return;
            }

            // BatteryLevel 0 means no report yet, so an unknown charge does not block starting.
            if (!activity.BatteryCharged && activity.BatteryLevel > 0)
            {
                impendanceFragment.textViewPrepStatus.Text = Resources.GetText(Resource.String.device_mr);
                impendanceFragment.prepStatusImage?.SetImageResource(Resource.Drawable.battery_low);
                impendanceFragment.prepStatusBlock.Visibility = ViewStates.Visible;
                btStartTraining.Enabled = false;
                btStartTraining.SetBackgroundResource(Resource.Drawable.button_small_inactive);
                impendanceFragment.impedanceView.Visibility = ViewStates.Gone;
                return;
            }

            if (IsImpedanceOk)
            {
                impendanceFragment.textViewPrepStatus.Text = Resources.GetText(Resource.String.electrods_impedance_all_at_normal);
                impendanceFragment.prepStatusImage?.SetImageResource(Resource.Drawable.success);
                impendanceFragment.prepStatusBlock.Visibility = ViewStates.Visible;
                btStartTraining.Enabled = true;
                btStartTraining.SetBackgroundResource(Resource.Drawable.button_small);
                impendanceFragment.impedanceView.Visibility = ViewStates.Gone;
                return;
            }

            // Allows starting with partial contact when two or more electrodes are good and RA is
            // not bad.
            if (goodElectrodesCount >= 2 && IsGreenOk)
            {
                impendanceFragment.prepStatusBlock.Visibility = ViewStates.Visible;
                impendanceFragment.impedanceView.Visibility = ViewStates.Visible;
                impendanceFragment.prepStatusImage.Visibility = ViewStates.Gone;
                impendanceFragment.textViewPrepStatus.Visibility = ViewStates.Gone;
                btStartTraining.Enabled = true;
                btStartTraining.SetBackgroundResource(Resource.Drawable.button_small);
                btStartTraining.Text = Resources.GetText(Resource.String.PrepareStartTraining);
                return;
            }

            // Reached when some electrode is bad and either fewer than two are good or G is bad;
            // for example one good of three disables start and hides the status block.
            impendanceFragment.prepStatusBlock.Visibility = ViewStates.Gone;
            btStartTraining.Enabled = false;
            btStartTraining.SetBackgroundResource(Resource.Drawable.button_small_inactive);
        }

        /// <summary>
        /// Called from the activity's bind callback; each call rebuilds both pages, so a later bind
        /// drops the previous page references.
        /// </summary>
        public void UpdateDeviceInfo(int count, int frequency)
        {
            channelsCount = count;
            samplingFrequency = frequency;
            InitFragments();
        }
    }
}
